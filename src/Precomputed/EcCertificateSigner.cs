/*
 * ECDSA sibling of RsaSigner: checks a raw r||s signature over a hash with the certificate's key.
 */
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;

namespace Ralnoria.Pal.Precomputed;

public class EcCertificateSigner : AsymmetricSigner
{
    public EcCertificateSigner(X509Certificate2 certificate) : base(certificate)
    {
    }

    /// <summary>
    /// Returns the bit length of the curve order.
    /// </summary>
    public override int GetSignatureSize() => ((ECPublicKeyParameters)Certificate.GetPublicKey()).Parameters.N.BitLength;

    public bool VerifyECDSASignature(byte[] hash, SplitKeyPair signature)
    {
        var verifier = new ECDsaSigner();
        verifier.Init(false, Certificate.GetPublicKey());
        return verifier.VerifySignature(hash, new BigInteger(1, signature.GetSigR()), new BigInteger(1, signature.GetSigS()));
    }
}

/// <summary>
/// A raw ECDSA signature split into its two equal halves, r and s.
/// </summary>
public class SplitKeyPair
{
    private readonly byte[] _signature;

    public SplitKeyPair(byte[] signature)
    {
        _signature = signature;
    }

    public byte[] GetSigR() => _signature.Take(_signature.Length / 2).ToArray();

    public byte[] GetSigS() => _signature.Skip(_signature.Length / 2).ToArray();
}
