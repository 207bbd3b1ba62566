using System.IO;

namespace Ralnoria.Pal
{
    public class CertifyDocumentParameterStream : CertifyDocumentParameter
    {
        private MemoryStream _stream;

        public CertifyDocumentParameterStream()
        {
        }

        /// <summary>
        /// Gets or sets the document as a memory stream.
        /// </summary>
        public MemoryStream Stream
        {
            get
            {
                return _stream;
            }

            set
            {
                _stream = value;
            }
        }
    }
}
