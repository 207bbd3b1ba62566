/*
 * Static helpers for two ways of checking revocation. The CRL path goes from
 * GetCrlDistributionPoints to DownloadCrl, then ParseCrl, then the CRL overload of
 * GetCertificateStatus. The OCSP path goes from GetOcspDistributionPoints to DownloadOcsp, then
 * ParseOcsp, then the OCSP overload of GetCertificateStatus and GetOcspSigningCertificateChain.
 * Both status methods return, through validUntil, the next-update time from the source, or null
 * when it gives none. Nothing is kept between calls, and bad input or verification failures
 * surface as exceptions rather than statuses.
 */
#region

using System;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;
using CertificateStatus = Ralnoria.Pal.Precomputed.CertificateStatus;

#endregion

namespace Ralnoria.Pal.Precomputed;

public static class CertificateRevocationChecker {
    /// <summary>
    ///     Download a CRL
    /// </summary>
    public static byte[] DownloadCrl(string crlDistributionPoint, int timeout, IWebProxy proxy)
    {
        // Only the first element of the downloaded result is returned.
        return new CrlDownloader().Download(crlDistributionPoint, timeout, proxy)[0];
    }

    /// <summary>
    ///     Parse CRL
    /// </summary>
    public static X509Crl ParseCrl(byte[] crlData)
    {
        // create a CRL
        var parser = new X509CrlParser();

        return parser.ReadCrl(crlData);
    }

    /// <summary>
    ///     Is certificate revoked by CRL
    /// </summary>
    public static CertificateStatus GetCertificateStatus(CertificateHelper certificate, CertificateHelper rootCertificate,
        X509Crl crl, bool checkSignature, out DateTime? validUntil)
    {
        if (certificate == null) throw new ArgumentException($" {nameof(certificate)} can't be null");

        // When checkSignature is false, rootCertificate is not used and may be null, and the CRL
        // is used without checking its signature.
        if (checkSignature) {
            if (rootCertificate == null)
                throw new ArgumentException(
                    $" {nameof(rootCertificate)} can't be null");

            // Verify throws if the CRL was not signed with this key, so a bad signature comes out
            // as an exception, not as a status.
            crl.Verify(rootCertificate.X509CertificateBc.GetPublicKey());
        }

        validUntil = null;
        // nextUpdate is optional in a CRL; when it is missing, validUntil stays null.
        if (crl.NextUpdate != null) validUntil = crl.NextUpdate.Value;

        // A CRL lookup gives only Revoked or Good, never Unknown.
        return crl.IsRevoked(certificate.X509CertificateBc) ? CertificateStatus.Revoked : CertificateStatus.Good;
    }

    /// <summary>
    ///     Get CRL distribution points from a certificate
    /// </summary>
    public static List<string> GetCrlDistributionPoints(CertificateHelper certificate)
    {
        var crls = new List<string>();

        // The extension value comes back as an octet string that wraps the DER encoding of the
        // CRLDistributionPoints sequence.
        var crldpExt =
            certificate.X509CertificateBc.GetExtensionValue(X509Extensions
                .CrlDistributionPoints);

        // A certificate without the extension yields an empty list, not null.
        if (crldpExt == null)
            return crls;

        var crldpExtOctets = crldpExt.GetOctets();
        using ( var oct = new Asn1InputStream(crldpExtOctets)) {
            var extensionObject = oct.ReadObject();
            var crldp = CrlDistPoint.GetInstance(extensionObject);
            foreach (var dp in crldp.GetDistributionPoints()) {
                // PointType 0 is fullName. Points that use nameRelativeToCRLIssuer, or have no
                // name at all, are skipped.
                if (dp.DistributionPointName == null || dp.DistributionPointName.PointType != 0) continue;

                var genNames = GeneralNames.GetInstance(dp.DistributionPointName.Name).GetNames();
                foreach (var generalName in genNames)
                    if (generalName.TagNo == GeneralName.UniformResourceIdentifier) {
                        // Only URI entries are kept. For example, a fullName holding an http URI
                        // and a directory name yields just the http string.
                        var location = DerIA5String.GetInstance(generalName.Name).GetString();
                        crls.Add(location);
                    }
            }
        }


        return crls;
    }

    /// <summary>
    ///     Download an ocsp response
    /// </summary>
    public static byte[] DownloadOcsp(CertificateHelper certificate, CertificateHelper rootCertificate,
        string ocspDistributionPoint, int timeout, IWebProxy proxy)
    {
        // Both certificates are required because both are passed to the query below.
        if (certificate == null) throw new ArgumentException($" {nameof(certificate)} can't be null");

        if (rootCertificate == null) throw new ArgumentException($" {nameof(rootCertificate)} can't be null");

        // Returns the raw response bytes; ParseOcsp turns them into an OcspResp.
        return new OcspClient().Query(ocspDistributionPoint, timeout, proxy,
            certificate.X509CertificateBc, rootCertificate.X509CertificateBc);
    }

    /// <summary>
    ///     Parse ocsp response
    /// </summary>
    public static OcspResp ParseOcsp(byte[] ocspData)
    {
        // The constructor parses the DER bytes and throws on malformed input.
        return new OcspResp(ocspData);
    }

    /// <summary>
    ///     Get certificate status from OCSP response
    /// </summary>
    public static CertificateStatus GetCertificateStatus(OcspResp ocsp, out DateTime? validUntil)
    {
        // This is the status of the whole response, not the certificate; for example, a tryLater
        // or unauthorized response throws here.
        if (ocsp.Status != OcspRespStatus.Successful)
            throw new ApplicationException($"Bad ocsp status: {ocsp.Status}");

        // The cast assumes a basic OCSP response.
        var response = (BasicOcspResp)ocsp.GetResponseObject();

        // check if we have only one response
        if (response.Responses.Length != 1)
            throw new ApplicationException(
                $"OCSP response must contain exactly 1 SingleResp object but contains {response.Responses.Length}.");

        // Exactly one SingleResp is required, so it is taken without matching its CertID against
        // the certificate.
        var singleResp = response.Responses[0];

        validUntil = null;
        // nextUpdate is optional; without it validUntil stays null.
        if (singleResp.NextUpdate != null) validUntil = singleResp.NextUpdate.Value;

        var certificateStatus = singleResp.GetCertStatus();
        // BouncyCastle represents the good status as null, so this comparison tests for null.
        if (certificateStatus == Org.BouncyCastle.Ocsp.CertificateStatus.Good) return CertificateStatus.Good;

        // check if the OCSP user certificate is revoked
        if (certificateStatus is RevokedStatus)
            return CertificateStatus.Revoked;

        if (certificateStatus is UnknownStatus) return CertificateStatus.Unknown;

        // Reached only for a status object of any other type.
        throw new ApplicationException("Can't extract the certificate ocsp status");
    }

    /// <summary>
    ///     Get the certificate chain of the ocsp response
    /// </summary>
    public static List<X509Certificate2> GetOcspSigningCertificateChain(OcspResp ocsp)
    {
        if (ocsp.Status != OcspRespStatus.Successful)
            throw new ApplicationException($"Bad ocsp status: {ocsp.Status}");

        var certificates = new List<X509Certificate2>();
        var response = (BasicOcspResp)ocsp.GetResponseObject();
        var certs = response.GetCerts();
        // When the response embeds no certificates, an empty list is returned and the signature is
        // not checked.
        if (certs == null || certs.Length < 1) return certificates;

        // Each BouncyCastle certificate is converted through its DER encoding.
        foreach (var sigCert in certs) certificates.Add(CertificateHelper.ParseCertificate(sigCert.GetEncoded()));

        // build chain
        var chain = CertificateHelper.BuildCertificateChain(certificates);

        // check if OCSP response is signed by the first certificate of the chain
        var valid = response.Verify(new CertificateHelper(chain.First!.Value).X509CertificateBc.GetPublicKey());
        // The signature is checked against the public key of the first node of the built chain; a
        // mismatch throws.
        if (!valid) throw new ApplicationException("The ocsp response signature is not valid!");

        // The certificates are returned in the order the response listed them, not in chain order.
        return certificates;
    }

    /// <summary>
    ///     Get OCSP distribution points from a certificate
    /// </summary>
    public static List<string> GetOcspDistributionPoints(CertificateHelper certificate)
    {
        var locations = new List<string>();

        var ocspExt = certificate.X509CertificateBc.GetExtensionValue(X509Extensions
            .AuthorityInfoAccess);

        // A certificate without Authority Information Access yields an empty list.
        if (ocspExt == null)
            return locations;

        var ocspExtOctets = ocspExt.GetOctets();
        using ( var oct = new Asn1InputStream(ocspExtOctets) ) {
            var extensionObject = oct.ReadObject();
            var authorityInformationAccess = AuthorityInformationAccess.GetInstance(extensionObject);
            foreach (var accessDescription in authorityInformationAccess.GetAccessDescriptions()) {
                // Entries that are not an OCSP-method URI are skipped, for example a caIssuers URI
                // or an OCSP entry given as a directory name.
                if (accessDescription == null
                    || accessDescription.AccessLocation == null
                    || accessDescription.AccessLocation.Name == null
                    || accessDescription.AccessLocation.TagNo != GeneralName.UniformResourceIdentifier
                    || !accessDescription.AccessMethod.Equals(X509ObjectIdentifiers.OcspAccessMethod))
                    continue;

                var location = DerIA5String.GetInstance(accessDescription.AccessLocation.Name).GetString();

                locations.Add(location);
            }
        }


        return locations;
    }
}
