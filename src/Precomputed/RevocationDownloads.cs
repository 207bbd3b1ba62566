/*
 * HTTP fetches for revocation data: a CRL by GET, an OCSP response by POSTing a request built for
 * the certificate and its issuer. Timeouts are in milliseconds.
 */
using System.Net;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.X509;

namespace Ralnoria.Pal.Precomputed;

/// <summary>
/// Returns the one response body from the URL, untouched, as a single-item list.
/// </summary>
internal class CrlDownloader
{
    public List<byte[]> Download(string url, int timeout, IWebProxy proxy)
    {
        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Timeout = timeout;
        request.Proxy = proxy;
        return new List<byte[]> { OcspClient.ReadResponse(request) };
    }
}

internal class OcspClient
{
    public byte[] Query(string url, int timeout, IWebProxy proxy, X509Certificate certificate, X509Certificate issuer)
    {
        var generator = new OcspReqGenerator();
        // Identifies the certificate by SHA-1 hashes of the issuer's name and key, plus the
        // certificate's serial number.
        generator.AddRequest(new CertificateID(CertificateID.HashSha1, issuer, certificate.SerialNumber));
        var body = generator.Generate().GetEncoded();

        var request = (HttpWebRequest)WebRequest.Create(url);
        request.Method = "POST";
        request.ContentType = "application/ocsp-request";
        request.Timeout = timeout;
        request.Proxy = proxy;
        // The length must be set before the request stream is opened.
        request.ContentLength = body.Length;
        using (var stream = request.GetRequestStream())
        {
            stream.Write(body, 0, body.Length);
        }

        return ReadResponse(request);
    }

    internal static byte[] ReadResponse(HttpWebRequest request)
    {
        // A failing HTTP status surfaces as a WebException from GetResponse; a successful body is
        // read in full into memory.
        using var response = request.GetResponse();
        using var ms = new MemoryStream();
        response.GetResponseStream().CopyTo(ms);
        return ms.ToArray();
    }
}
