/*
 * Wraps one certificate in two views, a .NET X509Certificate2 and a Bouncy Castle certificate
 * parsed from the same DER bytes, and answers questions about it: thumbprint match,
 * self-signature, the OCSP no-check flag, and whether an OCSP response or CRL belongs to it.
 * FindRootCertificate tries several identifier matches against a candidate collection, and each
 * match must be confirmed by _IsSignedBy verifying the signature with the candidate's public key.
 * BuildCertificateChain and its recursive helper create a new helper for each certificate and use
 * IsSelfSigned and FindRootCertificate to link each certificate to its issuer in a linked list.
 * The static ParseCertificate overloads accept either binary data or Base64 text stored as ASCII
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Ocsp;
using Org.BouncyCastle.Asn1.Ocsp;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace Ralnoria.Pal
{
    public class CertificateHelper
    {
        /// <summary>
        /// Used by the constructor and by the X509Certificate2 overload of _IsSignedBy to turn DER
        /// bytes into Bouncy Castle certificates.
        /// </summary>
        private X509CertificateParser _parser;

        private X509Certificate2 _certificate;

        /// <summary>
        /// The Bouncy Castle copy of _certificate, used for signature checks, extensions and the
        /// OCSP match; both fields are set once in the constructor and are never replaced.
        /// </summary>
        private X509Certificate _bcCertificate;

        public CertificateHelper(X509Certificate2 certificate)
        {
            _parser = new X509CertificateParser();
            this._certificate = certificate;

            // Parsing RawData gives the Bouncy Castle view the same DER encoding as the .NET
            // object, so both views describe one certificate.
            this._bcCertificate = _parser.ReadCertificate(certificate.RawData);
        }

        /// <summary>
        /// Get the X509 (.NET) Certificate2
        /// </summary>
        public X509Certificate2 X509Certificate
        {
            get { return _certificate; }
        }

        /// <summary>
        ///  Get the X509 (Bouncy Castle) certificate.
        /// </summary>
        public X509Certificate X509CertificateBc
        {
            get { return _bcCertificate; }
        }

        /// <summary>
        /// First tries the bytes as an encoded certificate. On a CryptographicException it reads
        /// them as ASCII Base64 text, decodes that, and tries again. If the second attempt fails,
        /// the first exception is rethrown. Other exception types from the first attempt are not
        /// caught.
        /// </summary>
        public static X509Certificate2 ParseCertificate(byte[] bytes)
        {
            try
            {
                return new X509Certificate2(bytes);
            }
            catch (CryptographicException cex)
            {
                try
                {
                    return new X509Certificate2(Convert.FromBase64String(Encoding.ASCII.GetString(bytes)));
                }
                catch
                {
                    throw cex;
                }
            }
        }

        /// <summary>
        /// Uses the same two-step fallback as the single-argument overload, passing the password
        /// and the storage flags to both attempts.
        /// </summary>
        public static X509Certificate2 ParseCertificate(byte[] bytes, string password, X509KeyStorageFlags flags)
        {
            try
            {
                return new X509Certificate2(bytes, password, flags);
            }
            catch (CryptographicException cex)
            {
                try
                {
                    return new X509Certificate2(Convert.FromBase64String(Encoding.ASCII.GetString(bytes)), password, flags);
                }
                catch
                {
                    throw cex;
                }
            }
        }

        /// <summary>
        /// Exports the given certificate to PEM format (Privacy-enhanced Electronic Mail Base64)
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public string ExportToPem(X509Certificate2 cert)
        {
            StringBuilder builder = new StringBuilder("-----BEGIN CERTIFICATE-----");
            builder.AppendLine();
            // InsertLineBreaks splits the Base64 body into lines of 76 characters; the footer
            // follows on its own line, and the result ends with a line break.
            builder.AppendLine(Convert.ToBase64String(cert.Export(X509ContentType.Cert), Base64FormattingOptions.InsertLineBreaks));
            builder.AppendLine("-----END CERTIFICATE-----");

            return builder.ToString();
        }

        /// <summary>
        /// Exports the given this certificate to PEM format (Privacy-enhanced Electronic Mail Base64)
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public string ExportToPem()
        {
            return this.ExportToPem(_certificate);
        }


        /// <summary>
        /// Both sides go through NormalizeThumbprint, so case, surrounding spaces and dashes don't
        /// matter; a null argument throws ArgumentNullException.
        /// </summary>
        public bool HasThumbprint(string thumbprint)
        {
            return this.NormalizeThumbprint(this._certificate.Thumbprint).Equals(this.NormalizeThumbprint(thumbprint));
        }

        public string NormalizeThumbprint(string thumbprint)
        {
            if (thumbprint == null)
            {
                throw new ArgumentNullException("thumbprint");
            }

            // Example: " AB-CD%2dEF " trims to "AB-CD%2dEF", lowercases to "ab-cd%2def", drops the
            // dash to give "abcd%2def", then drops "%2d" to give "abcdef"; lowercasing runs before
            // the replacements.
            thumbprint = thumbprint.Trim()
                .ToLower()
                .Replace("-", String.Empty)
                .Replace("%2d", String.Empty)
                .Replace("%2D", String.Empty);
            // One leading U+200E character is removed, but a string made of that character alone
            // is returned unchanged.
            if (thumbprint.Length > 1 && thumbprint[0] == 0x200e)
            {
                thumbprint = thumbprint.Substring(1);
            }

            return thumbprint;
        }

        /// <summary>
        /// True when the signature verifies against the certificate's own public key; the issuer
        /// name does not have to equal the subject.
        /// </summary>
        public bool IsSelfSigned()
        {
            return _IsSignedBy(this._bcCertificate, this._bcCertificate);
        }

        /// <summary>
        /// Determines if the certificate is signed by the validating certificate
        /// </summary>
        /// <param name="toCheck"></param>
        /// <param name="validatingCert"></param>
        private static bool _IsSignedBy(X509Certificate toCheck, X509Certificate validatingCert)
        {
            // Only signature and key errors map to false; any other exception from GetPublicKey or
            // Verify reaches the caller.
            try
            {
                AsymmetricKeyParameter pk = validatingCert.GetPublicKey();
                toCheck.Verify(pk);
                return true;
            }
            catch (SignatureException)
            {
                return false;
            }
            catch (InvalidKeyException)
            {
                return false;
            }
            catch (SecurityUtilityException)
            {
                return false;
            }
        }

        public bool HasOcspNoCheckFlagSet()
        {
            // Only the presence of the extension counts; its value is not read.
            var extension = _bcCertificate.GetExtensionValue(OcspObjectIdentifiers.PkixOcspNocheck);
            return extension != null;
        }


        /// <summary>
        /// An instance method because it reuses _parser to convert the .NET candidate before
        /// verifying.
        /// </summary>
        private bool _IsSignedBy(X509Certificate toCheck, X509Certificate2 validatingCert)
        {
            return _IsSignedBy(toCheck, _parser.ReadCertificate(validatingCert.RawData));
        }

        /// <summary>
        /// Build and verify the certificate chain.
        /// </summary>
        private static void _BuildCertificateChain(LinkedList<X509Certificate2> chain, X509Certificate2 last, List<X509Certificate2> certificateList)
        {
            // Recursion stops when last is self-signed, when no issuer for it is found in
            // certificateList, or when that issuer is already in the chain, which also ends
            // cycles.
            CertificateHelper helperLast = new CertificateHelper(last);
            if (!helperLast.IsSelfSigned())
            {
                X509Certificate2 rootCertificateFound = helperLast.FindRootCertificate(certificateList);

                if (rootCertificateFound != null)
                {
                    if (!chain.Contains(rootCertificateFound))
                    {
                        // The issuer is inserted right after the certificate it signed, so the
                        // list runs from subject toward root; last must already be in the chain
                        // for Find to locate it.
                        chain.AddAfter(chain.Find(last), rootCertificateFound);
                        _BuildCertificateChain(chain, rootCertificateFound, certificateList);
                    }
                }
            }
        }

        public static LinkedList<X509Certificate2> BuildCertificateChain(List<X509Certificate2> certificateList)
        {
            LinkedList<X509Certificate2> chain = new LinkedList<X509Certificate2>();

            foreach (X509Certificate2 cert in certificateList)
            {
                CertificateHelper helper = new CertificateHelper(cert);

                if (!helper.IsSelfSigned())
                {
                    if (!chain.Contains(cert))
                    {
                        chain.AddFirst(cert);
                        _BuildCertificateChain(chain, cert, certificateList);
                    }
                }

                // Returns early once every input certificate has been placed; otherwise whatever
                // was linked is returned, which may be empty.
                if (chain.Count == certificateList.Count)
                {
                    return chain;
                }
            }

            return chain;
        }

        /// <summary>
        /// Find the issuing certificate in the given collection using the authority key identifier,
        /// the subject or the issuer name.
        /// </summary>
        /// <returns>the root certificate</returns>
        public X509Certificate2 FindRootCertificate(ICollection<X509Certificate2> rootCertificates)
        {
            // if self-signed, there's no root certificate
            if (IsSelfSigned())
                return null;

            // Each lookup step runs only if the earlier ones found nothing, every match must also
            // pass a signature check, and an empty collection yields null.
            string authorityKeyIdentifier = string.Empty;
            string rawIssuer = string.Empty;

            X509ExtensionCollection extensions = _certificate.Extensions;
            foreach (X509Extension extension in extensions)
            {
                if (extension.Oid.Value.Equals("2.5.29.35"))
                {
                    authorityKeyIdentifier = extension.Format(true);
                    break;
                }
            }


            // Keeps only the trimmed text after the first '=', with dashes removed; when the
            // extension is absent the value stays empty.
            authorityKeyIdentifier = authorityKeyIdentifier.Replace("-", string.Empty);
            int pos = authorityKeyIdentifier.IndexOf("=");
            if (pos > -1)
            {
                authorityKeyIdentifier = authorityKeyIdentifier.Substring(pos + 1, authorityKeyIdentifier.Length - (pos + 1));
            }

            authorityKeyIdentifier = authorityKeyIdentifier.Trim();

            X509Certificate2 rootCert = null;
            foreach (X509Certificate2 cert in rootCertificates)
            {
                string serialNumber = cert.GetSerialNumberString();
                // First step: compare that text with each candidate's serial number string,
                // ignoring case.
                if (authorityKeyIdentifier.Equals(serialNumber, StringComparison.CurrentCultureIgnoreCase) && this._IsSignedBy(_bcCertificate, cert))
                {
                    rootCert = cert;
                    break;
                }
            }

            if (rootCert == null)
            {
                string keyIdentifier = string.Empty;


                // Second step: reread the formatted authority key identifier, with dashes removed
                // but not cut at '='; an empty result skips this step.
                foreach (X509Extension extension in extensions)
                {
                    if (extension.Oid.Value.Equals("2.5.29.35"))
                    {
                        keyIdentifier = extension.Format(true);
                        break;
                    }
                }

                keyIdentifier = keyIdentifier.Replace("-", string.Empty);
                if (!keyIdentifier.Equals(string.Empty))
                {
                    foreach (X509Certificate2 cert in rootCertificates)
                    {
                        foreach (X509Extension extension in cert.Extensions)
                        {
                            if (extension.Oid.Value.Equals("2.5.29.14"))
                            {
                                X509SubjectKeyIdentifierExtension x509extension = (X509SubjectKeyIdentifierExtension)extension;
                                authorityKeyIdentifier = x509extension.SubjectKeyIdentifier;
                                break;
                            }
                        }

                        keyIdentifier = keyIdentifier.ToLower();
                        authorityKeyIdentifier = authorityKeyIdentifier.ToLower();

                        if (!String.IsNullOrEmpty(authorityKeyIdentifier))
                        {
                            // A match means the candidate's subject key identifier appears
                            // anywhere in the lowercased authority key text.
                            int keyIdPosition = keyIdentifier.IndexOf(authorityKeyIdentifier);
                            if (keyIdPosition > -1 && this._IsSignedBy(_bcCertificate, cert))
                            {
                                rootCert = cert;
                                break;
                            }
                        }
                    }
                }
            }


            if (rootCert == null)
            {
                // Third step: compare each candidate's lowercased subject with whatever
                // authorityKeyIdentifier holds now.
                authorityKeyIdentifier = authorityKeyIdentifier.ToLower();

                foreach (X509Certificate2 cert in rootCertificates)
                {
                    if (authorityKeyIdentifier.Equals(cert.Subject.ToLower()) && this._IsSignedBy(_bcCertificate, cert))
                    {
                        rootCert = cert;
                        break;
                    }
                }
            }

            // final attempt: match the issuer with the subject
            if (rootCert == null)
            {
                // Issuer and subject are compared as whole distinguished-name strings, ignoring
                // case, so different attribute order or spacing gives no match.
                rawIssuer = _certificate.Issuer;

                foreach (X509Certificate2 cert in rootCertificates)
                {
                    string rawSubject = cert.Subject;

                    if (rawIssuer.Equals(rawSubject, StringComparison.InvariantCultureIgnoreCase) && this._IsSignedBy(_bcCertificate, cert))
                    {
                        rootCert = cert;
                        break;
                    }
                }
            }

            return rootCert;
        }

        public bool IsOcspResponseForThisCertificate(OcspResp ocsp)
        {
            // Any response other than Successful is rejected before GetResponseObject is read.
            if (ocsp.Status != OcspRespStatus.Successful)
            {
                return false;
            }

            BasicOcspResp br = (BasicOcspResp)ocsp.GetResponseObject();
            // Exactly one SingleResp is required, so a response covering several certificates is
            // rejected.
            if (br.Responses.Length != 1)
            {
                return false;
            }

            SingleResp sr = br.Responses[0];
            CertificateID cId = sr.GetCertID();
            // The issuer name hash tells apart certificates of other issuers with the same serial.
            byte[] issuerNameHash = DigestUtilities.CalculateDigest(cId.HashAlgOid, this.X509CertificateBc.IssuerDN.GetEncoded());
            // Both the serial number and the issuer name hash must match; the hash uses the
            // algorithm named in the response's certificate ID.
            if (cId.SerialNumber.Equals(this.X509CertificateBc.SerialNumber) && issuerNameHash.SequenceEqual(cId.GetIssuerNameHash()))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool IsCrlForThisCertificate(X509Crl crl, CertificateHelper root)
        {
            try
            {
                // root should hold the certificate that signed the CRL; any failure, including a
                // bad signature or an unusable key, returns false.
                crl.Verify(root.X509CertificateBc.GetPublicKey());
            }
            catch
            {
                return false;
            }

            // A CRL signed by the issuer belongs to the certificate whether or not it lists it as revoked.
            return true;
        }
    }
}
