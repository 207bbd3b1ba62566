/*
 * Pairs two strings, AutomaticSignerProfile and SignatureType, and both stay null until set.
 */
namespace Ralnoria.Pal
{
    public class SignatureAttributes
    {

        public SignatureAttributes()
        {
        }

        public string AutomaticSignerProfile { get; set; }
        public string SignatureType { get; set; }
    }
}
