/*
 * Converts between a fixed set of digest algorithms, their dotted OID strings and their names, and
 * wraps one hashing engine chosen at construction. The static Map methods are pure lookups that
 * throw on anything outside the nine supported algorithms, so a stored OID can be turned back into
 * the enum and then into an instance. An instance either hashes a whole buffer at once through
 * ComputeHash, or is fed in pieces through BlockUpdate and closed with DoFinal. All of these calls
 * go to the same engine held in _digest.
 */
using System;
using Org.BouncyCastle.Crypto.Digests;

namespace Ralnoria.Pal.Precomputed
{
    public class Digest
    {
        /// <summary>
        /// Every mapping below matches members by name in a switch, so a new member needs a case in
        /// each Map method or it falls to the default throw.
        /// </summary>
        public enum DigestAlgorithms
        {
            Md2,
            Md4,
            Md5,
            RipeMd160,
            Sha1,
            Sha224,
            Sha256,
            Sha384,
            Sha512
        }

        /// <summary>
        /// OID strings are compared with exact, case-sensitive string equality in
        /// MapOidToDigestAlgorithm and MapOidToName, so surrounding whitespace or any other textual
        /// form does not match.
        /// </summary>
        public const string Md2 = "1.2.840.113549.2.2";
        public const string Md4 = "1.2.840.113549.2.4";
        public const string Md5 = "1.2.840.113549.2.5";
        public const string RipeMd160 = "1.3.36.3.2.1";
        public const string Sha1 = "1.3.14.3.2.26";
        public const string Sha224 = "2.16.840.1.101.3.4.2.4";
        public const string Sha256 = "2.16.840.1.101.3.4.2.1";
        public const string Sha384 = "2.16.840.1.101.3.4.2.2";
        public const string Sha512 = "2.16.840.1.101.3.4.2.3";

        /// <summary>
        /// Set once in the constructor and never replaced, so each instance stays bound to one
        /// algorithm for all its hashing calls.
        /// </summary>
        private IByteSink _digest;

        public Digest(Digest.DigestAlgorithms algorithm)
        {
            // Uses the SystemDigest engine when SystemDigest.IsPreconfigured accepts the algorithm
            // and falls back to BouncyCastleDigest for the rest; callers see the same calls either
            // way.
            if (SystemDigest.IsPreconfigured(algorithm))
            {
                _digest = new SystemDigest(algorithm);
            }
            else
            {
                _digest = new BouncyCastleDigest(algorithm);
            }
        }

        /// <summary>
        /// Resolves the OID first, so a null, empty or unknown OID throws before any engine is
        /// created.
        /// </summary>
        public Digest(string algorithm) : this(MapOidToDigestAlgorithm(algorithm))
        {
        }

        public static string MapDigestAlgorithmToOid(DigestAlgorithms digestAlgorithms)
        {
            switch (digestAlgorithms)
            {
                case DigestAlgorithms.Md2:
                    return Md2;
                case DigestAlgorithms.Md4:
                    return Md4;
                case DigestAlgorithms.Md5:
                    return Md5;
                case DigestAlgorithms.RipeMd160:
                    return RipeMd160;
                case DigestAlgorithms.Sha1:
                    return Sha1;
                case DigestAlgorithms.Sha224:
                    return Sha224;
                case DigestAlgorithms.Sha256:
                    return Sha256;
                case DigestAlgorithms.Sha384:
                    return Sha384;
                case DigestAlgorithms.Sha512:
                    return Sha512;
                default:
                    throw new ArgumentOutOfRangeException("No OID was found for the given digest!");
            }
        }

        public static string MapNameToOid(string signatureName)
        {
            // Lower-cases the name, drops the hyphen of "sha-" and strips "sha256rsa" before
            // matching; for example "SHA-256" becomes "sha256" and maps to Sha256, and "RipeMD160"
            // becomes "ripemd160". A null name throws NullReferenceException at ToLower rather
            // than the ArgumentException below.
            string name = signatureName.ToLower().Replace("sha-", "sha").Replace("sha256rsa", string.Empty);
            switch (name)
            {
                case "md2":
                    return Md2;
                case "md4":
                    return Md4;
                case "md5":
                    return Md5;
                case "ripemd160":
                    return RipeMd160;
                case "sha1":
                    return Sha1;
                case "sha224":
                    return Sha224;
                case "sha256":
                    return Sha256;
                case "sha384":
                    return Sha384;
                case "sha512":
                    return Sha512;
                default:
                    throw new ArgumentException("Oid for algorithm " + signatureName +
                                                " was not found, check if the algorithm is supported!");
            }
        }
        
        public static DigestAlgorithms MapOidToDigestAlgorithm(string oid)
        {
            // Null and empty are rejected up front with ArgumentNullException, while any other
            // unmatched value throws ArgumentException at the default case.
            if (string.IsNullOrEmpty(oid))
            {
                throw new ArgumentNullException("Oid was null!");
            }
            
            switch (oid)
            {
                case Md2:
                    return DigestAlgorithms.Md2;
                case Md4:
                    return DigestAlgorithms.Md4;
                case Md5:
                    return DigestAlgorithms.Md5;
                case RipeMd160:
                    return DigestAlgorithms.RipeMd160;
                case Sha1:
                    return DigestAlgorithms.Sha1;
                case Sha224:
                    return DigestAlgorithms.Sha224;
                case Sha256:
                    return DigestAlgorithms.Sha256;
                case Sha384:
                    return DigestAlgorithms.Sha384;
                case Sha512:
                    return DigestAlgorithms.Sha512;
                default:
                    throw new ArgumentException("No Algorithm found with the given OID: " + oid);
            }
        }
        
        public static string MapOidToName(string signatureOid)
        {
            // Returns the enum member name, so the Sha256 OID yields "Sha256", which MapNameToOid
            // lower-cases back to the same OID. A null OID reaches the default case and throws
            // ArgumentException.
            switch (signatureOid)
            {
                case Md2:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.Md2);
                case Md4:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.Md4);
                case Md5:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.Md5);
                case RipeMd160:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.RipeMd160);
                case Sha1:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.Sha1);
                case Sha224:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.Sha224);
                case Sha256:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.Sha256);
                case Sha384:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.Sha384);
                case Sha512:
                    return Enum.GetName(typeof(DigestAlgorithms), DigestAlgorithms.Sha512);
                default:
                    throw new ArgumentException("No Algorithm found with the given OID: " + signatureOid);
            }
        }

        /// <summary>
        /// Hands the whole buffer to the same engine that BlockUpdate feeds and returns the digest
        /// produced by that single Write call.
        /// </summary>
        public byte[] ComputeHash(byte[] dataToHash)
        {
            return _digest.Write(dataToHash);
        }
        
        /// <summary>
        /// Appends length bytes starting at offset to the running input; no digest is returned
        /// until DoFinal.
        /// </summary>
        public void BlockUpdate(byte[] data, int offset, int length)
        {
            _digest.Write(data, offset, length);
        }

        public byte[] DoFinal()
        {
            return _digest.DoFinal();
        }

        public int GetHashSize()
        {
            return _digest.GetHashSize();
        }
    }
}
