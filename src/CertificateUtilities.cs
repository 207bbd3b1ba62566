using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace Ralnoria.Pal
{
    public class CertificateUtilities
    {
        public CertificateUtilities()
        {

        }

        /// <summary>
        /// Determines if the recipient name matches the certificate subject according to the signing ... rules.
        /// A simple method would be a string compare, but that's a bit too rigid. There are some rules, noted below in the code.
        /// </summary>
        /// <param name="recipientName">assumed is recipient name in a signed Word doc, Excel sheet or PDF doc (last row)</param>
        /// <param name="certificateName">from the cert in the digital signature from the doc</param>
        /// <returns>true if they match</returns>
        public bool IsRecipientNameMatchingCertificate(string recipientName, string certificateName)
        {
            string[] arrayRecipient = recipientName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            string[] arrayCert = certificateName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (arrayRecipient.Length == 1)
            {
                // assume last name, done
                if (this._IsStringInArray(arrayRecipient[0], arrayCert))
                {
                    return true;
                }
            }

            foreach (string part in arrayRecipient)
            {
                // eliminate prefix/suffix, titles and such
                if (part.Length == 1)
                {
                    continue;
                }

                // it's long enough, so double check that the recipient name is in the cert name
                if (!this._IsStringInArray(part, arrayCert))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Matches an exact string in a string array.
        /// </summary>
        /// <param name="value">string to look for</param>
        /// <param name="array">array of strings (to search)</param>
        /// <returns>true if string is found in array</returns>
        private bool _IsStringInArray(string value, string[] array)
        {
            foreach (string item in array)
            {
                if (value.ToLower() == item.ToLower())
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// Gets the certificate chain (find the certificate used in the local Windows store or CA store)
        /// </summary>
        /// <returns>The certificate chain.</returns>
        /// <param name="cert">Cert.</param>
        public X509Certificate2Collection GetCertificateChainFromWindowsCertificateStore(X509Certificate2 cert)
        {
            X509Certificate2Collection certificates = new X509Certificate2Collection();

            foreach (var storeName in new StoreName[] { StoreName.My })
            {
                X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                certificates.AddRange(store.Certificates);
                store.Close();
            }

            try
            {
                foreach (var storeName in new StoreName[] { StoreName.CertificateAuthority })
                {
                    X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
                    store.Open(OpenFlags.ReadOnly);
                    certificates.AddRange(store.Certificates);
                    store.Close();
                }
            }
            catch
            {
            }

            foreach (var storeName in new StoreName[]{StoreName.Root})
            {
                X509Store store = new X509Store(storeName, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                certificates.AddRange(store.Certificates);
                store.Close();
            }

            certificates = certificates.Find(X509FindType.FindBySubjectDistinguishedName,
                                                    cert.Issuer,
                                                    false);


            if (certificates.Count == 0)
            {
                return new X509Certificate2Collection();
            }

            X509Extension extension = cert.Extensions["2.5.29.35"];
            if (extension == null)
                return certificates;

            var match = Regex.Match(extension.Format(false), CertifyConstants.AUTHORITY_KEY_IDENTIFIER_PATTERN, RegexOptions.IgnoreCase);
            if (match.Success)
            {
                var subjectKeyIdentifier = match.Groups[1].Value.Replace(" ", null).Replace(":", null).ToUpper();
                certificates = certificates.Find(X509FindType.FindBySubjectKeyIdentifier, subjectKeyIdentifier, false);
            }
            else
            {
                match = Regex.Match(extension.Format(false), CertifyConstants.SERIAL_NUMBER_PATTERN, RegexOptions.IgnoreCase);
                var serialNumber = match.Groups[1].Value.Replace(" ", null).Replace(":", null);
                certificates = certificates.Find(X509FindType.FindBySerialNumber, serialNumber, false);
            }


            return certificates;
        }

        /// <summary>
        /// Finds the certificate and returns it in pfx format.
        /// </summary>
        /// <param name="thumbprint">the thumbprint of the certificated to be used for sign</param>
        /// <param name="certificateStoreName">the local storeName of the experience</param>
        /// <param name="certificatePassword">the password of the certificate</param>
        /// <returns>the pfx certificate</returns>
        public byte[] GetCertificateWithPrivateKey(string thumbprint, string certificateStoreName, string certificatePassword)
        {
            var foundCertificate = FindCertificateByThumbprint(thumbprint, certificateStoreName);
            if (foundCertificate == null)
            {
                throw new ArgumentException("Certificate: " + thumbprint + " is not found in store:" + certificateStoreName);
            }

            if (!foundCertificate.HasPrivateKey)
            {
                throw new ArgumentException("Certificate: " + thumbprint + " does not have a private key. Don't know how to handle ...");
            }

            var certificateBytes = foundCertificate.Export(X509ContentType.Pfx, certificatePassword);

            return certificateBytes;
        }

        public X509Certificate2 FindCertificateByThumbprint(string thumbprint, string certificateStoreName)
        {
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                throw new ArgumentException("Thumbprint is invalid, please check the input");
            }

            if (string.IsNullOrWhiteSpace(certificateStoreName))
            {
                throw new ArgumentException("Please check the certificate store name");
            }

            X509Store store = new X509Store(certificateStoreName);

            if (store == null)
            {
                throw new ArgumentException("Unable to locate certificate store: " + certificateStoreName + ". Certificate sign Failed. Please Check if you have correctly configured your certificate store in your appSettings");
            }

            store.Open(OpenFlags.ReadOnly);

            var existingCertificatesByThumbprint = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            if (existingCertificatesByThumbprint != null)
            {
                foreach (var cert in existingCertificatesByThumbprint)
                {
                    if (cert != null)
                    {
                        return cert;
                    }
                }
            }

            return null;
        }


        public X509Certificate2 FindCertificateByThumbprint(string thumbprint)
        {
            if (string.IsNullOrWhiteSpace(thumbprint))
            {
                throw new ArgumentException("Thumbprint is invalid, please check the input");
            }

            X509Store store = new X509Store(StoreName.My);

            store.Open(OpenFlags.ReadOnly);

            var existingCertificatesByThumbprint = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            if (existingCertificatesByThumbprint != null)
            {
                foreach (var cert in existingCertificatesByThumbprint)
                {
                    if (cert != null)
                    {
                        return cert;
                    }
                }
            }

            store.Close();

            // try in CA
            store = new X509Store(StoreName.Root);
            store.Open(OpenFlags.ReadOnly);
            var existingCertificatesByThumbprintCA = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false);
            if (existingCertificatesByThumbprintCA != null)
            {
                foreach (var cert in existingCertificatesByThumbprintCA)
                {
                    if (cert != null)
                    {
                        return cert;
                    }
                }
            }

            store.Close();

            return null;
        }
    }
}
