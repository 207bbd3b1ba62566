namespace Ralnoria.Pal.Precomputed
{
    public class TimeStampingException : System.ApplicationException
    {
        public TimeStampingException()
            : this(StringCache.fx(914037422))
        {
        }
        public TimeStampingException(string message)
            : base(message)
        {
        }
        public TimeStampingException(System.Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
        public TimeStampingException(
            string message,
            System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
