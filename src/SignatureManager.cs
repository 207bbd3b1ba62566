/*
 * Adds signatures and certifications to PDF documents. It also timestamps documents and fetches
 * CRL and OCSP data that is embedded with a signature. Sign picks one of three in-process paths
 * from the parameters: the dynamic path hashes and signs through DynamicSignatureManager and
 * RsaSigner, while the other two let PDFNet's standard signature handler sign a new or existing
 * field. Remote signing takes two calls: PrepareDocumentForRemoteSignature serializes all
 * intermediate state to a GUID-named file under tempPath, and FinalizeDocumentForRemoteSignature
 * later reads that file, deletes it and embeds the externally signed hash.
 * CreateProcessConfiguration builds the SigningContext that both the dynamic and remote paths
 * consume.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Ralnoria.Pal.Precomputed;
using pdftron;
using pdftron.PDF;
using pdftron.PDF.Annots;
using pdftron.SDF;
using Binaron.Serializer;
using SDF = pdftron.SDF;

namespace Ralnoria.Pal
{
    public class SignatureManager:ISignatureManager
    {
        /// <summary>
        /// Code page 28591 is ISO-8859-1, which encodes each character as a single byte; the
        /// signature dictionary text entries below are written as these byte arrays rather than as
        /// .NET strings.
        /// </summary>
        internal static readonly Encoding Latin1Encoding = Encoding.GetEncoding(28591);

        public event LoggingDelegate Log;
        /// <summary>
        /// When true, Sign turns a TimeStampingException into a logged warning and repeats the
        /// signing without a timestamp instead of rethrowing.
        /// </summary>
        private bool _skipTimestampError = false;
        public bool SkipTimestampError { get { return _skipTimestampError; } set { _skipTimestampError = value; } }

        #region AddCertificationProtection
        /// <summary>
        /// Stream variant of certification: the PDFDoc is disposed by the using block, and the
        /// certified bytes are written into a new MemoryStream that the caller owns.
        /// </summary>
        public MemoryStream CertifyDocument(CertifyDocumentParameterStream pm)
        {

            MemoryStream ms = new MemoryStream();
            using (PDFDoc document = new PDFDoc(pm.Stream))
            {
                // A document can carry only one certification (DocMDP) signature, so a second
                // certification is refused before anything is modified.
                bool docAlreadyCertified = new DocumentUtilities().IsDocumentCertified(document);
                if (docAlreadyCertified)
                    throw new InvalidOperationException(Localization.DOCUMENT_CERTIFIED);

                AddCertificationProtection(pm, false, document);
                // The incremental save appends the new field and signature after the original
                // bytes instead of rewriting the file, so earlier content and signatures stay
                // byte-for-byte intact.
                document.Save(ms, SDF.SDFDoc.SaveOptions.e_incremental);
                document.Close();
            }
            return ms;
        }
        /// <summary>
        /// Byte-array variant with the same rules as the stream overload: already-certified input
        /// is rejected and the result is an incremental save.
        /// </summary>
        public byte[] CertifyDocument(CertifyDocumentParameter pm)
        {

            PDFDoc document = null;
            // allGood becomes true only after the success path has already closed the document, so
            // the finally block closes it only when an exception escaped, and it is never closed
            // twice.
            bool allGood = false;
            try
            {
                document = new PDFDoc(pm.PdfDocument, pm.PdfDocument.Length);
                bool docAlreadyCertified = new DocumentUtilities().IsDocumentCertified(document);
                if (docAlreadyCertified)
                    throw new InvalidOperationException(Localization.DOCUMENT_CERTIFIED);

                AddCertificationProtection(pm, false, document);
                byte[] toReturn = document.Save(SDF.SDFDoc.SaveOptions.e_incremental);
                document.Close();
                allGood = true;
                return toReturn;
            }
            finally
            {
                if (allGood == false)
                {
                    if (document != null)
                        document.Close();
                }
            }
        }

        #endregion

        #region Embedded signature
        /// <summary>
        /// First step of remote signing: builds a CMS-style configuration from the public
        /// certificate only, prepares the document with a signature placeholder and computes the
        /// bytes the remote party must sign. The returned Identifier must be passed back to
        /// FinalizeDocumentForRemoteSignature together with the same tempPath.
        /// </summary>
        public SignaturePreparationResult PrepareDocumentForRemoteSignature(SignatureParameter pm, string tempPath)
        {
            // asCms true selects SignatureConfigurationCms, loads pm.Certificate without a
            // password and fetches CRL and OCSP data for embedding.
            SigningContext processConfiguration = CreateProcessConfiguration(pm, true);

            // ProcessSignature returns both the hash of the prepared document and the prepared
            // document itself; both must survive until finalization.
            Ralnoria.Pal.Precomputed.DynamicSignatureProcessedResultDocumentHash processingResult = new Ralnoria.Pal.Precomputed.DynamicSignatureManager().ProcessSignature(pm.PdfDocument, processConfiguration.SignatureConfiguration, processConfiguration.SignatureConfigurationCms);

            Ralnoria.Pal.Precomputed.AdobePkcs7ExternalSigner externalSigner = new Ralnoria.Pal.Precomputed.AdobePkcs7ExternalSigner();

            // The external signer turns the document hash into the data the remote key must sign,
            // producing a detached Adobe-style PKCS#7 configuration with the revocation data
            // included.
            byte[] hashToSign  = externalSigner.PrepareDocumentUseHash(processingResult.DocumentHash, new Ralnoria.Pal.Precomputed.Pkcs7Configuration() {
                HashAlgorithm = processConfiguration.SignatureConfigurationCms.HashAlgorithm,
                SigningCertificate = processConfiguration.SigningCertificate,

                Detached = true,
                AdobeSignature = true,
                CrlData = new List<byte[]>(processConfiguration.SignatureConfigurationCms.CertificateChainCrls.ToArray()),
                OcspResponses = new List<byte[]>(processConfiguration.SignatureConfigurationCms.CertificateChainOcspResponses.ToArray())
            });


            // Everything finalization needs is captured here: the hash handed out, the public
            // certificate, the processing result, the partially built CMS and the prepared
            // document bytes.
            StoredSignaturePreparation storedSignaturePreparation = new StoredSignaturePreparation()
            {
                HashToSign = hashToSign,
                CertificatePublicKey = pm.Certificate,
                Computed = processingResult,
                Cms = externalSigner.GetPreparedCms(),
                Document = processingResult.PreparedDocument
            };

            // The state is written to a file named by a fresh GUID; that GUID is the only link
            // between the two remote-signing calls.
            string fileIdentifier = this.SaveBytesToTempFile(tempPath, storedSignaturePreparation);

            // Only the hash and the file identifier go back to the caller; the prepared document
            // stays in the temp file.
            return new SignaturePreparationResult()
            {
                HashToSign = hashToSign,
                Identifier = fileIdentifier,
                
            };
        }

        /// <summary>
        /// Second step of remote signing: rebuilds the external signer from the stored state,
        /// completes the CMS with signedHash and embeds it into the prepared document. The temp
        /// file is deleted in every case, including failure, so each identifier can be finalized at
        /// most once and a failed attempt needs a new preparation.
        /// </summary>
        public byte[] FinalizeDocumentForRemoteSignature(string identifier,byte[] signedHash, string tempPath)
        {
            // The "D" format accepts only 32 hex digits in hyphenated groups, the same form
            // Guid.ToString() produced in SaveBytesToTempFile, so the identifier cannot add
            // further path segments to the file name.
            if (identifier == null || System.Guid.TryParseExact(identifier, "D", out _) == false)
                throw new ArgumentException("Invalid identifier", nameof(identifier));

            // The path is built the same way as in SaveBytesToTempFile, so both calls must receive
            // the same tempPath.
            string fileFullPath = Path.Combine(tempPath, identifier);
            if (System.IO.File.Exists(fileFullPath) == false)
                throw new ArgumentException("File " + fileFullPath + " does not exist");


            StoredSignaturePreparation storedSignaturePreparation;
            
            try
            {


                byte[] allData = File.ReadAllBytes(fileFullPath);

                MemoryStream ms = new MemoryStream(allData);
                
                ms.Position = 0;
                // The stream is rewound before deserializing because Binaron reads from the
                // current position.
                storedSignaturePreparation = BinaronConvert.Deserialize<StoredSignaturePreparation>(ms);


                // The prepared document was serialized as a separate member; copying it back into
                // Computed ensures the finalization configuration built from Computed carries the
                // prepared bytes.
                storedSignaturePreparation.Computed.PreparedDocument = storedSignaturePreparation.Document;


                // SHA-256 is fixed here and must match the algorithm CreateProcessConfiguration
                // sets for the CMS path, since HashToSign was computed with that algorithm during
                // preparation.
                Ralnoria.Pal.Precomputed.AdobePkcs7ExternalSigner externalSigner = new Ralnoria.Pal.Precomputed.AdobePkcs7ExternalSigner(storedSignaturePreparation.Cms, Ralnoria.Pal.Precomputed.Digest.DigestAlgorithms.Sha256, storedSignaturePreparation.HashToSign, new X509Certificate2(storedSignaturePreparation.CertificatePublicKey), null);
                byte[] cms = externalSigner.FinalizeDocument(signedHash);

                // The finalization configuration starts from the stored processing result and adds
                // only the completed CMS.
                Ralnoria.Pal.Precomputed.SignatureFinalizationConfigurationCms configuration = new Ralnoria.Pal.Precomputed.SignatureFinalizationConfigurationCms(storedSignaturePreparation.Computed)
                {
                    Cms = cms
                };

                // The signed PDF is returned; the finally block below still removes the temp file.
                return new Ralnoria.Pal.Precomputed.DynamicSignatureManager().FinalizeSignature(configuration);
            }
            finally
            {
                
                //delete the file
                System.IO.File.Delete(fileFullPath);
            }
        }

        #endregion Embedded signature

        /// <summary>
        /// Dispatch: a non-null DynamicOptions always selects the dynamic path; otherwise a
        /// non-empty SignatureId signs that existing field, and an empty one creates a new field at
        /// NewSignaturePosition.
        /// </summary>
        public byte[] Sign(SignatureParameter pm)
        {
            try
            {
                if (pm.DynamicOptions != null)
                {
                    return PerformDynamicSigning(pm);
                }
                else
                {

                    if (string.IsNullOrEmpty(pm.SignatureId) == false)
                        return PerformLockingSigning(pm);
                    return PerformNonLockingSigning(pm);
                }
            }
            catch (Ralnoria.Pal.Precomputed.TimeStampingException tseEx)
            {

                // Because Timestamping is cleared before the recursive call,
                // CreateProcessConfiguration builds no timestamp configuration on the retry, so
                // this path retries only once for a timestamping failure.
                if (this.SkipTimestampError == true)
                {
                    Log?.Invoke(tseEx, Localization.TIMESTAMPING_ERROR_NO_TIMESTAMPING_APPLIED);
                    pm.DynamicOptions.Timestamping = null;
                    //retry
                    return Sign(pm);
                }
                // With SkipTimestampError false the timestamping failure reaches the caller
                // unchanged.
                throw;

            }

        }


        /// <summary>
        /// Serializes the preparation state with Binaron into a new file under tempPath and returns
        /// the GUID used as its name. File.Create overwrites an existing file, though a fresh GUID
        /// makes a clash practically impossible.
        /// </summary>
        private string  SaveBytesToTempFile(string tempPath, StoredSignaturePreparation storedSignaturePreparation)
        {

            string tempIdentifier = System.Guid.NewGuid().ToString();



            using (var fileStream = System.IO.File.Create(Path.Combine(tempPath, tempIdentifier)))
            {

                BinaronConvert.Serialize(storedSignaturePreparation, fileStream);

                fileStream.Flush();
                fileStream.Close();

            }

            return tempIdentifier;

        }


        #region Embedded Signature Methods

        /// <summary>
        /// Signs with PDFNet's standard handler on a newly created signature field: pm.Certificate
        /// and pm.CertificatePassword feed the handler, NewSignaturePosition supplies the page,
        /// field name and widget rectangle, and pm.SignatureImage becomes the widget appearance.
        /// </summary>
        byte[] PerformNonLockingSigning(SignatureParameter pm)
        {
            PDFDoc document = null;
            bool allGood = false;
            try
            {
                document = new PDFDoc(pm.PdfDocument, pm.PdfDocument.Length);
                // PageIndex is passed straight to GetPage, and the same page later receives the
                // widget annotation.
                Page page = document.GetPage(pm.NewSignaturePosition.PageIndex);
                // FieldCreate uses NewSignatureFieldId as the field name.
                Field fldSignature = document.FieldCreate(pm.NewSignaturePosition.NewSignatureFieldId, Field.Type.e_signature);

                pdftron.SDF.SignatureHandlerId signatureHandlerId = document.AddStdSignatureHandler(pm.Certificate, pm.CertificatePassword);


                // Here SignaturePosition is used directly as the widget rectangle, unlike
                // CreateProcessConfiguration, which reads x2 and y2 as a width and height.
                Widget widgetAnnot = Widget.Create(document.GetSDFDoc(), pm.NewSignaturePosition.SignaturePosition, fldSignature);
                //condition for pdf/a-1 compatibility, visible widgets might contain adobe proprietary extensions not compatible with pdf/a-1
                widgetAnnot.SetBorderStyle(new Annot.BorderStyle(Annot.BorderStyle.Style.e_solid, 0.0));

                // UseSignatureHandler ties the field to the handler created above and returns the
                // signature dictionary that the following entries are written into.
                SDF.Obj signature_dict = fldSignature.UseSignatureHandler(signatureHandlerId);
                signature_dict.PutName(Localization.TYPE, Localization.SIG);
                signature_dict.PutName(Localization.FILTER, Localization.ADOBE_PPKLITE);
                // The signing time is taken in UTC and formatted by DocumentUtilities for
                // embedding.
                signature_dict.PutString(Localization.M, new DocumentUtilities().GetFormattedDateTimeStringToEmbed(DateTime.UtcNow));



                //set the dictionary extra information
                if (pm.DictionaryExtraInformations != null)
                {

                    // Each optional entry is written only when its text is non-empty, so empty
                    // values leave the key out of the dictionary entirely.
                    if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.Location) == false)
                        signature_dict.PutString(Localization.LOCATION, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.Location));

                    if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.Reason) == false)
                        signature_dict.PutString(Localization.REASON, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.Reason));

                    if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.ContactInformation) == false)
                        signature_dict.PutString(Localization.CONTACT_INFO, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.ContactInformation));
                    // Custom fields go into their own sub-dictionary, one string entry per key;
                    // the dictionary is created only when at least one field exists.
                    if (pm.DictionaryExtraInformations?.CustomFields != null && pm.DictionaryExtraInformations.CustomFields.Count > 0)
                    {
                        var toAdd = signature_dict.PutDict(Localization.CUSTOM_FIELDS);
                        foreach (var customField in pm.DictionaryExtraInformations.CustomFields)
                        {
                            toAdd.PutString(customField.Key, customField.Value);
                        }
                    }

                    if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.EnvelopeId) == false)
                        signature_dict.PutString(Localization.ENVELOPE_ID, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.EnvelopeId));

                    if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.SignStepId) == false)
                        signature_dict.PutString(Localization.SIGNATURE_STEP_ID, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.SignStepId));

                    if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.SignatureType) == false)
                        signature_dict.PutString(Localization.SIGNATURE_TYPE, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.SignatureType));
                }



                // A normal appearance entry is added to the signature dictionary, with the filter
                // name repeated on its stream dictionary.
                SDF.Obj ap_dict = signature_dict.PutDict(Localization.APPEARANCE);
                SDF.Obj n_stm = ap_dict.PutDict(Localization.NORMAL_STREAM);
                n_stm.PutName(Localization.FILTER, Localization.ADOBE_PPKLITE);

                // The appearance is built in two passes: the image is first drawn into a form
                // XObject, then that form is placed inside a second form that becomes the widget's
                // appearance.
                ElementWriter elementWriter = new ElementWriter();
                ElementBuilder elementBuilder = new ElementBuilder();

                elementWriter.Begin(document);
                pdftron.PDF.Image imgSignature = Image.Create(document, pm.SignatureImage);
                // The form bounding box uses the image's own pixel dimensions, so a 300 by 100
                // image gives a rectangle of 0,0,300,100 regardless of the widget size; the widget
                // rectangle decides the final placement.
                double imgWidth = imgSignature.GetImageWidth(), imageHeight = imgSignature.GetImageHeight();
                Element img_element = elementBuilder.CreateImage(imgSignature, 0d, 0d, imgWidth, imageHeight);
                elementWriter.WritePlacedElement(img_element);
                SDF.Obj imageFormDict = elementWriter.End(); // save changes to the current stream
                imageFormDict.PutRect(Localization.BBOX, 0, 0, imgWidth, imageHeight);
                imageFormDict.PutName(Localization.SUBTYPE, Localization.FORM);
                imageFormDict.PutName(Localization.TYPE, Localization.XOBJECT);


                //then write the background
                elementWriter.Begin(document);
                // The second writer pass reuses img_element to place the first form inside the
                // outer form.
                img_element = elementBuilder.CreateForm(imageFormDict);
                elementWriter.WritePlacedElement(img_element);
                SDF.Obj frm_obj = elementWriter.End();
                frm_obj.PutRect(Localization.BBOX, 0, 0, imgWidth, imageHeight);
                frm_obj.PutName(Localization.SUBTYPE, Localization.FORM);
                frm_obj.PutName(Localization.TYPE, Localization.XOBJECT);


                // The appearance is set before the widget is attached to the page and refreshed.
                widgetAnnot.SetAppearance(frm_obj);
                widgetAnnot.SetPage(page);
                widgetAnnot.RefreshAppearance();

                // The widget is added to the page's annotation array here; the field alone is not
                // shown on any page.
                page.AnnotPushBack(widgetAnnot);

                // Saving and closing happen before allGood is set, so any failure while saving is
                // still covered by the close in the finally block.
                byte[] bytesToReturn = Save(document);
                document.Close();
                allGood = true;
                return bytesToReturn;
            }
            finally
            {
                if (allGood == false)
                {
                    if (document != null)
                        document.Close();
                }
            }

        }
        /// <summary>
        /// Sign the document and return the bytes
        /// </summary>
        /// <param name="pm"></param>
        /// <returns></returns>
        byte[] PerformLockingSigning(SignatureParameter pm)
        {
            // Signs an existing signature field named pm.SignatureId with the standard handler; no
            // new field or page placement is made, and the widget is built over the field's own
            // object.
            PDFDoc document = null;
            bool allGood = false;

            try
            {
                document = new PDFDoc(pm.PdfDocument, pm.PdfDocument.Length);

                pdftron.SDF.SignatureHandlerId signatureHandlerId = document.AddStdSignatureHandler(pm.Certificate, pm.CertificatePassword);

                // GetField looks the field up by its full name, so SignatureId must match a field
                // already in the document.
                Field fldSignature = document.GetField(pm.SignatureId);
                Widget widgetAnnot = new Widget(fldSignature.GetSDFObj());

                SDF.Obj signature_dict = fldSignature.UseSignatureHandler(signatureHandlerId);
                // The signature entries are written only when the handler returned a dictionary;
                // the appearance below is replaced in either case.
                if (signature_dict.IsDict())
                {
                    signature_dict.PutName(Localization.TYPE, Localization.SIG);
                    signature_dict.PutName(Localization.FILTER, Localization.ADOBE_PPKLITE);

                    signature_dict.PutString(Localization.M, new DocumentUtilities().GetFormattedDateTimeStringToEmbed(DateTime.UtcNow));

                    //set the dictionary extra information
                    if (pm.DictionaryExtraInformations != null)
                    {

                        if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.Location) == false)
                            signature_dict.PutString(Localization.LOCATION, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.Location));

                        if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.Reason) == false)
                            signature_dict.PutString(Localization.REASON, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.Reason));

                        if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.ContactInformation) == false)
                            signature_dict.PutString(Localization.CONTACT_INFO, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.ContactInformation));


                        if (pm.DictionaryExtraInformations?.CustomFields != null && pm.DictionaryExtraInformations.CustomFields.Count > 0)
                        {
                            var toAdd = signature_dict.PutDict(Localization.CUSTOM_FIELDS);
                            foreach (var customField in pm.DictionaryExtraInformations.CustomFields)
                            {
                                toAdd.PutString(customField.Key, customField.Value);
                            }
                        }

                        if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.EnvelopeId) == false)
                            signature_dict.PutString(Localization.ENVELOPE_ID, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.EnvelopeId));

                        if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.SignStepId) == false)
                            signature_dict.PutString(Localization.SIGNATURE_STEP_ID, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.SignStepId));

                        if (string.IsNullOrEmpty(pm.DictionaryExtraInformations.SignatureType) == false)
                            signature_dict.PutString(Localization.SIGNATURE_TYPE, Latin1Encoding.GetBytes(pm.DictionaryExtraInformations.SignatureType));
                    }

                    SDF.Obj ap_dict = signature_dict.PutDict(Localization.APPEARANCE);
                    SDF.Obj n_stm = ap_dict.PutDict(Localization.NORMAL_STREAM);
                    n_stm.PutName(Localization.FILTER, Localization.ADOBE_PPKLITE);
                }


                // Same two-pass image appearance as in PerformNonLockingSigning, sized to the
                // image's pixel dimensions.
                ElementWriter elementWriter = new ElementWriter();
                ElementBuilder elementBuilder = new ElementBuilder();

                elementWriter.Begin(document);
                pdftron.PDF.Image imgSignature = Image.Create(document, pm.SignatureImage);
                double imgWidth = imgSignature.GetImageWidth(), imageHeight = imgSignature.GetImageHeight();
                Element img_element = elementBuilder.CreateImage(imgSignature, 0d, 0d, imgWidth, imageHeight);
                elementWriter.WritePlacedElement(img_element);
                SDF.Obj imageFormDict = elementWriter.End(); // save changes to the current stream
                imageFormDict.PutRect(Localization.BBOX, 0, 0, imgWidth, imageHeight);
                imageFormDict.PutName(Localization.SUBTYPE, Localization.FORM);
                imageFormDict.PutName(Localization.TYPE, Localization.XOBJECT);



                //then write the background
                elementWriter.Begin(document);
                img_element = elementBuilder.CreateForm(imageFormDict);
                elementWriter.WritePlacedElement(img_element);
                SDF.Obj frm_obj = elementWriter.End();
                frm_obj.PutRect(Localization.BBOX, 0, 0, imgWidth, imageHeight);
                frm_obj.PutName(Localization.SUBTYPE, Localization.FORM);
                frm_obj.PutName(Localization.TYPE, Localization.XOBJECT);

                // No SetPage or AnnotPushBack here: the widget shares the existing field's object,
                // so only its appearance changes.
                widgetAnnot.SetAppearance(frm_obj);
                widgetAnnot.RefreshAppearance();

                // Save, close and the allGood flag follow the same order as in the other signing
                // methods.
                byte[] bytesToReturn = Save(document);
                document.Close();
                allGood = true;
                return bytesToReturn;
            }
            finally
            {
                if (allGood == false)
                {
                    if (document != null)
                        document.Close();
                }
            }
        }


        /// <summary>
        /// Execute a "traditional" signature process
        /// </summary>
        /// <param name="pm"></param>
        /// <returns></returns>
        byte[] PerformDynamicSigning(SignatureParameter pm)
        {

            // Dynamic path: the document is prepared and hashed by DynamicSignatureManager, the
            // hash is signed locally with the certificate's private key, and the signature is then
            // embedded by FinalizeSignature.
            this.LogInformation("Dynamic signing ... Signature id:" + pm.SignatureId);
            // asCms false loads the PKCS#12 certificate with its password and gathers CRL and OCSP
            // data only when EnableLTV is set.
            SigningContext processConfiguration = CreateProcessConfiguration(pm, false);

            //process the signature by appending signature to the document (add signature placeholder and prepare the document)
            DynamicSignatureProcessedResultHash processingResult = new DynamicSignatureManager().ProcessSignature(pm.PdfDocument, processConfiguration.SignatureConfiguration, processConfiguration.SignatureConfigurationCertificate);


            //finalize the signature, by signing the hash we calculated
            SignatureFinalizationConfigurationHash finalizationConfiguration = new SignatureFinalizationConfigurationHash(processingResult);

            //Sign the hash with the user certificate
            RsaSigner signer = new RsaSigner(processConfiguration.SigningCertificate);
            // The hash from processing is signed with the HashAlgorithm of the certificate
            // configuration, which must be the algorithm used to compute that hash.
            finalizationConfiguration.Signature = signer.SignDataByHash(processingResult.Hash, processConfiguration.SignatureConfigurationCertificate.HashAlgorithm);
            //finalization signature configuration
            return new DynamicSignatureManager().FinalizeSignature(finalizationConfiguration);
        }

        #endregion Embedded signature

        #region Certification protection

        /// <summary>
        /// Add the certification protection
        /// </summary>
        /// <param name="pm"></param>
        /// <param name="existing"></param>
        /// <param name="document"></param>
        void AddCertificationProtection(CertifyDocumentParameter pm, bool existing, PDFDoc document)
        {

            // The certification widget is always placed on the first page.
            Page page = document.GetPage(1);

            Widget widgetAnnot = null;
            Field fldSignature;
            // Every shown caller passes false, so a new field is created here; with true the field
            // must already exist and widgetAnnot stays null.
            if (existing == true)
            {
                fldSignature = document.GetField(pm.SignatureFieldId);
            }
            else
            {
                fldSignature = document.FieldCreate(pm.SignatureFieldId, Field.Type.e_signature);

                // A zero-size rectangle makes the certification widget invisible while still
                // attaching the field to a page.
                widgetAnnot = Widget.Create(document.GetSDFDoc(), new pdftron.PDF.Rect(0, 0, 0, 0), fldSignature);
                page.AnnotPushBack(widgetAnnot);

                widgetAnnot.SetPage(page);

                SDF.Obj annotWidgetSdfObj = widgetAnnot.GetSDFObj();
                // 132 is the sum of the Print flag (4) and the Locked flag (128) from the PDF
                // annotation flag bits.
                annotWidgetSdfObj.PutNumber("F", 132);//print and locked flags
                annotWidgetSdfObj.PutName("Subtype", "Widget");
            }


            // The standard handler is built from the PKCS#12 bytes and password, as in the
            // embedded signing paths.
            pdftron.SDF.SignatureHandlerId signature_handler_id = document.AddStdSignatureHandler(pm.Certificate, pm.CertificatePassword);


            // The dictionary returned here is both the field's signature value and the object
            // referenced from the catalog permissions below.
            SDF.Obj sigDict = fldSignature.UseSignatureHandler(signature_handler_id);

            sigDict.PutName(Localization.TYPE, Localization.SIG);
            sigDict.PutName(Localization.FILTER, Localization.ADOBE_PPKLITE);




            ElementWriter eWriter = new ElementWriter();

            eWriter.Begin(document);


            // Ending the writer right after Begin produces a form XObject with an empty content
            // stream.
            SDF.Obj borderDictionary = eWriter.End();
            borderDictionary.PutName(Localization.SUBTYPE, Localization.FORM);
            borderDictionary.PutName(Localization.TYPE, Localization.XOBJECT);




            //Appearance dictionary which indicates the location of XObjects to be painted by PDFNet
            eWriter.Begin(document);
            //write the native properties border
            borderDictionary.PutName(Localization.SUBTYPE, Localization.FORM);
            borderDictionary.PutName(Localization.TYPE, Localization.XOBJECT);






            // The catalog permissions entry pointing at the signature dictionary is what marks
            // this signature as the certification signature.
            SDF.Obj catalog_root = document.GetRoot();
            SDF.Obj catalog_root_perms = catalog_root.PutDict(Localization.PERMS);
            catalog_root_perms.Put(Localization.DOCMDP, sigDict);

            //setup reference for the signature
            SDF.Obj catalog_sig_perms_ref = sigDict.PutArray(Localization.REFERENCE);
            // The signature reference dictionary names the transform method and carries the
            // transform parameters that hold the permission level.
            SDF.Obj catalog_sig_ref = catalog_sig_perms_ref.PushBackDict();
            catalog_sig_ref.PutName(Localization.TRANSFORM_METHOD, Localization.DOCMDP);
            catalog_sig_ref.PutName(Localization.TYPE, Localization.SIG_REF);
            SDF.Obj transform_params = catalog_sig_ref.PutDict(Localization.TRANSFORM_PARAMS);
            // The permission level is 3 when changes after certification are allowed and 1
            // otherwise; in DocMDP terms, 1 forbids any change and 3 permits form filling, signing
            // and annotations.
            transform_params.PutNumber(Localization.PERMS_P, pm.AllowChangesToDocumentAfterCertification == true ? 3 : 1);
            transform_params.PutName(Localization.TYPE, Localization.TRANSFORM_PARAMS);
            transform_params.PutName(Localization.VERSION, Localization.DOCMDP_VERSION);
        }
        #endregion


        /// <summary>
        /// Create a signature process configuration
        /// based on the given parameters
        /// </summary>
        /// <param name="sm"></param>
        /// <returns></returns>
        private SigningContext CreateProcessConfiguration(SignatureParameter sm, bool asCms)
        {
            // Builds the SigningContext shared by the dynamic and remote paths. Exactly one of
            // SignatureConfigurationCertificate (asCms false) or SignatureConfigurationCms (asCms
            // true) is created, and every later asCms branch writes only into the one that exists.
            SigningContext processConfiguration = new SigningContext();
            processConfiguration.SignatureConfiguration = new SignatureProcessConfiguration();
            processConfiguration.SignatureConfiguration.LockDocumentWithSignature = sm.LockDocumentWithSignature;

            if (asCms == false)
                processConfiguration.SignatureConfigurationCertificate = new SignatureCryptographicDataCertificate();
            else
                processConfiguration.SignatureConfigurationCms = new SignatureCryptographicDataCms();

            // Missing DynamicOptions, as on the remote path, defaults both compliance switches to
            // false.
            processConfiguration.SignatureConfiguration.PdfACompliantSignature = sm?.DynamicOptions?.PdfACompliantSignature ?? false;
            processConfiguration.SignatureConfiguration.SignatureInformation = sm.DictionaryExtraInformations;
            processConfiguration.SignatureConfiguration.SignatureImage = sm.SignatureImage;
            processConfiguration.SignatureConfiguration.PadesPart4CompliantSignature = sm?.DynamicOptions?.PadesPart4CompliantSignature ?? false;



            // A non-empty SignatureId targets an existing field, and NewSignaturePosition is not
            // read at all; otherwise NewSignaturePosition must be set.
            if (string.IsNullOrEmpty(sm.SignatureId) == false)
            {
                processConfiguration.SignatureConfiguration.ExistingSignatureFieldName = sm.SignatureId;
            }
            else
            {
                //setup the new signature field

                //if signature coordinates are zero position is given, we are either sent a document for remote signing
                //or a document with signatures that are place manually
                if (sm.NewSignaturePosition.SignaturePosition.x1 == 0 &&
                    sm.NewSignaturePosition.SignaturePosition.x2 == 0 &&
                    sm.NewSignaturePosition.SignaturePosition.y1 == 0 &&
                    sm.NewSignaturePosition.SignaturePosition.y2 == 0
                    )
                {
                    // All four coordinates equal to zero means no location is configured, so no
                    // visible placement is requested.
                    processConfiguration.SignatureConfiguration.SignatureLocation = null;
                }
                else
                {
                    // x1 and y1 become the upper-left corner in pixels, while x2 and y2 are read
                    // as width and height: a rectangle of 100, 200, 150, 50 yields a 150 by 50
                    // signature whose upper-left corner is at 100, 200.
                    processConfiguration.SignatureConfiguration.SignatureLocation = new SignatureLocation()
                    {
                        MetricUnits = MetricUnits.Pixels,
                        Page = sm.NewSignaturePosition.PageIndex,
                        ReferenceCorner = ReferenceCorner.UpperLeft,
                        SignaturePosition = new PointD(sm.NewSignaturePosition.SignaturePosition.x1, sm.NewSignaturePosition.SignaturePosition.y1),
                        SignatureSize = new SizeD(sm.NewSignaturePosition.SignaturePosition.x2, sm.NewSignaturePosition.SignaturePosition.y2)
                    };
                }
            }

            //Configuration to add Timestamps
            if (sm.DynamicOptions?.Timestamping != null)
                processConfiguration.SignatureConfiguration.SignatureTimestampConfiguration = new SignatureTimestampConfiguration()
                {
                    HashAlgorithm = Digest.DigestAlgorithms.Sha256,
                    TimestampRequester = new BasicAuthenticationTimeStampRequester(new Uri(sm.DynamicOptions.Timestamping.Url), null, null, sm.DynamicOptions.Timestamping.Username, sm.DynamicOptions.Timestamping.Password)
                };

            // The same certificate object is stored in SigningContext for both modes, so callers
            // can always read it from SigningCertificate.
            X509Certificate2 signingCertificate;
            if (asCms == false)
            {
                // The certificate and private key are loaded from the PKCS#12 bytes with the
                // password, and the key is marked exportable.
                signingCertificate = new X509Certificate2(sm.Certificate, sm.CertificatePassword, X509KeyStorageFlags.Exportable);
                processConfiguration.SignatureConfigurationCertificate.SigningCertificate = signingCertificate;
                processConfiguration.SignatureConfigurationCertificate.HashAlgorithm = Digest.DigestAlgorithms.Sha256;
            }
            else
            {
                // On the CMS path only the public certificate is loaded, because the private key
                // is held by the remote signer.
                signingCertificate = new X509Certificate2(sm.Certificate);

            }
            processConfiguration.SigningCertificate = signingCertificate;



            // On the CMS path CRL and OCSP are fetched independently; a failure in either leaves
            // an empty list instead of null, which PrepareDocumentForRemoteSignature relies on.
            if (asCms == true)
            {
                processConfiguration.SignatureConfigurationCms.HashAlgorithm = Ralnoria.Pal.Precomputed.Digest.DigestAlgorithms.Sha256;
                try
                {

                    //add the CRL
                    byte[] crl = GetCrlFromCertificate(processConfiguration.SigningCertificate);
                    processConfiguration.SignatureConfigurationCms.CertificateChainCrls = new List<byte[]>() { crl };

                }
                catch (Exception ex)
                {
                    processConfiguration.SignatureConfigurationCms.CertificateChainCrls = new List<byte[]>();
                }

                //add the OCSP

                try
                {

                    // The signing certificate is passed as both the certificate and the issuer of
                    // the OCSP request.
                    byte[] ocsp = GetOcspFromCertificate(processConfiguration.SigningCertificate, processConfiguration.SigningCertificate);
                    processConfiguration.SignatureConfigurationCms.CertificateChainOcspResponses = new List<byte[]>() { ocsp };
                }
                catch (Exception ex)
                {
                    processConfiguration.SignatureConfigurationCms.CertificateChainOcspResponses = new List<byte[]>();
                }

                //set the ceritifcate chain
                processConfiguration.SignatureConfigurationCms.CertificateChain = new List<X509Certificate2>(new X509Certificate2[] { processConfiguration.SigningCertificate });
            }
            else
            {
                // This branch is reached only from PerformDynamicSigning, which Sign calls only
                // when DynamicOptions is non-null. With EnableLTV false, both revocation lists
                // stay unassigned.
                if (sm.DynamicOptions.EnableLTV == true)
                {

                    //add the CRL
                    try
                    {
                        byte[] crl = GetCrlFromCertificate(signingCertificate);
                        processConfiguration.SignatureConfigurationCertificate.CertificateChainCrls = new List<byte[]>() { crl };

                    }
                    catch
                    {
                        processConfiguration.SignatureConfigurationCertificate.CertificateChainCrls = new List<byte[]>();
                    }

                    //add the OCSP Response
                    try
                    {

                        //Try to get the roots from the cache (if available)
                        X509Certificate2Collection certificatesChain = null;
                        // The cached chain is used only when an entry's thumbprint matches the
                        // signing certificate exactly; roots that fail to parse are logged and
                        // skipped, so a match can still yield an empty collection.
                        if (sm.CachedCertificateRoots != null)
                        {
                            if (sm.CachedCertificateRoots.Any() == true)
                            {
                                this.LogInformation("Searching for the root chain for the certificate with thumbprint " + signingCertificate.Thumbprint + " in the cached collection ... ");
                                CachedCertificateRoot cachedRoots = sm.CachedCertificateRoots.FirstOrDefault(c => c.Identifier == signingCertificate.Thumbprint);
                                if (cachedRoots != null)
                                {
                                    certificatesChain = new X509Certificate2Collection();
                                    foreach (var root in cachedRoots.Roots)
                                    {
                                        try
                                        {
                                            X509Certificate2 certificate = new X509Certificate2(root);
                                            certificatesChain.Add(certificate);
                                        }
                                        catch (Exception ex)
                                        {
                                            this.LogError(ex);
                                        }
                                    }
                                }
                            }
                        }

                        // An empty or missing cached chain falls back to building the chain from
                        // the Windows certificate store.
                        if (certificatesChain == null || certificatesChain.Count == 0)
                        {
                            
                            this.LogInformation("Resuming to windows root store to check for the root chain for the certificate with thumbprint " + signingCertificate.Thumbprint + " (this is a time consuming operation) ...");
                            //Revert to Windows store
                            certificatesChain = new CertificateUtilities().GetCertificateChainFromWindowsCertificateStore(signingCertificate);
                                                       
                        }

                        // One OCSP response is requested per chain certificate, each used as the
                        // issuer: a chain of two certificates gives two requests and two list
                        // entries.
                        if (certificatesChain.Count > 0)
                        {

                           
                            processConfiguration.SignatureConfigurationCertificate.CertificateChainOcspResponses = new List<byte[]>();

                            foreach (var chainCertificate in certificatesChain)
                            {
                                byte[] ocsp = GetOcspFromCertificate(signingCertificate, chainCertificate);
                                processConfiguration.SignatureConfigurationCertificate.CertificateChainOcspResponses.Add(ocsp);

                            }


                            this.LogInformation($"Successfuly retrieved {certificatesChain.Count} OCSPs for the certificate chain with thumbprint {signingCertificate.Thumbprint}");


                        }
                        else
                        {
                            this.LogInformation("Can not find the root certificates for the certificate with thumbprint " + signingCertificate.Thumbprint + " skipping the external validation checks");
                        }




                    }
                    catch 
                    {
                        // Any failure during lookup or download, including a failure on the last
                        // chain certificate, replaces the whole OCSP list with an empty one, so
                        // responses already collected are dropped.
                        processConfiguration.SignatureConfigurationCertificate.CertificateChainOcspResponses = new List<byte[]>();

                    }

                }

            }

            return processConfiguration;

        }



        #region Timestamping documents

        /// <summary>
        /// Timestamp a document
        /// </summary>
        /// <param name="documentContent"></param>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        public byte[] TimestampDocument(byte [] documentContent, TimestampingInformation timestamp)
        {
            // The requester gets an empty certificate list and the caller's basic authentication
            // credentials for the timestamp service.
            BasicAuthenticationTimeStampRequester timestampRequester = new BasicAuthenticationTimeStampRequester(new Uri(timestamp.Url), null, new List<X509Certificate2>(), timestamp.Username, timestamp.Password);

            // A document timestamp is appended using SHA-256 both for the request and for the
            // document digest; the result is the new PDF bytes.
            return new DynamicSignatureManager().AddDocumentTimestamp(documentContent, string.Empty, new SignatureTimestampConfiguration()
            {
                HashAlgorithm = Digest.DigestAlgorithms.Sha256,
                TimestampRequester = timestampRequester
            }, Digest.DigestAlgorithms.Sha256);

        }
        #endregion Timestamping documents

        #region Support methods


     
        /// <summary>
        /// Only the first CRL distribution point is used; a certificate without any throws when
        /// indexing, and callers turn that into an empty CRL list.
        /// </summary>
        byte[] GetCrlFromCertificate(X509Certificate2 certificate)
        {
            return CertificateRevocationChecker.DownloadCrl(CertificateRevocationChecker.GetCrlDistributionPoints(new CertificateHelper(certificate))[0], 7000, null);

        }


        /// <summary>
        /// Requests the OCSP status of certificate from the first OCSP responder listed in
        /// certificate itself, with issuer identifying the issuing certificate; no responder also
        /// throws when indexing.
        /// </summary>
        byte[] GetOcspFromCertificate(X509Certificate2 certificate, X509Certificate2 issuer)
        {
            var certificateHelper = new CertificateHelper(certificate);


            return CertificateRevocationChecker.DownloadOcsp(certificateHelper, new CertificateHelper(issuer), CertificateRevocationChecker.GetOcspDistributionPoints(certificateHelper)[0], 7000, null);

        }





        /// <summary>
        /// Save the given document to a byte array reference
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        byte[] Save(PDFDoc doc)
        {
            // Saving is delegated to DocumentUtilities so all signing paths share one save
            // behaviour.
            return new DocumentUtilities().Save(doc);
        }


        /// <summary>
        /// LogMessage
        /// </summary>
        /// <param name="pe"></param>
        void LogError(Exception pe)
        {
            // Errors are reported with an empty message; without subscribers nothing is logged.
            if (Log != null)
                Log(pe, string.Empty);
        }
        void LogInformation(string message)
        {
            // Informational messages are sent with a null exception, which is how subscribers can
            // tell them apart from errors.
            if (Log != null)
                Log(null, message);
        }
        #endregion
    }
}
