/*
 * Carries the page, rectangle and id for a new signature field. AdvancedTagExtractor fills it from
 * a parsed signature tag, using the word box adjusted by any extra attributes, and passes it to
 * FormFieldManager.AddSignatureField.
 */
using System;
using pdftron.PDF;

namespace Ralnoria.Pal
{
    /// <summary>
    /// Object that contains the information required to append a new signature
    /// </summary>
    public class AppendNewSignature
    {
        public AppendNewSignature()
        {
        }

        /// <summary>
        /// The PDF Rect of where to position the new signature
        /// </summary>
        public Rect SignaturePosition { get; set; }

        /// <summary>
        /// The page number (name index) where to put the new signature
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// The Signature Id (to be correlated externaly)
        /// </summary>
        public string Id { get; set; }
    }
}
