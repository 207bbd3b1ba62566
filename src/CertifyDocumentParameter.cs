namespace Ralnoria.Pal
{
    public class CertifyDocumentParameter : SignatureParameter
    {
        private string _signatureFieldId;
        private bool _allowChangesToDocumentAfterCertification;

        public CertifyDocumentParameter()
        {
        }

        /// <summary>
        /// Gets or sets the SignatureFieldId (see PDF doc), the id must have a signature field already in the document to fit the signature.
        /// </summary>
        public string SignatureFieldId
        {
            get
            {
                return _signatureFieldId;
            }

            set
            {
                _signatureFieldId = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether changes to the document after certification are allowed
        /// </summary>
        public bool AllowChangesToDocumentAfterCertification
        {
            get
            {
                return _allowChangesToDocumentAfterCertification;
            }

            set
            {
                _allowChangesToDocumentAfterCertification = value;
            }
        }
    }
}
