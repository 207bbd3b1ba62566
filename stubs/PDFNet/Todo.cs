// Stand-in for the PDF SDK: members that a later issue owns throw this until it lands.
namespace pdftron
{
    internal static class Todo
    {
        public static System.NotSupportedException Issue(int n) => new System.NotSupportedException($"issue {n}: not in the stand-in yet");
    }
}
