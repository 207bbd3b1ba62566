/*
 * Patterns for the authority key identifier text that X509Extension.Format(false) prints:
 * lines "keyid:AB:CD:..." and "serial:01:02:..." on Linux, or the bare "AB:CD:..." when the
 * identifier holds only a key id, and "KeyID=ab cd ..." and "Certificate SerialNumber=01 02 ..."
 * on Windows. Group 1 holds the hex bytes.
 */
namespace Ralnoria.Pal
{
    internal static class CertifyConstants
    {
        public const string AUTHORITY_KEY_IDENTIFIER_PATTERN = @"(?m)(?:^keyid:|KeyID=|^(?=[0-9A-F:]+$))\s*([0-9A-F]{2}(?:[ :]?[0-9A-F]{2})*)";
        public const string SERIAL_NUMBER_PATTERN = @"(?m)(?:^serial:|Certificate SerialNumber=)\s*([0-9A-F]{2}(?:[ :]?[0-9A-F]{2})*)";
    }
}
