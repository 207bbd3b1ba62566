/*
 * Turns a certificate's private key, or a supplied CSP key, into BouncyCastle RSA parameters and
 * produces or checks PKCS#1 v1.5 signatures. The data paths let RsaDigestSigner hash the input
 * itself. The ByHash paths take a digest that is already computed, wrap it in a DER DigestInfo,
 * and run it through a padded raw RSA block. Signing reads the key from MsCertificate. Verifying
 * reads it from Certificate unless a key is passed. Each call builds a fresh digest and signer, so
 * no cipher state is kept between calls.
 */
using System;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;

namespace Ralnoria.Pal.Precomputed;

/// <summary>
/// Choosing a digest is virtual so subclasses can map more algorithm values, while the key
/// conversion and the RSA block work stay private here.
/// </summary>
public class RsaSigner : AsymmetricSigner
{

    public RsaSigner() {
    }

    public RsaSigner(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate) : base(certificate)
    {

    }

    /// <summary>
    /// Returns the modulus length in bits, not bytes, so a 2048-bit key gives 2048.
    /// </summary>
    public override int GetSignatureSize()
    {
        RsaKeyParameters key = (RsaKeyParameters)Certificate.GetPublicKey();
        int bitLength = key.Modulus.BitLength;

        return bitLength;
    }

    /// <summary>
    /// Needs MsCertificate to carry a private key of a kind GetRsaKeyPair accepts, and that key
    /// must allow export of its private parameters.
    /// </summary>
    public byte[] SignData(byte[] dataToSign, SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg)
    {
        IDigest alg = GetHashAlgorithm(sigAlg);

        AsymmetricCipherKeyPair key = GetRsaKeyPair(MsCertificate.PrivateKey);
        byte[] signature = SignDataInternal(dataToSign, alg, key.Private);

        return signature;
    }

    /// <summary>
    /// The supplied CSP key must hold a private part, because it is exported through XML with
    /// private parameters included.
    /// </summary>
    public byte[] SignData(byte[] dataToSign, SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg, RSACryptoServiceProvider key)
    {
        IDigest alg = GetHashAlgorithm(sigAlg);

        AsymmetricKeyParameter pKey = GetAsymmetricKeyParametersPair(key).Private;
        byte[] signature = SignDataInternal(dataToSign, alg, pKey);

        return signature;
    }

    /// <summary>
    /// dataHash must already be the digest matching sigAlg; it is embedded as given and never
    /// rehashed.
    /// </summary>
    public byte[] SignDataByHash(byte[] dataHash, SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg)
    {
        IDigest alg = GetHashAlgorithm(sigAlg);

        AsymmetricCipherKeyPair key = GetRsaKeyPair(MsCertificate.PrivateKey);
        byte[] signature = SignDataByHashInternal(dataHash, alg, key.Private);

        return signature;
    }


    /// <summary>
    /// Chooses the digest through the DigestAlgorithms overload of GetHashAlgorithm, so subclasses
    /// that override it affect this path.
    /// </summary>
    public byte[] SignDataByHash(byte[] dataHash, Digest.DigestAlgorithms digestAlgorithm)
    {
        IDigest alg = GetHashAlgorithm(digestAlgorithm);

        AsymmetricCipherKeyPair key = GetRsaKeyPair(MsCertificate.PrivateKey);
        byte[] signature = SignDataByHashInternal(dataHash, alg, key.Private);

        return signature;
    }

    public byte[] SignDataByHash(byte[] dataHash, SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg, RSACryptoServiceProvider key)
    {
        IDigest alg = GetHashAlgorithm(sigAlg);

        AsymmetricKeyParameter pKey = GetAsymmetricKeyParametersPair(key).Private;
        byte[] signature = SignDataByHashInternal(dataHash, alg, pKey);

        return signature;
    }

    /// <summary>
    /// Unlike the overload above, the digest comes from BouncyCastleDigest rather than from the
    /// virtual GetHashAlgorithm.
    /// </summary>
    public byte[] SignDataByHash(byte[] dataHash, Digest.DigestAlgorithms digestAlg, RSACryptoServiceProvider key)
    {
        IDigest alg = new BouncyCastleDigest(digestAlg).GetDigest();

        AsymmetricKeyParameter pKey = GetAsymmetricKeyParametersPair(key).Private;
        byte[] signature = SignDataByHashInternal(dataHash, alg, pKey);

        return signature;
    }

    /// <summary>
    /// Returns false instead of throwing when the signature is malformed or the key cannot process
    /// it, because VerifyDataInternal swallows all exceptions.
    /// </summary>
    public bool VerifyData(byte[] dataToVerify, byte[] signature, SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg)
    {
        IDigest alg = GetHashAlgorithm(sigAlg);
        RsaKeyParameters key = (RsaKeyParameters)Certificate.GetPublicKey();
        bool verified = VerifyDataInternal(dataToVerify, signature, alg, key);

        return verified;
    }

    public bool VerifyData(byte[] dataToVerify, byte[] signature, SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg, RSACryptoServiceProvider key)
    {
        IDigest alg = GetHashAlgorithm(sigAlg);
        RsaKeyParameters pKey = (RsaKeyParameters)GetAsymmetricKeyParameters(key);
        bool verified = VerifyDataInternal(dataToVerify, signature, alg, pKey);

        return verified;
    }

    /// <summary>
    /// Uses the public key from Certificate and accepts a DigestInfo recovered either with or
    /// without NULL algorithm parameters.
    /// </summary>
    public bool VerifyDataByHash(byte[] dataHash, byte[] signature, SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg)
    {
        IDigest alg = GetHashAlgorithm(sigAlg);
        RsaKeyParameters key = (RsaKeyParameters)Certificate.GetPublicKey();
        bool verified = VerifyDataByHashInternal(dataHash, signature, alg, key);

        return verified;
    }

    public bool VerifyDataByHash(byte[] dataHash, byte[] signature, Digest.DigestAlgorithms digestAlg)
    {
        IDigest alg = new BouncyCastleDigest(digestAlg).GetDigest();
        RsaKeyParameters key = (RsaKeyParameters)Certificate.GetPublicKey();
        bool verified = VerifyDataByHashInternal(dataHash, signature, alg, key);

        return verified;
    }

    public bool VerifyDataByHash(byte[] dataHash, byte[] signature, SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg, RSACryptoServiceProvider key)
    {
        IDigest alg = GetHashAlgorithm(sigAlg);
        RsaKeyParameters pKey = (RsaKeyParameters)GetAsymmetricKeyParameters(key);
        bool verified = VerifyDataByHashInternal(dataHash, signature, alg, pKey);

        return verified;
    }

    /// <summary>
    /// Each call returns a new digest instance, so callers never share hashing state.
    /// </summary>
    protected virtual IDigest GetHashAlgorithm(SignatureAlgorithmIdentifier.SignatureAlgorithm sigAlg)
    {
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithMd2)
        {
            return new MD2Digest();
        }
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithMd4)
        {
            return new MD4Digest();
        }
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithMd5)
        {
            return new MD5Digest();
        }
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithRipeMd160)
        {
            return new RipeMD160Digest();
        }
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithSha1)
        {
            return new Sha1Digest();
        }
        // Both SHA-1 enum values map to the same SHA-1 digest.
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithSha1_160)
        {
            return new Sha1Digest();
        }
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithSha224)
        {
            return new Sha224Digest();
        }
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithSha256)
        {
            return new Sha256Digest();
        }
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithSha384)
        {
            return new Sha384Digest();
        }
        if (sigAlg == SignatureAlgorithmIdentifier.SignatureAlgorithm.RsaWithSha512)
        {
            return new Sha512Digest();
        }

        throw new ArgumentException("Unsupported signature algorithm: " + sigAlg.ToString());
    }

    /// <summary>
    /// Anything outside these nine values throws ArgumentOutOfRangeException, not
    /// ArgumentException.
    /// </summary>
    protected virtual IDigest GetHashAlgorithm(Digest.DigestAlgorithms sigAlg)
    {
        switch (sigAlg)
        {
            case Digest.DigestAlgorithms.Md2: return new MD2Digest();
            case Digest.DigestAlgorithms.Md4: return new MD4Digest();
            case Digest.DigestAlgorithms.Md5: return new MD5Digest();
            case Digest.DigestAlgorithms.RipeMd160: return new RipeMD160Digest();
            case Digest.DigestAlgorithms.Sha1: return new Sha1Digest();
            case Digest.DigestAlgorithms.Sha224: return new Sha224Digest();
            case Digest.DigestAlgorithms.Sha256: return new Sha256Digest();
            case Digest.DigestAlgorithms.Sha384: return new Sha384Digest();
            case Digest.DigestAlgorithms.Sha512: return new Sha512Digest();

            default:
                throw new ArgumentOutOfRangeException($"Unsupported signature algorithm:");
        }
    }

    /// <summary>
    /// RSACng, RSAOpenSsl (a certificate's key on Linux) and RSACryptoServiceProvider are accepted;
    /// any other key type throws.
    /// </summary>
    private AsymmetricCipherKeyPair GetRsaKeyPair(AsymmetricAlgorithm key)
    {
        if (key is RSACng || key is RSAOpenSsl) {
            RSA dnKey = (RSA)key;
            // Exporting private parameters throws CryptographicException if the key store marks
            // the key non-exportable.
            RSAParameters rsaParameters = dnKey.ExportParameters(true);
            return DotNetUtilities.GetRsaKeyPair(rsaParameters);
        } else if (key is RSACryptoServiceProvider)
        {
            RSACryptoServiceProvider legacy = (RSACryptoServiceProvider)key;
            RSAParameters rsaParameters = legacy.ExportParameters(true);
            return DotNetUtilities.GetRsaKeyPair(rsaParameters);
        }
        else {
            throw new ArgumentException("SignerDigest.Sign does not support this type of key. Please contact Ralnoria support", "key");
        }
    }


    /// <summary>
    /// Copies the CSP key into a new RSA object through its XML form and exports the full private
    /// parameter set for BouncyCastle.
    /// </summary>
    private AsymmetricCipherKeyPair GetAsymmetricKeyParametersPair(RSACryptoServiceProvider rsaCsp)
    {

        // Load the RSA parameters from the CSP object
        RSA rsaKey = RSA.Create();
        // ToXmlString(true) fails when the CSP object holds only a public key, so this path
        // requires a private key.
        rsaKey.FromXmlString(rsaCsp.ToXmlString(true));
        RSAParameters rsaParameters = rsaKey.ExportParameters(true);

        AsymmetricCipherKeyPair key = DotNetUtilities.GetRsaKeyPair(rsaParameters);
        return key;
    }

    /// <summary>
    /// Builds only a public key parameter from modulus and exponent, so it works with public-only
    /// CSP objects.
    /// </summary>
    private AsymmetricKeyParameter GetAsymmetricKeyParameters(RSACryptoServiceProvider rsaCsp)
    {
        // Load the RSA parameters from the CSP object
        RSA rsaKey = RSA.Create();
        rsaKey.FromXmlString(rsaCsp.ToXmlString(false));
        RSAParameters rsaParameters = rsaKey.ExportParameters(false);
        // The sign argument 1 reads the big-endian bytes as a positive number, so a leading byte
        // of 0x80 or more is not taken as negative.
        BigInteger modulus = new BigInteger(1, rsaParameters.Modulus);
        BigInteger exponent = new BigInteger(1, rsaParameters.Exponent);
        AsymmetricKeyParameter key = new RsaKeyParameters(false, modulus, exponent);
        return key;
    }

    /// <summary>
    /// RsaDigestSigner hashes the data, wraps the result in a DigestInfo, and applies PKCS#1 v1.5
    /// padding in one step.
    /// </summary>
    private byte[] SignDataInternal(byte[] dataToSign, IDigest alg, AsymmetricKeyParameter key)
    {

        RsaDigestSigner signatureInstance = new RsaDigestSigner(alg);
        signatureInstance.Init(true, key);
        signatureInstance.BlockUpdate(dataToSign, 0, dataToSign.Length);
        byte[] signature = signatureInstance.GenerateSignature();

        return signature;
    }
    /// <summary>
    /// Builds the same padded structure that RsaDigestSigner would, but from a digest supplied by
    /// the caller, so the hash can be computed elsewhere.
    /// </summary>
    private byte[] SignDataByHashInternal(byte[] dataToSign, IDigest alg, AsymmetricKeyParameter key)
    {

        IAsymmetricBlockCipher rsa = new Pkcs1Encoding(new RsaBlindedEngine());
        // alg contributes only its OID here; its hashing functions are never used on this path.
        AlgorithmIdentifier algorithmIdentifier = new AlgorithmIdentifier(GetOidFromDigest(alg), DerNull.Instance);

        // A public key is refused, because forEncryption with a public key would yield an
        // encryption rather than a signature.
        if (!key.IsPrivate)
        {
            throw new InvalidKeyException("Expecting a private key");
        }

        alg.Reset();
        rsa.Init(true, key);

        byte[] digest = dataToSign;
        DigestInfo digestInfo = new DigestInfo(algorithmIdentifier, digest);
        byte[] derEncoded = digestInfo.GetDerEncoded();

        // Pkcs1Encoding with a private key applies block type 1 padding, so the output is a
        // standard PKCS#1 v1.5 signature as long as the modulus.
        byte[] signed = rsa.ProcessBlock(derEncoded, 0, derEncoded.Length);


        return signed;
    }
    /// <summary>
    /// Every exception is mapped to false, so a corrupt signature and an unusable key look the same
    /// to the caller.
    /// </summary>
    private bool VerifyDataInternal(byte[] dataToVerify, byte[] signature, IDigest alg, RsaKeyParameters key)
    {
        try
        {
            RsaDigestSigner signatureInstance = new RsaDigestSigner(alg);
            signatureInstance.Init(false, key);
            signatureInstance.BlockUpdate(dataToVerify, 0, dataToVerify.Length);
            bool verified = signatureInstance.VerifySignature(signature);
            return verified;
        }
        catch (Exception )
        {

            return false;
        }
    }

    /// <summary>
    /// Recovers the DigestInfo from the signature and compares it byte by byte with one rebuilt
    /// from dataToVerify, allowing the form that omits NULL parameters.
    /// </summary>
    private bool VerifyDataByHashInternal(byte[] dataToVerify, byte[] signature, IDigest alg, RsaKeyParameters key)
    {
        byte[] hash, comparison;

        try
        {
            IAsymmetricBlockCipher rsa = new Pkcs1Encoding(new RsaBlindedEngine());
            AlgorithmIdentifier algorithmIdentifier = new AlgorithmIdentifier(GetOidFromDigest(alg), DerNull.Instance);

            // This throw lands in the catch below, so passing a private key returns false instead
            // of raising an error.
            if (key.IsPrivate)
            {
                throw new InvalidKeyException("Expecting a public key");
            }

            alg.Reset();
            rsa.Init(false, key);
            byte[] digest = dataToVerify;
            // Public-key processing strips the PKCS#1 padding and throws on bad padding; that
            // exception also becomes false.
            comparison = rsa.ProcessBlock(signature, 0, signature.Length);
            DigestInfo digestInfo = new DigestInfo(algorithmIdentifier, digest);
            hash = digestInfo.GetDerEncoded();


            // The equal-length case covers a signer that included NULL parameters, as this class
            // does when signing.
            if (comparison.Length == hash.Length)
            {
                for (int i = 0; i < comparison.Length; i++)
                {
                    if (comparison[i] != hash[i])
                    {
                        return false;
                    }

                }
            }
            else if (comparison.Length == hash.Length - 2)
            {
                // A signer that left out NULL parameters gives an encoding two bytes shorter. For
                // SHA-256 the lengths are 49 and 51. digestLength and hashLength are then 15 and
                // 17, the offsets where the OCTET STRING tag sits in each buffer.
                int digestLength = comparison.Length - digest.Length - 2;
                int hashLength = hash.Length - digest.Length - 2;

                // Each SEQUENCE length drops by two in the form without NULL. For SHA-256 the
                // lengths go from 0x31 and 0x0d to 0x2f and 0x0b. This assumes single-byte DER
                // lengths.
                hash[1] -= 2;
                hash[3] -= 2;

                // Compares both buffers starting at their OCTET STRING headers, since those sit at
                // different offsets once the NULL bytes are absent.
                for (int i = 0; i < digest.Length + 2; i++)
                {
                    if (comparison[digestLength + i] != hash[hashLength + i])
                    {
                        return false;
                    }

                }

                // Compares the shared prefix: both SEQUENCE headers, with the lengths adjusted
                // above, plus the OID.
                for (int i = 0; i < digestLength; i++)
                {
                    if (comparison[i] != hash[i])
                    {
                        return false;
                    }
                }

            }
            else
            {
                // Any other length difference means a different structure or digest size, so the
                // signature is rejected.
                return false;
            }
        }
        catch (Exception )
        {
            // Covers bad padding, private-key misuse and unknown digest OIDs alike.
            return false;
        }
        return true;
    }
}
