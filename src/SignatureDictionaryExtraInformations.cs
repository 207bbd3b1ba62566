/*
 * Collects optional text for a signature dictionary, plus custom key/value entries. Every property
 * starts null, including the list.
 */
namespace Ralnoria.Pal
{
    using System.Collections.Generic;
    public class SignatureDictionaryExtraInformations
    {

        public SignatureDictionaryExtraInformations()
        {
        }

        public string SigningApplicationName { get; set; }
        public string EnvelopeId { get; set; }
        public string SignStepId { get; set; }
        public string SignatureType { get; set; }
        public string Reason { get; set; }
        public string Location { get; set; }
        public string ContactInformation { get; set; }
        /// <summary>
        /// Using a list of pairs keeps duplicate keys and their given order. It is null, not empty,
        /// until assigned.
        /// </summary>
        public List<KeyValuePair<string, string>> CustomFields { get; set; }


    }
}
