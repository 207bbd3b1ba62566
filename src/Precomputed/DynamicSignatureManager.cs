/*
 * Runs the prepare and finalize steps of external signing on raw document bytes. Each
 * ProcessSignature overload wraps the content in a new SignaturePreparer and returns the prepared
 * state, throwing ApplicationException when none comes back. That state is later passed in as a
 * finalization configuration to FinalizeSignature, which uses a fresh SignatureFinalizer per call.
 * The manager has no instance fields, so one manager can serve any number of documents, and
 * AddDocumentTimestamp runs on its own through DocumentTimestamper.
 */
using System;
using System.Linq;
using RalnoRia.Pdf.TimeStamping;

namespace Ralnoria.Pal.Precomputed
{
    public class DynamicSignatureManager
    {
        public DynamicSignatureProcessedResultHash ProcessSignature(byte[] documentContent,
            SignatureProcessConfiguration signaturePreparationConfiguration,
            SignatureCryptographicDataCertificate cryptographicData)
        {
            var preparer = new SignaturePreparer(documentContent);
            // The preparer's return is cast with as, so a result of any other type becomes null and
            // is reported by the throw below just like a missing result.
            var dynamicSignatureResult =
                preparer.ProcessSignatureBasedOnDataProvided(signaturePreparationConfiguration, cryptographicData,
                    true) as DynamicSignatureProcessedResultHash;
            if (dynamicSignatureResult == null)
            {
                throw new ApplicationException("Something went wrong while preparing the document for signing!");
            }

            return dynamicSignatureResult;
        }

        public DynamicSignatureProcessedResultDocumentHash ProcessSignature(byte[] documentContent,
            SignatureProcessConfiguration signaturePreparationConfiguration,
            SignatureCryptographicDataCms cryptographicData)
        {
            var preparer = new SignaturePreparer(documentContent);
            // set max cert chain, cert chain crl, cert chain ocsp to 1.5 MB to leave room for Cades-t and adobe dss OID
            // this properly adjusts for very large cert chain, CRL and OCSP responses
            var certChainMax = 1500000;
            // Each CRL's length is added to the 1,500,000 base and the total is doubled; CRLs of
            // 100,000 and 50,000 bytes give 1,650,000 and then 3,300,000. With no CRLs the base
            // stays at 1,500,000, undoubled.
            if (cryptographicData.CertificateChainCrls?.Any() == true)
            {
                foreach (var crl in cryptographicData.CertificateChainCrls)
                {
                    certChainMax += crl.Length;
                }

                if (certChainMax > 0)
                {
                    certChainMax *= 2; //for safety
                }
            }

            // OCSP responses are sized the same way as the CRLs: the base plus their lengths,
            // doubled only when at least one response is present.
            var certChainOcspMax = 1500000;
            if (cryptographicData.CertificateChainOcspResponses?.Any() == true)
            {
                foreach (var ocsp in cryptographicData.CertificateChainOcspResponses)
                {
                    certChainOcspMax += ocsp.Length;
                }

                if (certChainOcspMax > 0)
                {
                    certChainOcspMax *= 2; //for safety
                }
            }

            // Unlike the two budgets above, the certificate budget has no base: it is twice the
            // summed raw certificate sizes, and it stays 0 when the chain is null or empty.
            var certChainMaxData = 0;
            if (cryptographicData.CertificateChain?.Any() == true)
            {
                foreach (var cert in cryptographicData.CertificateChain)
                {
                    certChainMaxData += cert.RawData.Length;
                }

                if (certChainMaxData > 0)
                {
                    certChainMaxData *= 2; //for safety
                }
            }

            var dynamicSignatureResult =
                preparer.ProcessSignatureBasedOnDataProvided(signaturePreparationConfiguration,
                    cryptographicData, certChainMax, certChainOcspMax,
                    certChainMaxData);
            if (dynamicSignatureResult == null)
            {
                throw new ApplicationException("Something went wrong while preparing the document for signing!");
            }

            return dynamicSignatureResult;
        }
        
        public byte[] FinalizeSignature(SignatureFinalizationConfigurationHash hash)
        {
            var dynamicSigningFinalizer = new SignatureFinalizer();
            return dynamicSigningFinalizer.FinalizeDocument(hash);
        }
        
        public byte[] FinalizeSignature(SignatureFinalizationConfigurationCms hash)
        {
            // Finalization keeps no state of its own; everything it needs travels in the
            // configuration object.
            var dynamicSigningFinalizer = new SignatureFinalizer();
            return dynamicSigningFinalizer.FinalizeDocument(hash);
        }

        public DynamicSignatureManager()
        {
        }

        public byte[] AddDocumentTimestamp(byte[] documentContent, string password,
            SignatureTimestampConfiguration timestampConfiguration, Digest.DigestAlgorithms hashAlgorithm)
        {
            DocumentTimestamper timestamper = new DocumentTimestamper(documentContent);
            return timestamper.AddTimestampToDocument(timestampConfiguration, hashAlgorithm);
        }
    }
}
