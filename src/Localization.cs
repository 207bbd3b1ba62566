/*
 * PDF names written by the signing code, mostly taken from PdfConstants, and two messages.
 */
namespace Ralnoria.Pal
{
    /// <summary>
    /// Aliases of PdfConstants under shorter names, plus the DocMDP names defined here.
    /// </summary>
    internal static class Localization
    {
        public const string ADOBE_PPKLITE = PdfConstants.PDF_ADOBE_PPK_LITE;
        public const string CONTACT_INFO = PdfConstants.PDF_CONTACT_INFO;
        public const string CUSTOM_FIELDS = PdfConstants.PDF_CUSTOM_FIELDS_NAME;
        public const string ENVELOPE_ID = PdfConstants.RALNORIA_ENVELOPE_ID;
        public const string FILTER = PdfConstants.PDF_KEY_FILTER;
        public const string FORM = PdfConstants.PDF_VALUE_FORM;
        public const string LOCATION = PdfConstants.PDF_LOCATION;
        /// <summary>
        /// /M holds the signing time in a signature dictionary.
        /// </summary>
        public const string M = PdfConstants.PDF_NAME_TIME;
        public const string APPEARANCE = PdfConstants.PDF_NAME_APPEREANCE;
        /// <summary>
        /// /N picks the normal appearance stream inside an /AP dictionary.
        /// </summary>
        public const string NORMAL_STREAM = PdfConstants.PDF_NAME_N;
        public const string REASON = PdfConstants.PDF_REASON;
        // The callers put this on form XObjects as their bounding box.
        public const string BBOX = PdfConstants.PDF_KEY_BOUNDING_BOX;
        public const string SIG = PdfConstants.PDF_SIG;
        public const string SIGNATURE_STEP_ID = PdfConstants.RALNORIA_SIGN_STEP_ID;
        public const string SIGNATURE_TYPE = PdfConstants.RALNORIA_SIGNATURE_TYPE;
        public const string SUBTYPE = PdfConstants.PDF_KEY_SUBTYPE;
        public const string TYPE = PdfConstants.PDF_KEY_TYPE;
        public const string XOBJECT = PdfConstants.PDF_VALUE_X_OBJECT;

        /// <summary>
        /// Names for certifying: the catalog's /Perms dictionary holds /DocMDP, pointing to a
        /// signature whose /Reference array holds /SigRef dictionaries with /TransformMethod and
        /// /TransformParams.
        /// </summary>
        public const string PERMS = "Perms";
        public const string DOCMDP = "DocMDP";
        public const string REFERENCE = "Reference";
        public const string TRANSFORM_METHOD = "TransformMethod";
        public const string SIG_REF = "SigRef";
        public const string TRANSFORM_PARAMS = "TransformParams";
        /// <summary>
        /// In the DocMDP transform parameters, /P is the permission level: 1 allows no changes, 2
        /// form filling and signing, 3 also annotations.
        /// </summary>
        public const string PERMS_P = PdfConstants.PDF_KEY_P;
        // The DocMDP transform parameters version entry, /V /1.2.
        public const string VERSION = PdfConstants.PDF_KEY_V;
        public const string DOCMDP_VERSION = "1.2";

        /// <summary>
        /// Text for refusing to change a certified document.
        /// </summary>
        public const string DOCUMENT_CERTIFIED = "The document is certified and cannot be changed.";
        /// <summary>
        /// Text for a signing that went ahead after timestamping failed.
        /// </summary>
        public const string TIMESTAMPING_ERROR_NO_TIMESTAMPING_APPLIED = "Timestamping failed; the document is signed without a timestamp.";
    }
}
