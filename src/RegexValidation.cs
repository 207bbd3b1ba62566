/*
 * Holds a single pattern string, which is null until assigned.
 */
namespace Ralnoria.Pal
{
    public class RegexValidation
    {
        public RegexValidation()
        {
        }

        public string Regex { get; set; }
    }
}
