/*
 * Gets a timestamp for a hash computed beforehand by posting a DER-encoded request to the server,
 * sending HTTP Basic credentials. The base class builds the request. It is sent, the HTTP status
 * is checked, and the body is parsed into a TimeStampResponse. Responses with a status above
 * GrantedWithMods are rejected. The response is then passed, together with the original request,
 * to TimeStampValidator.BuildExternalTimestampResponse, whose result is returned. Any failure
 * while sending or parsing is wrapped in a TimeStampingException that names the server URL.
 */
#region

using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Ralnoria.Pal.Precomputed;
using System.Net;
using Org.BouncyCastle.Asn1.Cmp;

#endregion

namespace Ralnoria.Pal.Precomputed;

public class BasicAuthenticationTimeStampRequester : BaseTimestampRequester {
    private readonly string password;
    private readonly string userName;

    public BasicAuthenticationTimeStampRequester(Uri serverUri, IWebProxy proxy,
        List<X509Certificate2> signingCertificates, string userName, string password) : base(serverUri, proxy,
        signingCertificates)
    {
        this.userName = userName;
        this.password = password;
    }

    public string Password => password;

    public string Username => userName;

    public override TimeStampResponse GetTimeStamp(byte[] data, string hashAlgorithmOid)
    {
        // Despite its name, data is the hash value that goes into the request, not the document
        // content.
        if (data == null) throw new ArgumentNullException($"{nameof(data)} can't be null!");
        // This is a static ServicePointManager setting, so it affects every HTTP request in the
        // process, not just this one; the body is sent without waiting for a 100-Continue reply.
        ServicePointManager.Expect100Continue = false;
        // build the time stamp request to be sent to the http URL
        var request = GetTimeStampRequest(data, hashAlgorithmOid);
        var rawRequest = request.GetEncoded();

        Org.BouncyCastle.Tsp.TimeStampResponse timeStampResponse;
        try {
            // Configure the HTTP request
            var webRequest = GetWebRequest();

            // add authentication credentials
            var myCache = new CredentialCache { { serverUri, "Basic", new NetworkCredential(Username, Password) } };
            // The cache holds the credentials only for serverUri with the Basic scheme, so they
            // are offered only to that URI.
            webRequest.Credentials = myCache;

            var writeReqStream = webRequest.GetRequestStream();
            writeReqStream.Write(rawRequest, 0, rawRequest.Length);
            // The request stream must be closed to finish the body before GetResponse is called.
            writeReqStream.Close();

            using ( var response = (HttpWebResponse)webRequest.GetResponse()) {
                // Error statuses usually surface as a WebException from GetResponse. This check
                // catches any other status that is not 200, such as 204.
                if (response.StatusCode != HttpStatusCode.OK)
                    throw new Exception("Time Stamp Web Response StatusCode is not 'OK'." +
                                        Enum.GetName(typeof(HttpStatusCode), response.StatusCode));
                var responseStream = response.GetResponseStream();
                timeStampResponse = new Org.BouncyCastle.Tsp.TimeStampResponse(responseStream);
                responseStream.Close();
            }
        }
        catch (Exception e) {
            // This also wraps the status exception thrown above and any parse error from the
            // TimeStampResponse constructor, so callers see only TimeStampingException from the
            // network stage.
            throw new TimeStampingException("Time Stamp Service failed (Url: " + ServerUri.ToString() + ").", e);
        }

        if (timeStampResponse == null) throw new TimeStampingException("The TimeStampResponse was NULL");

        // PKIStatus 0 (granted) and 1 (grantedWithMods) pass. For example, status 2 (rejection)
        // throws, and the server's status text goes into the message.
        if (timeStampResponse.Status > (int)PkiStatus.GrantedWithMods)
            throw new TimeStampingException(
                $"The Timestamp response status was NOT GRANTED!\nTimestamp response status: {timeStampResponse.Status} - {timeStampResponse.GetStatusString()}");
       // The original request is passed along so the response can be checked against it.
       var timeStampResult  = TimeStampValidator.BuildExternalTimestampResponse(serverUri, timeStampResponse, request);
        return timeStampResult;
    }
}
