/*
 * The hashing engines behind Digest: .NET's incremental hash where it offers the algorithm,
 * BouncyCastle for the rest.
 */
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Write(byte[]) hashes one whole array and returns its digest; the three-argument Write only
    /// adds bytes, which DoFinal later finishes.
    /// </summary>
    internal interface IByteSink
    {
        byte[] Write(byte[] data);
        void Write(byte[] data, int offset, int length);
        byte[] DoFinal();
        int GetHashSize();
    }

    internal class SystemDigest : IByteSink
    {
        private readonly IncrementalHash _hash;

        public SystemDigest(Digest.DigestAlgorithms algorithm)
        {
            // GetName maps algorithms outside its switch to a default name whose Name is null,
            // which IncrementalHash.CreateHash rejects with an exception; IsPreconfigured tests
            // for that case.
            _hash = IncrementalHash.CreateHash(GetName(algorithm));
        }

        public static bool IsPreconfigured(Digest.DigestAlgorithms algorithm) => GetName(algorithm).Name != null;

        private static HashAlgorithmName GetName(Digest.DigestAlgorithms algorithm) => algorithm switch
        {
            Digest.DigestAlgorithms.Md5 => HashAlgorithmName.MD5,
            Digest.DigestAlgorithms.Sha1 => HashAlgorithmName.SHA1,
            Digest.DigestAlgorithms.Sha256 => HashAlgorithmName.SHA256,
            Digest.DigestAlgorithms.Sha384 => HashAlgorithmName.SHA384,
            Digest.DigestAlgorithms.Sha512 => HashAlgorithmName.SHA512,
            _ => default
        };

        public byte[] Write(byte[] data)
        {
            _hash.AppendData(data);
            // GetHashAndReset leaves the hash empty, so the same object can start a new digest.
            return _hash.GetHashAndReset();
        }

        public void Write(byte[] data, int offset, int length) => _hash.AppendData(data, offset, length);

        public byte[] DoFinal() => _hash.GetHashAndReset();

        /// <summary>
        /// Bytes, not bits: 32 for SHA-256.
        /// </summary>
        public int GetHashSize() => _hash.HashLengthInBytes;
    }

    internal class BouncyCastleDigest : IByteSink
    {
        private readonly IDigest _digest;

        public BouncyCastleDigest(Digest.DigestAlgorithms algorithm)
        {
            // The lookup key is the enum member's name as written, such as "Sha256".
            _digest = DigestUtilities.GetDigest(algorithm.ToString());
        }

        public IDigest GetDigest() => _digest;

        public byte[] Write(byte[] data)
        {
            _digest.BlockUpdate(data, 0, data.Length);
            return DoFinal();
        }

        public void Write(byte[] data, int offset, int length) => _digest.BlockUpdate(data, offset, length);

        /// <summary>
        /// Returns the digest and resets _digest for the next input.
        /// </summary>
        public byte[] DoFinal() => DigestUtilities.DoFinal(_digest);

        public int GetHashSize() => _digest.GetDigestSize();
    }
}
