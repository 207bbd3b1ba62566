/*
 * Abstract base for clients that get an RFC 3161 timestamp for a hash computed beforehand. It
 * holds the server URI, an optional proxy and a list of signing certificates, and gives subclasses
 * two helpers. GetTimeStampRequest builds the BouncyCastle request, and GetWebRequest returns a
 * POST request aimed at serverUri. Each subclass implements GetTimeStamp by calling both, writing
 * the encoded request into the web request and parsing the reply.
 */
#region
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Tsp;
#endregion

namespace Ralnoria.Pal.Precomputed;

[Serializable]
public abstract class BaseTimestampRequester {
    protected Uri serverUri;

    protected List<X509Certificate2> signingCertificates;
    protected IWebProxy webProxy;

    protected BaseTimestampRequester(Uri serverUri, IWebProxy proxy, List<X509Certificate2> signingCertificates)
    {
        // Only the URI is checked; the proxy and the certificate list may be null.
        if (serverUri == null) throw new ArgumentNullException($"{nameof(serverUri)} can't be null!");
        this.serverUri = serverUri;
        this.signingCertificates = signingCertificates;
        webProxy = proxy;
    }

    public List<X509Certificate2> SigningCertificates => signingCertificates;

    public Uri ServerUri => serverUri;

    /// <summary>
    /// GetWebRequest reads this field each time it runs, so a proxy set after construction applies
    /// to the next request.
    /// </summary>
    public IWebProxy WebProxy { get => webProxy; set => webProxy = value; }

    public abstract TimeStampResponse GetTimeStamp(byte[] data, string hashAlgorithmOid);

    protected TimeStampRequest GetTimeStampRequest(byte[] hashValue, string hashAlgorithmOid)
    {
        // build the request to SEND to the server
        var tsGenerator = new TimeStampRequestGenerator();
        // Asks the server to include its signing certificate in the returned token.
        tsGenerator.SetCertReq(true);

        // The nonce is a random value from 0 to int.MaxValue - 1, so two requests for the same
        // hash still differ.
        var request = tsGenerator.Generate(hashAlgorithmOid, hashValue,
            Org.BouncyCastle.Math.BigInteger.ValueOf(RandomNumberGenerator.GetInt32(int.MaxValue)));
        return request;
    }

    protected HttpWebRequest GetWebRequest()
    {
        // Configure the HTTP request
        var webRequest = (HttpWebRequest)WebRequest.Create(serverUri);
        webRequest.Method = "POST";
        webRequest.ContentType = "application/timestamp-query";
        webRequest.Proxy = webProxy;
        // Each request uses a fresh connection that is closed after the single request and
        // response.
        webRequest.KeepAlive = false;
        return webRequest;
    }
}
