/*
 * Collects the string names used as PDF dictionary keys and values when signatures, form fields
 * and document security data are read or written, plus two integer action codes. The names cover
 * appearance streams, the signature dictionary entries (Filter, SubFilter, ByteRange, Contents,
 * Reason, Location), the document security store with its certificate, CRL and OCSP arrays, the
 * extensions entry, and the AcroForm and annotation keys. Custom entries for envelope, sign step
 * and signature type are included too. PDF names are case-sensitive, so each value has to match
 * the expected spelling exactly. Since these are const members, callers compile the text in and
 * see a change only after they are rebuilt.
 */
namespace Ralnoria.Pal
{
    /// <summary>
    /// PDF properties constants
    /// </summary>
    public class PdfConstants
    {
        /// <summary>
        /// Unlike the standard names below, this value is not defined by the PDF format, so the
        /// code that writes it and the code that looks for it must use this same string.
        /// </summary>
        public const string RALNORIA_CUSTOM_SIGNATURE = "ralnoria_custom_sig";
        
        /// <summary>
        /// Document state approved
        /// </summary>
        public const int PDF_ACTION_UNLOCKED = 1;
        
        /// <summary>
        /// Document state certified
        /// </summary>
        public const int PDF_ACTION_LOCK_DOCUMENT = 3;
        
        /// <summary>
        /// Appearance property
        /// </summary>
        public const string PDF_NAME_APPEREANCE = "AP";

        /// <summary>
        /// Normal appearance property
        /// </summary>
        public const string PDF_NAME_N = "N";

        /// <summary>
        /// Used for radio button appearance stream
        /// </summary>
        public const string PDF_RADIO_BUTTON_OFF = "Off";

        /// <summary>
        /// Parent of a sig field
        /// </summary>
        public const string PDF_NAME_PARENT = "Parent";

        /// <summary>
        /// Time property
        /// </summary>
        public const string PDF_NAME_TIME = "M";

        /// <summary>
        /// Extensions property
        /// </summary>
        public const string PDF_EXTENSIONS = "Extensions";

        /// <summary>
        /// Adobe extension URI
        /// </summary>
        public const string PDF_EXTENSIONS_ADOBE = "ADBE";

        /// <summary>
        /// Base version
        /// </summary>
        public const string PDF_BASE_VERSION = "BaseVersion";

        /// <summary>
        /// Extension level
        /// </summary>
        public const string PDF_EXTENSION_LEVEL = "ExtensionLevel";

        /// <summary>
        /// Document security store (DSS) property
        /// </summary>
        public const string PDF_DSS = "DSS";

        /// <summary>
        /// Certificates
        /// </summary>
        public const string PDF_CERTS = "Certs";

        /// <summary>
        /// CRLs
        /// </summary>
        public const string PDF_CRLS = "CRLs";

        /// <summary>
        /// OCSP
        /// </summary>
        public const string PDF_OCSPS = "OCSPs";

        /// <summary>
        /// Filter property
        /// </summary>
        public const string PDF_KEY_FILTER = "Filter";

        /// <summary>
        /// SubFilter property
        /// </summary>
        public const string PDF_KEY_SUBFILTER = "SubFilter";

        /// <summary>
        /// SigningApplicationName property
        /// </summary>
        public const string PDF_KEY_SIGNING_APP_NAME = "Name";

        /// <summary>
        /// sig dictionary production value
        /// </summary>
        public const string PDF_KEY_V = "V";
        
        /// <summary>
        /// Permissions
        /// </summary>
        public const string PDF_KEY_P = "P";

        /// <summary>
        /// sig dictionary subtype
        /// </summary>
        public const string PDF_KEY_SUBTYPE = "Subtype";

        /// <summary>
        /// Stream type
        /// </summary>
        public const string PDF_KEY_TYPE = "Type";

        /// <summary>
        /// Flag property
        /// </summary>
        public const string PDF_KEY_F = "F";

        /// <summary>
        /// BBox property
        /// </summary>
        public const string PDF_KEY_BOUNDING_BOX = "BBox";
        
        /// <summary>
        /// Annot value
        /// </summary>
        public const string PDF_VALUE_ANNOT = "Annot";

        /// <summary>
        /// Form value
        /// </summary>
        public const string PDF_VALUE_FORM = "Form";

        /// <summary>
        /// Xobject value
        /// </summary>
        public const string PDF_VALUE_X_OBJECT = "XObject";

        /// <summary>
        /// Subfilter value for pkcs7
        /// </summary>
        public const string PDF_VALUE_SUBFILTER_PK7_DETACHED = "adbe.pkcs7.detached";

        /// <summary>
        /// Rect property
        /// </summary>
        public const string PDF_RECT = "Rect";

        /// <summary>
        /// Opt property
        /// </summary>
        public const string PDF_OPT = "Opt";

        /// <summary>
        /// Information regarding the reason for the document signing
        /// </summary>
        public const string PDF_REASON = "Reason";

        /// <summary>
        /// Information regarding the location of the document signing
        /// </summary>
        public const string PDF_LOCATION = "Location";
        
        /// <summary>
        /// Information regarding the contact information of the document signing party
        /// </summary>
        public const string PDF_CONTACT_INFO = "ContactInfo";

        /// <summary>
        /// The timestamp
        /// </summary>
        public const string PDF_TIMESTAMP = "DocTimeStamp";

        /// <summary>
        /// The timestamp PAdES filter
        /// </summary>
        public const string PDF_TIMESTAMP_RFC = "ETSI.RFC3161";
        
        /// <summary>
        /// The adobe PPKLite property
        /// </summary>
        public const string PDF_ADOBE_PPK_LITE = "Adobe.PPKLite";

        /// <summary>
        /// The contents property
        /// </summary>
        public const string CONTENTS = "Contents";

        /// <summary>
        /// The byte range property
        /// </summary>
        public const string BYTE_RANGE = "ByteRange";
        
        /// <summary>
        /// The type property
        /// </summary>
        public const string PDF_FT = "FT";

        /// <summary>
        /// Signature datatype
        /// </summary>
        public const string PDF_SIG = "Sig";

        /// <summary>
        /// Sig flags
        /// </summary>
        public const string PDF_SIG_FLAGS = "SigFlags";

        /// <summary>
        /// Annots
        /// </summary>
        public const string PDF_NAME_ANNOTS = "Annots";

        /// <summary>
        /// AcroForm
        /// </summary>
        public const string PDF_ACRO_FORM = "AcroForm";

        /// <summary>
        /// Prop_Build value
        /// </summary>
        public const string PROP_BUILD = "Prop_Build";

        /// <summary>
        /// App value
        /// </summary>
        public const string APP = "App";

        /// <summary>
        /// PAdES filter
        /// </summary>
        public const string PDF_FILTER_PADES = "ETSI.CAdES.detached";

        /// <summary>
        /// Custom fields
        /// </summary>
        public const string PDF_CUSTOM_FIELDS_NAME = "CustomFields";

        /// <summary>
        /// Version
        /// </summary>
        public const string APP_VERSION = "version";

        /// <summary>
        /// Envelope Id
        /// </summary>
        public const string RALNORIA_ENVELOPE_ID = "EnvelopeId";

        /// <summary>
        /// SignStepId
        /// </summary>
        public const string RALNORIA_SIGN_STEP_ID = "SignStepId";

        /// <summary>
        /// Signature type
        /// </summary>
        public const string RALNORIA_SIGNATURE_TYPE = "RalnoriaSignatureType";
    }
}
