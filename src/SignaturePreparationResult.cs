/*
 * Pairs a string identifier with the hash bytes still to be signed, both plain settable values
 * with no validation.
 */
using System.Diagnostics;

namespace Ralnoria.Pal
{
    public class SignaturePreparationResult
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string _identifier;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] _hashToSign;


        public SignaturePreparationResult()
        {


        }


        public string Identifier
        {
            get => _identifier;
            set => _identifier = value;
        }

        public byte[] HashToSign
        {
            get => _hashToSign;
            set => _hashToSign = value;
        }
    }
}
