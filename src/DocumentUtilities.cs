/*
 * Wraps common PDFTron PDFDoc tasks for signing: loading from a path or bytes, saving, listing
 * fields, checking signature locks, permissions and certification, flattening annotations and
 * extracting text. Both loaders call InitSecurityHandler before returning. Text extraction goes
 * page by page. ExtractPageContent gathers free-text annotation strings, then ProcessElements
 * walks the page content into the same builder, recursing into form XObjects.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using pdftron.Filters;
using pdftron.PDF;
using pdftron.SDF;

namespace Ralnoria.Pal;

public class DocumentUtilities
{
    /// <summary>
    /// Incremental saving appends changes after the original bytes, which keeps earlier signed
    /// revisions intact. It builds on the existing cross-reference table, so once the SDK has
    /// repaired that table the whole file is rewritten in compatibility mode instead.
    /// </summary>
    public byte[] Save(PDFDoc doc)
    {
        if (doc.HasRepairedXRef())
        {
            return doc.Save(SDFDoc.SaveOptions.e_compatibility);
        }

        return doc.Save(SDFDoc.SaveOptions.e_incremental);
    }

    /// <summary>
    /// Returns the name of the first field from ExtractSignedSignatureFields whose dictionary holds
    /// a FieldMDP entry. It returns an empty string, not null, when no field has one or when
    /// nothing is listed.
    /// </summary>
    public string? GetDocumentLockedSignatureField(PDFDoc document)
    {
        var signedFields = new DocumentParser().ExtractSignedSignatureFields(document);
        var parser       = new DocumentParser();
        Field field;

        foreach (var fieldName in signedFields)
        {
            field = document.GetField(fieldName);

            if (parser.HasDictionary(field, "FieldMDP"))
            {
                return field.GetName();
            }
        }

        // if we  didn't find any signature with a lock, there is nothing to do
        return string.Empty;
    }


    /// <summary>
    /// Builds a PDF date string in local time. The zzz offset, for example +02:00, has its colon
    /// turned into an apostrophe and a closing apostrophe added, which gives +02'00'.
    /// </summary>
    public string GetFormattedDateTimeStringToEmbed(DateTime d)
    {
        d = d.ToLocalTime();
        var dtStr   = d.ToString("D:yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo);
        var timeStr = d.ToString("zzz", DateTimeFormatInfo.InvariantInfo);
        timeStr = timeStr.Replace(':', '\'');

        dtStr += timeStr + "'";
        return dtStr;
    }

    /// <summary>
    /// Only valid fields are listed, and the add-field methods use this list to reject duplicate
    /// ids.
    /// </summary>
    public List<string> GetFieldNames(PDFDoc document)
    {
        var items = new List<string>();

        var itr = document.GetFieldIterator();

        while (itr.HasNext())
        {
            var field = itr.Current();
            if (field.IsValid())
            {
                items.Add(field.GetName());
            }

            itr.Next();
        }

        return items;
    }

    /// <summary>
    /// The whole file is read into memory first, so the document holds no open file.
    /// </summary>
    public PDFDoc GetPdfDocument(string path)
    {
        var fileBytes = File.ReadAllBytes(path);
        var doc       = new PDFDoc(fileBytes, fileBytes.Length);
        doc.InitSecurityHandler();

        return doc;
    }

    public PDFDoc GetPdfDocument(byte[] bytes)
    {
        var doc = new PDFDoc(bytes, bytes.Length);
        doc.InitSecurityHandler();

        return doc;
    }

    /// <summary>
    /// Only the no-changes-allowed permission blocks signing; every other level counts as allowed.
    /// </summary>
    public bool IsSigningAllowed(PDFDoc document)
    {
        var permissions = document.GetDigitalSignaturePermissions();

        return permissions != DigitalSignatureField.DocumentPermissions.e_no_changes_allowed;
    }

    public bool HasSignatures(PDFDoc document)
    {
        return document.HasSignatures();
    }

    public List<string> GetSignedSignatureFields(PDFDoc document)
    {
        return new DocumentParser().ExtractSignedSignatureFields(document);
    }

    /// <summary>
    /// True when the catalog's Perms/DocMDP entry has a first Reference whose TransformParams holds
    /// P. A missing Perms, DocMDP, TransformParams or P gives false.
    /// </summary>
    public bool IsDocumentCertified(PDFDoc document)
    {
        return document.GetRoot().FindObj("Perms")?.FindObj("DocMDP")?.FindObj("Reference")?.GetAt(0)?.FindObj("TransformParams")?.FindObj("P") != null;
    }

    public void Flatten(PDFDoc document)
    {
        var pageNumber = 1;

        while (pageNumber <= document.GetPageCount())
        {
            var page      = document.GetPage(pageNumber);
            var numAnnots = page.GetNumAnnots();
            var j         = 0;

            // j advances only past invalid annotations. Each handled annotation is expected to
            // leave the list, so the next one slides into slot j and numAnnots shrinks to match.
            while (j < numAnnots)
            {
                var annot = page.GetAnnot(j);
                if (!annot.IsValid())
                {
                    ++j;
                    continue;
                }

                switch (annot.GetType())
                {
                    case Annot.Type.e_Widget:
                        // Widgets flagged no_view are removed without being drawn into the page.
                        if (!annot.GetFlag(Annot.Flag.e_no_view))
                        {
                            annot.Flatten(page);
                        }

                        page.AnnotRemove(annot);
                        --numAnnots;
                        break;

                    case Annot.Type.e_Ink:
                        annot.RefreshAppearance();
                        annot.Flatten(page);
                        --numAnnots;
                        break;

                    case Annot.Type.e_FreeText:
                        annot.Flatten(page);
                        --numAnnots;
                        break;

                    default:
                        annot.Flatten(page);
                        --numAnnots;
                        break;
                }
            }

            ++pageNumber;
        }

        // Erasing AcroForm from the catalog leaves the document with no interactive form.
        var acroform = document.GetAcroForm();
        if (acroform != null)
        {
            document.GetRoot().Erase("AcroForm");
        }
    }

    /// <summary>
    /// Page texts are joined with no separator between pages.
    /// </summary>
    public string? GetDocumentContentAsText(PDFDoc document)
    {
        var finalContent = new StringBuilder();

        for (var counter = 1; counter <= document.GetPageCount(); counter++)
        {
            finalContent.Append(ExtractPageContent(document, counter));
        }

        return finalContent.ToString();
    }


    /// <summary>
    /// The text of free-text annotations is read from their Contents string entry. A failure on one
    /// annotation is swallowed, so the rest of the page is still read.
    /// </summary>
    private string? ExtractPageContent(PDFDoc doc, int pageNumber)
    {
        var annotsText = new StringBuilder();
        var page       = doc.GetPage(pageNumber);

        var numAnnots = page.GetNumAnnots();
        for (var j = 0; j < numAnnots; ++j)
        {
            try
            {
                var annot = page.GetAnnot(j);
                if (annot.GetType() != Annot.Type.e_FreeText)
                {
                    continue;
                }

                var annotObj = annot.GetSDFObj();
                if (annotObj != null)
                {
                    var contents = annotObj.FindObj("Contents");
                    if (contents != null && contents.IsString())
                    {
                        annotsText.Append(contents.GetAsPDFText());
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        // End runs in finally, so the reader is closed even when processing throws.
        using var reader = new ElementReader();
        try
        {
            reader.Begin(page);
            return ProcessElements(ref annotsText, reader);
        }
        finally
        {
            reader.End();
        }
    }

    /// <summary>
    /// Form XObjects are opened with FormBegin, read by a recursive call into the same builder, and
    /// closed with End. Only text runs and text new lines add output. The method returns the whole
    /// builder, annotation text included.
    /// </summary>
    private string ProcessElements(ref StringBuilder text, ElementReader reader)
    {
        for (Element element; (element = reader.Next()) != null;)
        {
            switch (element.GetType())
            {
                case Element.Type.e_text_begin:
                case Element.Type.e_text_end:
                    break;
                case Element.Type.e_text:
                    text.Append(element.GetTextString());
                    break;
                case Element.Type.e_text_new_line:
                    text.Append(Environment.NewLine);
                    break;
                case Element.Type.e_form: // process form XObjects
                    reader.FormBegin();
                    ProcessElements(ref text, reader);
                    reader.End();
                    break;
            }
        }

        return text.ToString();
    }
}
