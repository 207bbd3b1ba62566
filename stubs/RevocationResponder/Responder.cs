// Stand-in for a certificate authority's OCSP responder and CRL distribution point: serves the CA's CRL (GET) and answers OCSP requests (POST) on 127.0.0.1.
using System.Net;
using System.Net.Sockets;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace RevocationResponder
{
    public sealed class Responder : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly X509Certificate issuer;
        private readonly AsymmetricKeyParameter key;
        private readonly HashSet<BigInteger> revoked = new HashSet<BigInteger>();

        // ca: the CA certificate with its private key; the responder listens on a free port at once.
        public Responder(System.Security.Cryptography.X509Certificates.X509Certificate2 ca)
        {
            issuer = DotNetUtilities.FromX509Certificate(ca);
            key = DotNetUtilities.GetKeyPair(System.Security.Cryptography.X509Certificates.RSACertificateExtensions.GetRSAPrivateKey(ca)).Private;
            Url = FreeUrl();
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = Task.Run(Serve);
        }

        public string Url { get; }
        public string CrlUrl => Url + "ca.crl";
        public string OcspUrl => Url + "ocsp";

        // An http URL on 127.0.0.1 at a port nothing listens on at the time of the call.
        public static string FreeUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}/";
        }

        public void Revoke(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate)
        {
            lock (revoked) revoked.Add(new BigInteger(certificate.SerialNumber, 16));
        }

        private bool IsRevoked(BigInteger serial)
        {
            lock (revoked) return revoked.Contains(serial);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try
                {
                    var body = new MemoryStream();
                    context.Request.InputStream.CopyTo(body);
                    var post = context.Request.HttpMethod == "POST";
                    // Every POST is read as an OCSP request and every GET, on any path, gets the
                    // CRL, so an OCSP request sent by GET, which RFC 6960 allows, is answered with
                    // the CRL here.
                    var answer = post ? Ocsp(new OcspReq(body.ToArray())) : Crl();
                    context.Response.ContentType = post ? "application/ocsp-response" : "application/pkix-crl";
                    context.Response.ContentLength64 = answer.Length;
                    context.Response.OutputStream.Write(answer);
                }
                catch (Exception) { context.Response.StatusCode = 500; }
                context.Response.Close();
            }
        }

        // good or revoked for certificates of this CA, unknown for any other.
        private byte[] Ocsp(OcspReq request)
        {
            var generator = new BasicOcspRespGenerator(new RespID(issuer.SubjectDN));
            foreach (var item in request.GetRequestList())
            {
                var id = item.GetCertID();
                // Revocation is always dated one day before the request, with reason
                // keyCompromise, whatever the Revoke call; a real CA reports when and why each
                // certificate was revoked.
                var status = !id.MatchesIssuer(issuer) ? new UnknownStatus()
                    : IsRevoked(id.SerialNumber) ? new RevokedStatus(DateTime.UtcNow.AddDays(-1), CrlReason.KeyCompromise) : CertificateStatus.Good;
                generator.AddResponse(id, status, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddDays(1), null);
            }
            var basic = generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", key), new[] { issuer }, DateTime.UtcNow);
            return new OCSPRespGenerator().Generate(OcspRespStatus.Successful, basic).GetEncoded();
        }

        private byte[] Crl()
        {
            var generator = new X509V2CrlGenerator();
            generator.SetIssuerDN(issuer.SubjectDN);
            generator.SetThisUpdate(DateTime.UtcNow.AddMinutes(-5));
            generator.SetNextUpdate(DateTime.UtcNow.AddDays(1));
            lock (revoked)
                foreach (var serial in revoked) generator.AddCrlEntry(serial, DateTime.UtcNow.AddDays(-1), CrlReason.KeyCompromise);
            // The CRL number is always 1, while RFC 5280 has a CA raise it with every CRL it
            // issues.
            generator.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.One));
            return generator.Generate(new Asn1SignatureFactory("SHA256WithRSA", key)).GetEncoded();
        }

        public void Dispose() => listener.Close();
    }
}
