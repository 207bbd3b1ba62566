/*
 * Base for the prepared-signing results. It holds the values that must survive between preparing a
 * document and finalizing it, and writes them through ISerializable. GetObjectData writes the
 * shared keys, then the timestamp server settings when a requester is set, and then calls the
 * subclass's AddObjectData. The serialization constructor reads the same keys back and rebuilds a
 * requester of the matching kind. PreparedDocument is neither written nor read, so only the copy
 * constructor carries it over.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;

namespace Ralnoria.Pal.Precomputed
{
    public abstract class DynamicSignatureSerializationData : ISerializable
    {
        /// <summary>
        /// These three integers and the PDF/A flag pass through serialization unchanged; nothing
        /// here checks their ranges.
        /// </summary>
        public int VDictOffset { get; set; }
        public int ContentsOffsetInVDict { get; set; }
        public int ContentsLength { get; set; }
        public bool PdfACompliantSignature { get; set; }
        public SignatureTimestampConfiguration SignatureTimestampConfiguration { get; set; }
        public byte[] PreparedDocument { get; set; }
        
        protected abstract void AddObjectData(SerializationInfo info, StreamingContext context);
        protected DynamicSignatureSerializationData()
        {
        }
        
        protected DynamicSignatureSerializationData(SerializationInfo info, StreamingContext context)
        {
            VDictOffset = info.GetInt32("vDictOffset");
            ContentsOffsetInVDict = info.GetInt32("contentsOffsetVDict");
            ContentsLength = info.GetInt32("contentsLength");
            PdfACompliantSignature = info.GetBoolean("pdfACompliantSignature");

            // This key is always present because the writer stores Sha1 when no requester is set,
            // but it is only used when a URI was stored.
            var hashAlgorithm = (Digest.DigestAlgorithms)info.GetValue("timestampHashAlgorithm", typeof(Digest.DigestAlgorithms));
            var timestampUri = info.GetString("timestampUri");
            // A null or empty URI means no timestamping and leaves SignatureTimestampConfiguration
            // null.
            if (!string.IsNullOrEmpty(timestampUri))
            {
                SignatureTimestampConfiguration = new SignatureTimestampConfiguration()
                {
                    HashAlgorithm = hashAlgorithm
                };
                string timestampServerUser = info.GetString("timestampServerUser");
                string timestampServerPassword = info.GetString("timestampServerPassword");
                
                var authenticationCert = (byte[])info.GetValue("authenticationCert", typeof(byte[]));
                List<X509Certificate2> serverCertificates = null;
                
                // GetValue throws SerializationException when the key is missing, so data without
                // a serverCertificates entry still loads, with serverCertificates left null.
                try
                {
                    var encodedServerCertificates =
                        (List<byte[]>)info.GetValue("serverCertificates", typeof(List<byte[]>));
                    if (encodedServerCertificates != null)
                    {
                        serverCertificates = new List<X509Certificate2>();
                        foreach (var encodedCertificate in encodedServerCertificates)
                        {
                            serverCertificates.Add(CertificateHelper.ParseCertificate(encodedCertificate));
                        }
                    }
                }
                catch (SerializationException e)
                {
                }

                // The stored certificate decides the requester kind: a certificate means
                // certificate authentication; otherwise the stored user and password are used for
                // basic authentication.
                if (authenticationCert != null)
                {
                    SignatureTimestampConfiguration.TimestampRequester =
                        new CertificateAuthenticationTimeStampRequester(new Uri(timestampUri),
                            null, serverCertificates, CertificateHelper.ParseCertificate(authenticationCert));
                }
                else
                {
                    SignatureTimestampConfiguration.TimestampRequester =
                        new BasicAuthenticationTimeStampRequester(new Uri(timestampUri), null, serverCertificates,
                            timestampServerUser, timestampServerPassword);
                }
            }
        }
        
        /// <summary>
        /// Copies values and references, so the new object shares the same timestamp configuration
        /// and document byte array as the source.
        /// </summary>
        protected DynamicSignatureSerializationData(DynamicSignatureSerializationData data)
        {
            ContentsLength = data.ContentsLength;
            VDictOffset = data.VDictOffset;
            ContentsOffsetInVDict = data.ContentsOffsetInVDict;
            PdfACompliantSignature = data.PdfACompliantSignature;
            SignatureTimestampConfiguration = data.SignatureTimestampConfiguration;
            PreparedDocument = data.PreparedDocument;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("vDictOffset", VDictOffset);
            info.AddValue("contentsOffsetVDict", ContentsOffsetInVDict);
            info.AddValue("contentsLength", ContentsLength);
            info.AddValue("pdfACompliantSignature", PdfACompliantSignature);
            
            if (SignatureTimestampConfiguration != null && SignatureTimestampConfiguration.TimestampRequester != null)
            {
                info.AddValue("timestampHashAlgorithm", SignatureTimestampConfiguration.HashAlgorithm);
                info.AddValue("timestampUri", SignatureTimestampConfiguration.TimestampRequester.ServerUri.ToString());

                List<byte[]> serverCertificates = null;
                // An empty list is written as null, so it reads back as a null serverCertificates
                // list rather than an empty one.
                if (SignatureTimestampConfiguration.TimestampRequester.SigningCertificates != null &&
                    SignatureTimestampConfiguration.TimestampRequester.SigningCertificates.Count > 0)
                {
                    serverCertificates = new List<byte[]>();
                    foreach (X509Certificate2 cert in SignatureTimestampConfiguration.TimestampRequester
                                 .SigningCertificates)
                    {
                        serverCertificates.Add(cert.RawData);
                    }
                }

                info.AddValue("serverCertificates", serverCertificates);
                
                // Each branch writes all three credential keys, nulls included, because the reader
                // fetches them by name whenever a URI is present.
                if (SignatureTimestampConfiguration.TimestampRequester is BasicAuthenticationTimeStampRequester)
                {
                    var basicAuth = SignatureTimestampConfiguration.TimestampRequester as
                        BasicAuthenticationTimeStampRequester;

                    info.AddValue("timestampServerPassword", basicAuth.Password);
                    info.AddValue("timestampServerUser", basicAuth.Username);
                    info.AddValue("authenticationCert", null);
                }
                else if (SignatureTimestampConfiguration.TimestampRequester is
                         CertificateAuthenticationTimeStampRequester)
                {
                    info.AddValue("authenticationCert",
                        (SignatureTimestampConfiguration.TimestampRequester as
                            CertificateAuthenticationTimeStampRequester).AuthenticationCertificate.RawData);
                    info.AddValue("timestampServerPassword", null);
                    info.AddValue("timestampServerUser", null);
                }
            }
            else
            {
                // These keep both keys present; the null URI tells the reader that there is no
                // timestamp configuration.
                info.AddValue("timestampHashAlgorithm", Digest.DigestAlgorithms.Sha1);
                info.AddValue("timestampUri", null);
            }

            // Subclass keys are written last, after all the shared keys.
            AddObjectData(info, context);
        }
    }
}
