/*
 * Adds completion state to a form field: a completed flag and the people who completed it.
 * CompletedBy stays null until it is set.
 */
using System.Collections.Generic;

namespace Ralnoria.Pal
{
    public class PdfFormCompletable : PdfFormField
    {
        /// <summary>
        /// This property states whether the field was already completed.
        /// </summary>
        public bool IsCompleted { get; set; }
        /// <summary>
        /// Email/Phone of the person that completed this field.
        /// </summary>
        public List<string> CompletedBy { get; set; }
    }
}
