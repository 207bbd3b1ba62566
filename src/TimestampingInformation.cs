/*
 * Holds the address and credentials for a timestamping server as plain settable strings.
 */
namespace Ralnoria.Pal
{
    public class TimestampingInformation
    {
        public string Url { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
