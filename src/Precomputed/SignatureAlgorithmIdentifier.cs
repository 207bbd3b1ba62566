/*
 * Maps between signature algorithm identifiers written as dotted OID strings and a
 * SignatureAlgorithm enum, in both directions. It also joins a key algorithm OID with a hash OID
 * to give one combined signature OID. Every method is static and stateless, and none has a
 * fallback: unmatched input always throws, so callers get either a value from the constant list or
 * an exception. Hash OIDs are passed in using the Rsa* hash-with-RSA constants, and the ECDSA and
 * DSA branches translate those to their own constants.
 */
using System;

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Holds no instance state, so all members are used through the type name.
    /// </summary>
    public class SignatureAlgorithmIdentifier
    {
        /// <summary>
        /// Dsa, Ecdsa and Rsa name key algorithms only; the remaining constants pair an algorithm
        /// with a hash and are what the mapping methods return.
        /// </summary>
        public const string Dsa = "1.2.840.10040.4.1";

        public const string DsaSha1 = "1.2.840.10040.4.3";

        /// <summary>
        /// A second DSA-with-SHA1 identifier that is accepted only as input by
        /// mapOidToSignatureAlgorithm; MapSignatureAlgorithmToOid never produces it.
        /// </summary>
        public const string DsaSha1_alt = "1.0.14888.3.0.1";

        public const string Ecdsa = "1.2.840.10045.2.1";

        public const string EcdsaRipeMd160 = "1.3.36.3.3.2.2";

        public const string EcdsaSha1 = "1.2.840.10045.4.1";

        public const string Rsa = "1.2.840.113549.1.1.1";

        public const string RsaMd2 = "1.2.840.113549.1.1.2";

        public const string RsaMd4 = "1.2.840.113549.1.1.3";

        public const string RsaMd5 = "1.2.840.113549.1.1.4";

        public const string RsaRipeMD160 = "1.3.36.3.3.1.2";

        public const string RsaSha1 = "1.2.840.113549.1.1.5";

        public const string RsaSha1_160 = "1.3.14.3.2.29";

        public const string RsaSha224 = "1.2.840.113549.1.1.14";

        public const string RsaSha256 = "1.2.840.113549.1.1.11";

        public const string RsaSha384 = "1.2.840.113549.1.1.12";

        public const string RsaSha512 = "1.2.840.113549.1.1.13";

        /// <summary>
        /// Member values are explicit, from 0 to 12, so a value cast from an int outside that range
        /// reaches the throwing default branches below.
        /// </summary>
        public enum SignatureAlgorithm
        {
            RsaWithSha1 = 0,

            RsaWithSha1_160 = 1,

            RsaWithSha224 = 2,

            RsaWithSha256 = 3,

            RsaWithSha384 = 4,

            RsaWithSha512 = 5,

            RsaWithMd2 = 6,

            RsaWithMd4 = 7,

            RsaWithMd5 = 8,

            RsaWithRipeMd160 = 9,

            DsaWithSha1 = 10,

            EcdsaWithSha1 = 11,

            EcdsaWithRipeMd160 = 12
        }

        /// <summary>
        /// Resolves an enum member to one of the string constants through a switch, with no lookup
        /// table to keep in step.
        /// </summary>
        public static string GetDigest(SignatureAlgorithm signatureAlgorithm)
        {
            switch (signatureAlgorithm)
            {
                case SignatureAlgorithm.RsaWithSha1:
                    return RsaSha1;
                case SignatureAlgorithm.RsaWithSha1_160:
                    // RsaWithSha1_160 has no result here and always throws, so callers must filter
                    // it out before calling.
                    throw new ArgumentException(SignatureAlgorithmIdentifier.RsaSha1_160 + " not yet supported");
                case SignatureAlgorithm.RsaWithSha224:
                    return RsaSha224;
                case SignatureAlgorithm.RsaWithSha256:
                    return RsaSha256;
                case SignatureAlgorithm.RsaWithSha384:
                    return RsaSha384;
                case SignatureAlgorithm.RsaWithSha512:
                    return RsaSha512;
                case SignatureAlgorithm.RsaWithMd2:
                    return RsaMd2;
                case SignatureAlgorithm.RsaWithMd4:
                    return RsaMd4;
                case SignatureAlgorithm.RsaWithMd5:
                    return RsaMd5;
                case SignatureAlgorithm.RsaWithRipeMd160:
                    return RsaRipeMD160;
                case SignatureAlgorithm.DsaWithSha1:
                    return RsaSha1;
                case SignatureAlgorithm.EcdsaWithSha1:
                    return RsaSha1;
                case SignatureAlgorithm.EcdsaWithRipeMd160:
                    return RsaRipeMD160;
                default:
                    // Reached only by a value cast from an int that is not a declared member.
                    throw new ArgumentOutOfRangeException("Unsupported signature algorithm");
            }
        }

        /// <summary>
        /// Accepts only the Rsa and Ecdsa key-algorithm constants and returns a fixed name string;
        /// a null OID equals neither and so ends in the ArgumentException.
        /// </summary>
        public static string MapOidToSignatureAlgorithmName(string oid)
        {
            if (oid == Rsa)
            {
                return "RSA";
            }
            else if (oid == Ecdsa)
            {
                return "ECDSA";
            }
            else
            {
                throw new ArgumentException("Unsupported OID: " + oid);
            }
        }

        /// <summary>
        /// Returns the combined signature OID for a hash OID and a key-algorithm OID. Example: hash
        /// RsaSha1 with Ecdsa returns EcdsaSha1, and hash RsaSha256 with Rsa returns RsaSha256
        /// unchanged, because the hash constants are themselves the RSA signature identifiers.
        /// </summary>
        public static string MapSignatureAndHashToOid(string hashAlgorithmOid, string signatureAlgorithmOid)
        {
            // Checked first because the Equals calls below would throw NullReferenceException on a
            // null signatureAlgorithmOid.
            if (string.IsNullOrEmpty(hashAlgorithmOid) || string.IsNullOrEmpty(signatureAlgorithmOid))
            {
                throw new ArgumentException("Invalid signature or hash algorithm OIDs");
            }

            if (signatureAlgorithmOid.Equals(Rsa))
            {
                // RsaMd2 and RsaSha1_160 are not listed, so these hashes throw here even though
                // other methods in this class accept them.
                switch (hashAlgorithmOid)
                {
                    case RsaMd5: return RsaMd5;
                    case RsaMd4: return RsaMd4;
                    case RsaSha1: return RsaSha1;
                    case RsaSha224: return RsaSha224;
                    case RsaSha256: return RsaSha256;
                    case RsaSha384: return RsaSha384;
                    case RsaSha512: return RsaSha512;
                    case RsaRipeMD160: return RsaRipeMD160;
                    default: throw new ArgumentException("Hash algorithm to signature algorithm mapping not implemented: Signature = " + signatureAlgorithmOid + " Hash = " + hashAlgorithmOid + "");
                }
            }
            else if (signatureAlgorithmOid.Equals(Ecdsa))
            {
                // Only SHA1 and RIPEMD160 are matched; any other hash skips the switch and reaches
                // the throw at the end of the method.
                switch (hashAlgorithmOid)
                {
                    case RsaSha1: return EcdsaSha1;
                    case RsaRipeMD160: return EcdsaRipeMd160;
                }
            }
            else if (signatureAlgorithmOid.Equals(Dsa))
            {
                switch (hashAlgorithmOid)
                {
                    case RsaSha1: return DsaSha1;
                }
            }

            // Shared exit for every key algorithm other than Rsa, and for ECDSA or DSA hashes that
            // did not match.
            throw new ArgumentException("Hash algorithm to signature algorithm mapping not implemented: Signature = " + signatureAlgorithmOid + " Hash = " + hashAlgorithmOid + "");
        }

        /// <summary>
        /// Reverse of MapSignatureAlgorithmToOid, comparing the input with each constant in turn
        /// using ordinal string equality, so surrounding whitespace or different formatting does
        /// not match.
        /// </summary>
        public static SignatureAlgorithm mapOidToSignatureAlgorithm(string oid)
        {
            // Needed because every comparison below calls Equals on oid itself.
            if (oid == null)
            {
                throw new ArgumentNullException(nameof(oid), "The OID must not be null");
            }

            if (oid.Equals(RsaMd2)) //1.2.840.113549.1.1.2
            {
                return SignatureAlgorithm.RsaWithMd2;
            }
            else if (oid.Equals(RsaMd4)) //1.2.840.113549.1.1.3
            {
                return SignatureAlgorithm.RsaWithMd4;
            }
            else if (oid.Equals(RsaMd5)) //1.2.840.113549.1.1.4
            {
                return SignatureAlgorithm.RsaWithMd5;
            } 
            else if (oid.Equals(RsaRipeMD160)) //1.3.36.3.3.1.2
            {
                return SignatureAlgorithm.RsaWithRipeMd160;
            }
             else if (oid.Equals(RsaSha1)) //1.2.840.113549.1.1.5
            {
                return SignatureAlgorithm.RsaWithSha1;
            }
            else if (oid.Equals(RsaSha1_160)) //1.3.14.3.2.29
            {
                return SignatureAlgorithm.RsaWithSha1_160;
            }
             else if (oid.Equals(RsaSha224)) //1.2.840.113549.1.1.14
            {
                return SignatureAlgorithm.RsaWithSha224;
            } 
            else if (oid.Equals(RsaSha256)) //1.2.840.113549.1.1.11
            {
                return SignatureAlgorithm.RsaWithSha256;
            } 
            else if (oid.Equals(RsaSha384)) //1.2.840.113549.1.1.12
            {
                return SignatureAlgorithm.RsaWithSha384;
            } 
            else if (oid.Equals(RsaSha512)) //1.2.840.113549.1.1.13
            {
                return SignatureAlgorithm.RsaWithSha512;
            } 
            else if (oid.Equals(DsaSha1) || oid.Equals(DsaSha1_alt))
            {
                return SignatureAlgorithm.DsaWithSha1;
            }
            else if (oid.Equals(EcdsaSha1))
            {
                return SignatureAlgorithm.EcdsaWithSha1;
            }
            else if (oid.Equals(EcdsaRipeMd160))
            {
                return SignatureAlgorithm.EcdsaWithRipeMd160;
            }

            throw new ArgumentException("Hash algorithm OID not implemented: " + oid);
        }
        
        /// <summary>
        /// Covers every declared member, so the final throw is reached only for an undeclared value
        /// such as (SignatureAlgorithm)13.
        /// </summary>
        public static string MapSignatureAlgorithmToOid(SignatureAlgorithm sigAlg)
        {
            if (sigAlg == SignatureAlgorithm.RsaWithSha1)
            {
                return RsaSha1;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithSha1_160)
            {
                return RsaSha1_160;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithSha224)
            {
                return RsaSha224;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithSha256)
            {
                return RsaSha256;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithSha384)
            {
                return RsaSha384;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithSha512)
            {
                return RsaSha512;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithMd2)
            {
                return RsaMd2;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithMd4)
            {
                return RsaMd4;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithMd5)
            {
                return RsaMd5;
            }
            else if (sigAlg == SignatureAlgorithm.RsaWithRipeMd160)
            {
                return RsaRipeMD160;
            }
            else if (sigAlg == SignatureAlgorithm.DsaWithSha1)
            {
                return DsaSha1;
            }
            else if (sigAlg == SignatureAlgorithm.EcdsaWithSha1)
            {
                return EcdsaSha1;
            }
            else if (sigAlg == SignatureAlgorithm.EcdsaWithRipeMd160)
            {
                return EcdsaRipeMd160;
            }

            throw new ArgumentException("Hash algorithm OID not implemented: " + sigAlg.ToString());
        }
    }
}
