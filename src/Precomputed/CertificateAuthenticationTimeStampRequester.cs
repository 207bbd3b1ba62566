/*
 * Same timestamp flow as the Basic-authentication requester, but it authenticates with a TLS
 * client certificate attached to the HTTP request. It builds the request from the given hash,
 * posts the DER bytes and checks for HTTP 200. It parses the body, rejects PKI statuses above
 * GrantedWithMods and returns the result of TimeStampValidator.BuildExternalTimestampResponse.
 * Here the request is encoded inside the try block, so encoding errors are also wrapped, and the
 * wrapping message does not include the server URL.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using Org.BouncyCastle.Asn1.Cmp;

namespace Ralnoria.Pal.Precomputed;

public class CertificateAuthenticationTimeStampRequester : BaseTimestampRequester {
    private readonly X509Certificate2 authenticationCertificate;

    public CertificateAuthenticationTimeStampRequester(Uri serverUri, IWebProxy proxy,
        List<X509Certificate2> signingCertificates, X509Certificate2 authenticationCertificate) : base(serverUri,
        proxy, signingCertificates)
    {
        // The certificate is required at construction, so GetTimeStamp can always attach a client
        // certificate.
        this.authenticationCertificate = authenticationCertificate ??
                                         throw new ArgumentNullException(
                                             $"{nameof(authenticationCertificate)} can't be null!");
    }

    public X509Certificate2 AuthenticationCertificate => authenticationCertificate;

    public override TimeStampResponse GetTimeStamp(byte[] hash, string hashAlgorithmOid)
    {
        // The hash goes into the request as given; it is not hashed again here.
        if (hash == null) throw new ArgumentNullException($"{nameof(hash)} can't be null!");

        // get the request
        var request = GetTimeStampRequest(hash, hashAlgorithmOid);


        Org.BouncyCastle.Tsp.TimeStampResponse timeStampResponse = null;
        try {
            // Configure the HTTP request
            var webRequest = GetWebRequest();

            // add the certificate used for authentication
            webRequest.ClientCertificates.Add(authenticationCertificate);

            // write request
            var writeReqStream = webRequest.GetRequestStream();
            // Encoding happens inside the try block, so a failure here is wrapped in
            // TimeStampingException as well.
            var rawRequest = request.GetEncoded();

            writeReqStream.Write(rawRequest, 0, rawRequest.Length);

            // Closing the stream finishes the request body before GetResponse sends it.
            writeReqStream.Close();

            // get response
            var response =  (HttpWebResponse)webRequest.GetResponse();
            // Non-200 statuses that GetResponse does not throw for are turned into an exception,
            // which the catch below wraps.
            if (!response.StatusCode.Equals(HttpStatusCode.OK))
                throw new Exception("Time Stamp Web Response StatusCode is not 'OK'." +
                                    Enum.GetName(typeof(HttpStatusCode), response.StatusCode));

            var responseStream = response.GetResponseStream();
             timeStampResponse = new Org.BouncyCastle.Tsp.TimeStampResponse(responseStream);
            responseStream.Close();
        }
        catch (Exception e) {
            // Every failure in the HTTP stage, including the status check and response parsing, is
            // reported as a single TimeStampingException with the cause inside.
            throw new TimeStampingException("Time Stamp Service failed.", e);
        }

        if (timeStampResponse == null) throw new TimeStampingException("The TimeStampResponse was NULL");

        // Only PKI statuses 0 and 1 continue; for example, 2 (rejection) throws with the server's
        // status text.
        if (timeStampResponse.Status > (int)PkiStatus.GrantedWithMods)
            throw new TimeStampingException(
                $"The Timestamp response status was NOT GRANTED!\nTimestamp response status: {timeStampResponse.Status} - {timeStampResponse.GetStatusString()}");

        // parse response
        var timeStampResult  = TimeStampValidator.BuildExternalTimestampResponse(serverUri, timeStampResponse, request);
        // The request is passed along so the response can be matched against it.
        return timeStampResult;
    }
}
