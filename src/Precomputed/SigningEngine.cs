/*
 * The signing engine. SignaturePreparer appends a signature field, widget and signature dictionary
 * as an incremental update with a zeroed /Contents, fixes /ByteRange in place and hashes the signed
 * ranges; SignatureFinalizer writes the finished CMS into that /Contents; DocumentTimestamper appends a
 * document timestamp the same way.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text;
using pdftron.PDF;
using pdftron.PDF.Annots;
using pdftron.SDF;
using Ralnoria.Pal;
using Ralnoria.Pal.Precomputed;

namespace RalnoRia.Pdf.TimeStamping
{
    /// <summary>
    /// Both overloads share AddSignatureSpace. The certificate overload also builds a pending CMS
    /// and stores a hash for the signer, while the CMS overload returns only the document hash, for
    /// a CMS built elsewhere.
    /// </summary>
    internal class SignaturePreparer
    {
        /// <summary>
        /// Must match, byte for byte, how the writer prints the array of 0 and three 9999999999
        /// numbers pushed in AddSignatureSpace. The real ranges are padded to these 36 characters,
        /// so no offset in the file moves.
        /// </summary>
        private const string ByteRangePlaceholder = "[0 9999999999 9999999999 9999999999]";
        private readonly byte[] documentContent;

        public SignaturePreparer(byte[] documentContent)
        {
            this.documentContent = documentContent;
        }

        public DynamicSignatureSerializationData ProcessSignatureBasedOnDataProvided(SignatureProcessConfiguration configuration,
            SignatureCryptographicDataCertificate cryptographicData, bool hashOnly)
        {
            var result = new DynamicSignatureProcessedResultHash
            {
                SigningCertificate = cryptographicData.SigningCertificate,
                HashAlgorithm = cryptographicData.HashAlgorithm,
                CertificateChain = cryptographicData.CertificateChain
            };
            // Size of /Contents in bytes: 32768 plus the raw sizes of the signing certificate,
            // chain, CRLs and OCSP responses, with null lists counting as 0. A 1200-byte
            // certificate and two 1000-byte chain certificates give 35968 bytes, written as 71936
            // hex digits.
            var reserve = 32768 + cryptographicData.SigningCertificate.RawData.Length + Length(cryptographicData.CertificateChain?.Select(c => c.RawData))
                          + Length(cryptographicData.CertificateChainCrls) + Length(cryptographicData.CertificateChainOcspResponses);
            // The signing certificate is passed on so that a PAdES security store includes it.
            var documentHash = Prepare(configuration, cryptographicData, cryptographicData.SigningCertificate, reserve, result);

            var signer = new AdobePkcs7ExternalSigner();
            // The value returned for the document hash is kept as result.Hash and the pending CMS
            // as result.PreparedCms. These are what SignatureFinalizer later hands back to this
            // signer type with the finished signature.
            result.Hash = signer.PrepareDocumentUseHash(documentHash, new Pkcs7Configuration()
            {
                HashAlgorithm = cryptographicData.HashAlgorithm,
                SigningCertificate = cryptographicData.SigningCertificate,
                RootCertificateChain = cryptographicData.CertificateChain,
                Detached = true,
                AdobeSignature = true,
                CrlData = cryptographicData.CertificateChainCrls,
                OcspResponses = cryptographicData.CertificateChainOcspResponses
            });
            result.PreparedCms = signer.GetPreparedCms();
            return result;
        }

        /// <summary>
        /// The caller gives upper bounds for the CRL, OCSP and certificate bytes instead of the
        /// data itself, and no signing certificate goes into the security store.
        /// </summary>
        public DynamicSignatureProcessedResultDocumentHash ProcessSignatureBasedOnDataProvided(SignatureProcessConfiguration configuration,
            SignatureCryptographicDataCms cryptographicData, int certificateChainCrlsMax, int certificateChainOcspMax, int certificateChainMax)
        {
            var result = new DynamicSignatureProcessedResultDocumentHash() { HashAlgorithm = cryptographicData.HashAlgorithm };
            result.DocumentHash = Prepare(configuration, cryptographicData, null,
                32768 + certificateChainCrlsMax + certificateChainOcspMax + certificateChainMax, result);
            return result;
        }

        /// <summary>
        /// Total length of all arrays; a null sequence counts as 0.
        /// </summary>
        private static int Length(IEnumerable<byte[]>? items) => items?.Sum(i => i.Length) ?? 0;

        /// <summary>
        /// Copies the PDF/A and timestamp settings into result, then fills the signature dictionary
        /// before AddSignatureSpace adds /ByteRange and /Contents.
        /// </summary>
        private byte[] Prepare(SignatureProcessConfiguration configuration, SignatureCryptographicData cryptographicData,
            X509Certificate2? signingCertificate, int reserve, DynamicSignatureSerializationData result)
        {
            result.PdfACompliantSignature = configuration.PdfACompliantSignature;
            result.SignatureTimestampConfiguration = configuration.SignatureTimestampConfiguration;
            return AddSignatureSpace(documentContent, configuration, reserve, cryptographicData.HashAlgorithm, result, (document, signatureDictionary) =>
            {
                signatureDictionary.PutName(PdfConstants.PDF_KEY_TYPE, PdfConstants.PDF_SIG);
                // The PAdES part 4 flag picks the PAdES subfilter; otherwise the detached PKCS#7
                // one is used.
                signatureDictionary.PutName(PdfConstants.PDF_KEY_SUBFILTER,
                    configuration.PadesPart4CompliantSignature ? PdfConstants.PDF_FILTER_PADES : PdfConstants.PDF_VALUE_SUBFILTER_PK7_DETACHED);
                // Signing time in UTC.
                signatureDictionary.PutString(PdfConstants.PDF_NAME_TIME, new DocumentUtilities().GetFormattedDateTimeStringToEmbed(DateTime.UtcNow));
                AddInformation(signatureDictionary, configuration.SignatureInformation);
                if (configuration.PadesPart4CompliantSignature)
                {
                    var certificates = new List<X509Certificate2>();
                    if (signingCertificate != null) certificates.Add(signingCertificate);
                    certificates.AddRange(cryptographicData.CertificateChain ?? new List<X509Certificate2>());
                    // Signing certificate first, then the chain, grouped by thumbprint so that a
                    // certificate in both is stored once, keeping the first occurrence.
                    AddSecurityStore(document, certificates.GroupBy(c => c.Thumbprint).Select(g => g.First().RawData),
                        cryptographicData.CertificateChainCrls, cryptographicData.CertificateChainOcspResponses);
                }
            });
        }

        /// <summary>
        /// Null information adds nothing. Null or empty texts are skipped, and the others are
        /// written as Latin-1 bytes.
        /// </summary>
        private static void AddInformation(Obj signatureDictionary, SignatureDictionaryExtraInformations? information)
        {
            if (information == null) return;
            void Put(string key, string value)
            {
                if (string.IsNullOrEmpty(value) == false) signatureDictionary.PutString(key, SignatureManager.Latin1Encoding.GetBytes(value));
            }
            Put(PdfConstants.PDF_LOCATION, information.Location);
            Put(PdfConstants.PDF_REASON, information.Reason);
            Put(PdfConstants.PDF_CONTACT_INFO, information.ContactInformation);
            if (information.CustomFields != null && information.CustomFields.Count > 0)
            {
                var customFields = signatureDictionary.PutDict(PdfConstants.PDF_CUSTOM_FIELDS_NAME);
                // Custom field values are written as given, empty ones included.
                foreach (var customField in information.CustomFields) customFields.PutString(customField.Key, customField.Value);
            }
            Put(PdfConstants.RALNORIA_ENVELOPE_ID, information.EnvelopeId);
            Put(PdfConstants.RALNORIA_SIGN_STEP_ID, information.SignStepId);
            Put(PdfConstants.RALNORIA_SIGNATURE_TYPE, information.SignatureType);
            // Written three dictionaries deep: PROP_BUILD, then APP, then the name entry.
            if (string.IsNullOrEmpty(information.SigningApplicationName) == false)
                signatureDictionary.PutDict(PdfConstants.PROP_BUILD).PutDict(PdfConstants.APP)
                    .PutName(PdfConstants.PDF_KEY_SIGNING_APP_NAME, information.SigningApplicationName);
        }

        // The document security store of PAdES part 4, with the extension level that announces it.
        private static void AddSecurityStore(PDFDoc document, IEnumerable<byte[]> certificates, List<byte[]>? crls, List<byte[]>? ocsps)
        {
            var root = document.GetRoot();
            // Reuses a security store already in the catalog, or else adds one as an indirect
            // dictionary.
            var store = root.FindObj(PdfConstants.PDF_DSS) ?? root.Put(PdfConstants.PDF_DSS, document.CreateIndirectDict());
            foreach (var (key, items) in new[] { (PdfConstants.PDF_CERTS, certificates), (PdfConstants.PDF_CRLS, crls), (PdfConstants.PDF_OCSPS, ocsps) })
            {
                // Null or empty lists add no array.
                if (items == null || items.Any() == false) continue;
                var array = store.FindObj(key) ?? store.PutArray(key);
                // Appends to an existing array, each item as its own indirect stream.
                foreach (var item in items) array.PushBack(document.CreateIndirectStream(item));
            }
            var adobe = (root.FindObj(PdfConstants.PDF_EXTENSIONS) ?? root.PutDict(PdfConstants.PDF_EXTENSIONS)).PutDict(PdfConstants.PDF_EXTENSIONS_ADOBE);
            adobe.PutName(PdfConstants.PDF_BASE_VERSION, "1.7");
            adobe.PutNumber(PdfConstants.PDF_EXTENSION_LEVEL, 8);
        }

        /// <summary>
        /// Adds the signature field (new at configuration.SignatureLocation, or the existing one) whose
        /// dictionary fill completes, saves the update with reserve zero bytes in /Contents, writes
        /// /ByteRange over its placeholder and returns the hash of the two signed ranges. The offsets
        /// and the prepared bytes go into result.
        /// </summary>
        internal static byte[] AddSignatureSpace(byte[] content, SignatureProcessConfiguration configuration, int reserve,
            Digest.DigestAlgorithms hashAlgorithm, DynamicSignatureSerializationData result, Action<PDFDoc, Obj> fill)
        {
            byte[] prepared;
            using (var document = new PDFDoc(content, content.Length))
            {
                // Must run before the document's objects are read; for an encrypted file it sets
                // up decryption.
                document.InitSecurityHandler();
                Field field;
                Widget widget;
                if (string.IsNullOrEmpty(configuration.ExistingSignatureFieldName) == false)
                {
                    // A named field that doesn't exist stops the signing with an
                    // ArgumentException.
                    field = document.GetField(configuration.ExistingSignatureFieldName)
                            ?? throw new ArgumentException("The signature field " + configuration.ExistingSignatureFieldName + " does not exist");
                    // Treats the field's own dictionary as its widget, the merged field-and-widget
                    // form.
                    widget = new Widget(field.GetSDFObj());
                }
                else
                {
                    var location = configuration.SignatureLocation;
                    // Page numbers start at 1; without a location, the field goes on page 1.
                    var page = document.GetPage(location?.Page ?? 1);
                    // Without a location, the widget keeps a zero-size rectangle and the signature
                    // is invisible.
                    var rect = new Rect(0, 0, 0, 0);
                    if (location != null)
                    {
                        // Pixels at 100 dpi from the upper-left corner of the page as shown, as DocumentParser reports them.
                        var conversions = new Conversions();
                        // Y runs downward from the page top, so it is subtracted from the page
                        // height. The height is subtracted from top because PDF y grows upward.
                        double left = conversions.PixelsToPoints(location.SignaturePosition.X, 100d),
                            top = page.GetPageHeight() - conversions.PixelsToPoints(location.SignaturePosition.Y, 100d),
                            right = left + conversions.PixelsToPoints(location.SignatureSize.Width, 100d),
                            bottom = top - conversions.PixelsToPoints(location.SignatureSize.Height, 100d);
                        rect = new ParsingUtilities().GetRotationRect(page, new Rect(left, bottom, right, top));
                        // Normalize orders the corners so the lower-left one comes first, whatever
                        // the mapping returned.
                        rect.Normalize();
                    }
                    var number = 1;
                    while (document.GetField("Signature" + number) != null) number++;
                    field = document.FieldCreate("Signature" + number, Field.Type.e_signature);
                    widget = Widget.Create(document.GetSDFDoc(), rect, field);
                    // The widget is both listed in the page's annotations and given that page as
                    // its /P.
                    page.AnnotPushBack(widget);
                    widget.SetPage(page);
                }

                // The image becomes the widget's appearance; for PDF/A, it is flattened first.
                if (configuration.SignatureImage != null)
                    widget.SetAppearance(CreateAppearance(document, configuration.PdfACompliantSignature ? Opaque(configuration.SignatureImage) : configuration.SignatureImage));
                // PDF/A needs annotations that print.
                if (configuration.PdfACompliantSignature)
                    widget.SetFlag(Annot.Flag.e_print, true);

                // SigFlags 3 is SignaturesExist plus AppendOnly, which tells readers to save later
                // changes as incremental updates.
                document.GetAcroForm().PutNumber(PdfConstants.PDF_SIG_FLAGS, 3);
                if (configuration.LockDocumentWithSignature)
                {
                    // Locks all fields once the field is signed, using the permission value from
                    // PdfConstants.
                    var fieldLock = field.GetSDFObj().PutDict("FieldMDP");
                    fieldLock.PutName("Action", "All");
                    fieldLock.PutNumber(PdfConstants.PDF_KEY_P, PdfConstants.PDF_ACTION_LOCK_DOCUMENT);
                }

                var signatureDictionary = document.CreateIndirectDict();
                signatureDictionary.PutName(PdfConstants.PDF_KEY_FILTER, PdfConstants.PDF_ADOBE_PPK_LITE);
                // fill runs after /Filter is set and before the placeholders. Callers therefore
                // set /Type, /SubFilter and the other entries, but never the ranges.
                fill(document, signatureDictionary);
                var byteRangeArray = signatureDictionary.PutArray(PdfConstants.BYTE_RANGE);
                foreach (var value in new[] { 0d, 9999999999d, 9999999999d, 9999999999d }) byteRangeArray.PushBackNumber(value);
                // Reserves that many zero bytes, which the writer prints as twice as many hex
                // zeros inside angle brackets.
                signatureDictionary.PutString(PdfConstants.CONTENTS, new byte[reserve]);
                // Storing the dictionary as the field's /V makes it that field's signature.
                field.GetSDFObj().Put(PdfConstants.PDF_KEY_V, signatureDictionary);

                // The incremental save keeps the input bytes as an unchanged prefix, so signatures
                // already in the file still cover the same bytes.
                prepared = document.Save(SDFDoc.SaveOptions.e_incremental);
            }

            // The dictionary is written on one line (strings with control bytes go out in hex), so it
            // starts after the last line break before the zeroed /Contents.
            var contents = Encoding.ASCII.GetBytes("<" + new string('0', 2 * reserve) + ">");
            var contentsAt = prepared.AsSpan().IndexOf(contents);
            // VDictOffset marks the start of that line, and the /Contents offset is kept relative
            // to it.
            result.VDictOffset = prepared.AsSpan(0, contentsAt).LastIndexOf((byte)'\n') + 1;
            result.ContentsOffsetInVDict = contentsAt - result.VDictOffset;
            // Includes both angle brackets: a reserve of 32768 gives 65538.
            result.ContentsLength = contents.Length;
            var byteRange = Encoding.ASCII.GetBytes(ByteRangePlaceholder);
            // The search starts at the dictionary's line, so the match found is this signature's
            // placeholder.
            var byteRangeAt = prepared.AsSpan(result.VDictOffset).IndexOf(byteRange) + result.VDictOffset;
            var afterContents = contentsAt + contents.Length;
            // The gap starts at '<' and ends after '>', so the signed ranges leave out the whole
            // hex string. A 120000-byte file with contentsAt 40000 and 65538 bytes of /Contents
            // gives "[0 40000 105538 14462".
            var ranges = $"[0 {contentsAt} {afterContents} {prepared.Length - afterContents}";
            // Padded with spaces to 35 characters, plus "]", to make the placeholder's 36.
            Encoding.ASCII.GetBytes(ranges.PadRight(byteRange.Length - 1) + "]").CopyTo(prepared, byteRangeAt);
            result.PreparedDocument = prepared;

            // Hashing comes after the /ByteRange rewrite, because that array lies inside the
            // signed ranges.
            var digest = new Digest(hashAlgorithm);
            digest.BlockUpdate(prepared, 0, contentsAt);
            digest.BlockUpdate(prepared, afterContents, prepared.Length - afterContents);
            return digest.DoFinal();
        }

        private static Obj CreateAppearance(PDFDoc document, byte[] signatureImage)
        {
            var writer = new ElementWriter();
            var builder = new ElementBuilder();
            writer.Begin(document);
            var image = pdftron.PDF.Image.Create(document, signatureImage);
            // The image is placed at the origin, with its pixel width and height as its size in
            // user units.
            writer.WritePlacedElement(builder.CreateImage(image, 0d, 0d, image.GetImageWidth(), image.GetImageHeight()));
            // End returns the form XObject holding what was written.
            return writer.End();
        }

        // PDF/A allows no transparency: the image is laid on white and written without alpha.
        private static byte[] Opaque(byte[] image)
        {
            using var source = new System.Drawing.Bitmap(new MemoryStream(image));
            // A 24-bit RGB bitmap has no alpha channel; clearing it to white first leaves
            // transparent pixels white.
            using var flat = new System.Drawing.Bitmap(source.Width, source.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (var graphics = System.Drawing.Graphics.FromImage(flat))
            {
                graphics.Clear(System.Drawing.Color.White);
                // Drawing with an explicit width and height keeps the source's resolution setting
                // from scaling it.
                graphics.DrawImage(source, 0, 0, source.Width, source.Height);
            }
            return new Ralnoria.Context.ImageUtilities().ToByteArray(flat);
        }
    }

    internal class SignatureFinalizer
    {
        public byte[] FinalizeDocument(SignatureFinalizationConfigurationHash configuration)
        {
            // Rebuilds the signer from what SignaturePreparer kept: the pending CMS, the hash and
            // the certificates.
            var signer = new AdobePkcs7ExternalSigner(configuration.PreparedCms, configuration.HashAlgorithm, configuration.Hash,
                configuration.SigningCertificate, configuration.CertificateChain);
            // The signer combines configuration.Signature with the pending CMS into the finished
            // CMS.
            var cms = signer.FinalizeDocument(configuration.Signature);
            // The timestamp is added to the finished CMS; any failure comes out as a
            // TimeStampingException.
            if (configuration.SignatureTimestampConfiguration != null)
                cms = Timestamping(() => IPkcs7Signer.TimestampLastPkcs7Signatures(cms, configuration.SignatureTimestampConfiguration));
            return WriteContents(configuration, cms);
        }

        /// <summary>
        /// A CMS made elsewhere is written as given, with no timestamp step.
        /// </summary>
        public byte[] FinalizeDocument(SignatureFinalizationConfigurationCms configuration) => WriteContents(configuration, configuration.Cms);

        internal static T Timestamping<T>(Func<T> step)
        {
            try
            {
                return step();
            }
            catch (Exception e) when (e is not TimeStampingException)
            {
                // Any other exception is wrapped, so callers see one exception type; a
                // TimeStampingException passes through without a second wrap.
                throw new TimeStampingException(e);
            }
        }

        internal static byte[] WriteContents(DynamicSignatureSerializationData prepared, byte[] cms)
        {
            // Two uppercase hex digits per CMS byte.
            var hex = Encoding.ASCII.GetBytes(Convert.ToHexString(cms));
            // ContentsLength minus the two brackets is the room for the hex. A reserve of 32768
            // holds a CMS of at most 32768 bytes, and unused digits stay '0'.
            if (hex.Length > prepared.ContentsLength - 2)
                throw new InvalidOperationException("The signature does not fit into the space reserved for it");
            // Works on a copy, leaving PreparedDocument unchanged.
            var document = (byte[])prepared.PreparedDocument.Clone();
            // The +1 steps past the '<'.
            hex.CopyTo(document, prepared.VDictOffset + prepared.ContentsOffsetInVDict + 1);
            return document;
        }
    }

    internal class DocumentTimestamper
    {
        private readonly byte[] documentContent;

        public DocumentTimestamper(byte[] documentContent)
        {
            this.documentContent = documentContent;
        }

        public byte[] AddTimestampToDocument(SignatureTimestampConfiguration timestampConfiguration, Digest.DigestAlgorithms hashAlgorithm)
        {
            var prepared = new DynamicSignatureProcessedResultDocumentHash();
            // The timestamp token has to fit into a fixed reserve of 32768 bytes.
            var hash = SignaturePreparer.AddSignatureSpace(documentContent, new SignatureProcessConfiguration(), 32768, hashAlgorithm, prepared,
                (document, signatureDictionary) =>
                {
                    // Only /Type and /SubFilter are added, so no signer information goes into a
                    // document timestamp dictionary.
                    signatureDictionary.PutName(PdfConstants.PDF_KEY_TYPE, PdfConstants.PDF_TIMESTAMP);
                    signatureDictionary.PutName(PdfConstants.PDF_KEY_SUBFILTER, PdfConstants.PDF_TIMESTAMP_RFC);
                });
            var token = SignatureFinalizer.Timestamping(() =>
            {
                // The request carries the hash and its algorithm's OID. A response of another type
                // fails the cast, which Timestamping reports as a TimeStampingException.
                var response = (ExternalTimestampResponse)timestampConfiguration.TimestampRequester.GetTimeStamp(hash, Digest.MapDigestAlgorithmToOid(hashAlgorithm));
                return new TimeStampValidator().GetTimestampTokenFromTimestampResponse(response.Asn1TimeStampResponse);
            });
            // The timestamp token itself becomes the /Contents value.
            return SignatureFinalizer.WriteContents(prepared, token);
        }
    }
}
