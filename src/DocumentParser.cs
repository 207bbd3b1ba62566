/*
 * Reads a PDF from a memory stream and reports its form fields and signing state. GetFormFields
 * may first open the document to extract tags. If those tags need handling, it saves a modified
 * copy and reads the fields from that copy. It then walks every page and turns each widget
 * annotation into a typed field, with its rectangle mapped for rotation, shifted by the crop box
 * and scaled for the browser. Last, it checks signature permissions, locks and existing
 * signatures. ExtractSignedSignatureFields reuses the same per-annotation walk through a second
 * overload that only collects the names of signature fields that have a value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using pdftron.Common;
using pdftron.PDF;
using pdftron.SDF;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ralnoria.Pal
{
    public class DocumentParser
    {
        /// <summary>
        /// Unit converter shared by TopUpperLeft and EnrichToBrowserCoords; it is created in the
        /// constructor, so both methods can rely on it being set.
        /// </summary>
        Conversions conversions;
        /// <summary>
        /// Raised with an exception, or with null and a message, when an annotation fails to parse
        /// or a field is dropped for having no size. It is also handed to AdvancedTagExtractor.
        /// Every call uses ?.Invoke, so with no handler attached the messages are lost.
        /// </summary>
        public event LoggingDelegate Log;

        /// <summary>
        /// DocumentParser constructor
        /// </summary>
        public DocumentParser() {
            conversions = new Conversions();
        }


        /// <summary>
        /// The stream must be readable by PDFDoc. When tag handling rewrites the document, the
        /// local ms is replaced by a stream over the saved bytes, so the field pass sees the
        /// modified content and not the caller's original.
        /// </summary>
        public DocumentParserResult GetFormFields(MemoryStream ms, DocumentParsionOptions option) {

            DocumentParserResult result = new DocumentParserResult();
            result.Tags = new List<AdvancedTag>();
            // Starts empty rather than null and stays empty unless tags are handled or found
            // below.
            result.ModifiedDocument = Array.Empty<byte>();
            var documentUtilities = new DocumentUtilities();
            bool documentModified = false;

            // The tag pass opens and disposes its own PDFDoc before the field pass opens the
            // stream again.
            if (option.ParseTags) {
                using (var doc = new PDFDoc(ms)) {
                    doc.InitSecurityHandler();
                    var extractor = new AdvancedTagExtractor(Log);
                    result.Tags = extractor.ExtractAdvancedTags(doc, option.DeleteTagText);
                    // Example: with DeleteTagText false and every tag marked IsPdfTagOnlyAndValue,
                    // this is false and nothing is saved here.
                    if (HasTagsToHandle(result.Tags, option)) {
                        documentModified = true;
                        result.ModifiedDocument = new DocumentUtilities().Save(doc);
                    }
                }

                // The field pass then reads from the start of the saved bytes instead of the
                // original stream.
                if (documentModified) {
                    ms = new MemoryStream(result.ModifiedDocument);
                    ms.Position = 0;
                }
                
            }
            
            
            
            // Second open, on either the caller's stream or the rewritten copy. Everything below,
            // including the final Save, works on this document.
            using (var doc = new PDFDoc(ms)) {
                doc.InitSecurityHandler();
             

                List<PdfFormField> foundFields = new List<PdfFormField>();
              
                
                // Raised by IsFieldKept for read-only text and choice fields,
                // which are left out of Fields.
                int readOnlyFields = 0;
                
                // Counts loop iterations and becomes NumberOfPages; it is kept apart from the page
                // number the iterator reports.
                int pageCount = 0;
                var reader = new ElementReader();

                var imgGenerator = new PdfImageGenerator();
                // Sizes are gathered before the walk. ExtractFormFields indexes viewSizes by
                // PageNumber - 1, so this list has to follow page order starting at page 1.
                var sizes = imgGenerator.GetPageSizes(doc);
                var viewSizes = sizes.Select(s => s.MediaboxSize).ToList();
                

                // The finally releases the ElementReader even when a page throws outside the
                // per-annotation catch.
                try {

                    var pages = doc.GetPageIterator();
                    while (pages.HasNext()) {
                        int pageNumber = pages.GetPageNumber();
                        pageCount++;

                        // Begin and End bracket each page on the reader, while field extraction
                        // reads the page's annotations directly.
                        reader.Begin(pages.Current());
                        this.ExtractFormFields(pages.Current(), pageNumber, ref foundFields, ref readOnlyFields, viewSizes);
                        reader.End();

                        pages.Next();
                    }
                }
                finally {
                    reader.Dispose();
                }

                var permissions = doc.GetDigitalSignaturePermissions();

                // Only the no-changes level blocks processing here; any other permission value
                // goes on to the lock check.
                result.CanDocumentBeProcessed = permissions != DigitalSignatureField.DocumentPermissions.e_no_changes_allowed;

                if (result.CanDocumentBeProcessed) {

                    string lockedBy = string.Empty;
                    // A failure while looking up locks is traced and treated as no lock: lockedBy
                    // stays empty and processing stays allowed.
                    try {
                        lockedBy = documentUtilities.GetDocumentLockedSignatureField(doc);
                    }
                    catch (Exception e) {
                        Trace.TraceError(e.Message);
                    }

                    result.CanDocumentBeProcessed = string.IsNullOrWhiteSpace(lockedBy);
                    if (!result.CanDocumentBeProcessed) {
                        // Example: a lock reported for field Sig1 gives the reason "The digital
                        // signature 'Sig1' is locked".
                        result.ReasonForProcessingDocumentNotAllowed = $"The digital signature '{lockedBy}' is locked";
                    }
                }
                else {
                    result.ReasonForProcessingDocumentNotAllowed = "The document cannot be modified";
                }

                // Checked whatever the permissions are, so a document can be both processable and
                // already signed.
                result.IsDocumentAlreadySigned = documentUtilities.GetSignedSignatureFields(doc).Count > 0;

                // When any tag was extracted, the document is saved again from this second open,
                // and these bytes replace those saved during the tag pass.
                if (result.Tags.Any()) {
                    result.ModifiedDocument = new DocumentUtilities().Save(doc);
                }
                result.Fields = foundFields;
                result.NumberOfPages = pageCount;
                result.ReadOnlyFieldsCount = readOnlyFields;


            }
            
            

            return result;
        }

        /// <summary>
        /// Reports whether the field's own dictionary holds a key called name. Only direct keys are
        /// scanned, not inherited ones, and an object that is not a valid annotation gives false.
        /// </summary>
        public bool HasDictionary(Field field, string name) {
            var obj = field.GetSDFObj();

            using (Annot widget = new Annot(obj)) {
                                        
                if (!widget.IsValid()) {
                    return false;
                }
                else {
                    DictIterator itr = obj.GetDictIterator();
                    while (itr.HasNext()) {
                        Obj key = itr.Key();
                        if (key.GetName() == name) {
                            return true;
                        }

                        itr.Next();
                    }

                    itr.Next();
                }
            }


            return false;
        }

        /// <summary>
        /// Returns the names of signature fields that already carry a value, in page and annotation
        /// order; annotations that throw are logged and left out.
        /// </summary>
        public List<string> ExtractSignedSignatureFields(PDFDoc doc) {
            List<string> signedFields = new List<string>();
            using var reader = new ElementReader();
            var pages = doc.GetPageIterator();
            while (pages.HasNext()) {
                int pageNumber = pages.GetPageNumber();
                reader.Begin(pages.Current());
                ExtractFormFields(pages.Current(), pageNumber, ref signedFields);
                reader.End();
                pages.Next();
            }
            return signedFields;
        }


        /// <summary>
        /// Decides whether a parsed field is kept. Read-only text and choice fields are counted
        /// into readOnlyFields and dropped, signature fields whose value reads true are dropped,
        /// and every other field passes. Example: two read-only text boxes and one signed signature
        /// leave readOnlyFields at 2 and drop all three.
        /// </summary>
        private bool IsFieldKept(Field field, ref int readOnlyFields) {

            var isFormField = field.GetType() == Field.Type.e_text || field.GetType() == Field.Type.e_choice;

            if (isFormField) {
                var isReadOnly = field.GetFlag(Field.Flag.e_read_only);
                if (isReadOnly) {
                    readOnlyFields = readOnlyFields+ 1;
                    return false;
                }

            }

            var isSignatureField = field.GetType() == Field.Type.e_signature;
            if (isSignatureField) {
                // The boolean value of a signature field serves as the signed test here.
                var isSigned = field.GetValueAsBool();
                if (isSigned) {
                    return false;
                }

            }

            return true;
        }


        /// <summary>
        /// Extract all signed signature fields on this page (e_signature and Value<>null)
        /// </summary>
        /// <param name="page">Current page to be inspected</param>
        /// <param name="pageNumber">Page number</param>
        /// <param name="foundFields">List with already signed signatures</param>
        private void ExtractFormFields(Page page, int pageNumber, ref List<string> foundFields) {

            // Every annotation index on the page is visited, each inside its own try, so one
            // failing annotation does not stop the rest.
            var annotCount = page.GetNumAnnots();

            for (var fieldIndex = 0; fieldIndex < annotCount; fieldIndex++) {

                try {

                    Annot annot = page.GetAnnot(fieldIndex);
                    if (!annot.IsValid()) {
                        continue;
                    }

                    // Only widget annotations carry form fields; links, notes and other kinds are
                    // skipped.
                    if (annot.GetType() != Annot.Type.e_Widget) {
                        continue;
                    }


                    var field = new Field(annot.GetSDFObj());

                    var fieldType = field.GetType();



                    PdfFormField? pdfFormField = null;

                    switch (fieldType) {

                        case Field.Type.e_signature:

                            pdfFormField = new PdfFormSignature() {PdfFormFieldType = FormFieldType.Signature};
                            var isSigned = field.GetValueAsBool();
                            // This continue moves on to the next annotation, so unsigned signature
                            // fields never reach foundFields.
                            if (!isSigned)
                                continue;

                            // The parse fills the signature model, but only the field name is
                            // stored; if the parse throws, the name is not added.
                            var signatureParser = new SignatureFieldParser();
                            signatureParser.Parse((PdfFormSignature)pdfFormField, field, page);
                            break;

                        default:
                            // we don't care
                            continue;
                    }

                    if (pdfFormField == null)
                        continue;

                    foundFields.Add(field.GetName());

                }
                catch (Exception e) {
                    Trace.WriteLine(e.Message);
                    Log?.Invoke(e, String.Empty );
                }


            }
        }


        private void ExtractFormFields(Page page, int pageNumber, ref List<PdfFormField> foundFields, ref int readOnlyFields, List<Size>? viewSizes) {


            var annotCount = page.GetNumAnnots();

            // Converts each widget on the page into a typed PdfFormField. The steps run in order:
            // classify by field type, filter through IsFieldKept, set the id and
            // page, take the box from the rotated and crop-shifted rectangle, drop zero-size
            // boxes, then scale to browser coordinates when viewSizes is given.
            for (var fieldIndex = 0; fieldIndex < annotCount; fieldIndex++) {

                try {

                    Annot annot = page.GetAnnot(fieldIndex);
                    if (!annot.IsValid()) {
                        continue;
                    }

                    if (annot.GetType() != Annot.Type.e_Widget) {
                        continue;
                    }


                    var field = new Field(annot.GetSDFObj());

                    var fieldType = field.GetType();

  
 
                    PdfFormField? pdfFormField = null;

                    switch (fieldType) {

                        case Field.Type.e_text:
                            // Max length, value and the multiline, password, required and
                            // read-only flags are copied straight from the field.
                            pdfFormField = new PdfFormFieldTextField() {PdfFormFieldType = FormFieldType.TextBox};
                            ((PdfFormFieldTextField)pdfFormField).MaxLength = field.GetMaxLen();
                            ((PdfFormFieldTextField)pdfFormField).Value = field.GetValueAsString();
                            ((PdfFormFieldTextField)pdfFormField).IsMultiline = field.GetFlag(Field.Flag.e_multiline);
                            ((PdfFormFieldTextField)pdfFormField).IsPassword = field.GetFlag(Field.Flag.e_password);
                            ((PdfFormFieldTextField)pdfFormField).IsRequired = field.GetFlag(Field.Flag.e_required);
                            ((PdfFormFieldTextField)pdfFormField).IsReadOnly = field.GetFlag(Field.Flag.e_read_only);

                            break;

                        case Field.Type.e_choice:
                            pdfFormField = HandleChoiceFromParse(field);
                            break;

                        case Field.Type.e_check:
                            // ExportValue is the first appearance state name other than Off, which
                            // is the state the box takes when checked.
                            pdfFormField = new PdfFormFieldCheckBox() {PdfFormFieldType = FormFieldType.CheckBox};
                            ((PdfFormFieldCheckBox)pdfFormField).IsChecked = field.GetValueAsBool();
                            ((PdfFormFieldCheckBox)pdfFormField).ExportValue = GetOnValue(field);
                            ((PdfFormFieldCheckBox)pdfFormField).IsRequired = field.GetFlag(Field.Flag.e_required);
                            break;

                        case Field.Type.e_radio:
                            pdfFormField = HandleRadioButtonFromParse(field);
                            break;

                        case Field.Type.e_signature:

                            // Unsigned signature fields are parsed here too; signed ones are
                            // removed afterwards by IsFieldKept.
                            pdfFormField = new PdfFormSignature() {PdfFormFieldType = FormFieldType.Signature};
                            var signatureParser = new SignatureFieldParser();
                            signatureParser.Parse((PdfFormSignature)pdfFormField, field, page);
                            break;

                        // Push buttons and typeless fields are skipped. Any type not listed leaves
                        // pdfFormField null, and the check below skips it.
                        case Field.Type.e_button:
                        case Field.Type.e_null:
                            continue;
                    }

                    if (pdfFormField == null)
                        continue;

                    // Runs after parsing, so a read-only or signed field is fully built before it
                    // is counted and dropped.
                    if (!IsFieldKept(field, ref readOnlyFields))
                        continue;



                    pdfFormField.Id = field.GetName();
                    // A new GUID on every call, so DOMElementId changes between parses of the same
                    // document while Id stays the field name.
                    pdfFormField.DOMElementId = Guid.NewGuid().ToString();
                    pdfFormField.PageNumber = pageNumber;


                    using (var rect = annot.GetRect())
                    using (var normalizedRect = FlipRectAccordingToPageRotationSettings(rect, page)) {
                        // Top takes the smaller y, which in PDF space (y growing upward) is the
                        // box's lower edge. EnrichToBrowserCoords later turns it into an upper
                        // edge.
                        pdfFormField.Left = (float)Math.Min(normalizedRect.x1, normalizedRect.x2);
                        pdfFormField.Top = (float)Math.Min(normalizedRect.y1, normalizedRect.y2);
                        pdfFormField.Width = (float)normalizedRect.Width();
                        pdfFormField.Height = (float)normalizedRect.Height();

                        // A box that is both zero wide and zero high is logged and left out; a box
                        // with only one zero dimension is kept.
                        var hasNoSize = pdfFormField.Width == 0 && pdfFormField.Height == 0;
                        if (hasNoSize) {
                            Log?.Invoke(null, "Ignored form field " + pdfFormField.Id + " because the selected width=0 & height=0");
                            continue;
                        }

                        // Position and Size keep these pre-scaling values, while Left, Top, Width
                        // and Height are overwritten by EnrichToBrowserCoords below.
                        pdfFormField.Position = new PointX((float)Math.Min(normalizedRect.x1, normalizedRect.x2),
                            (float)Math.Min(normalizedRect.y1, normalizedRect.y2));

                        pdfFormField.Size = new SizeX((float)normalizedRect.Width(), (float)normalizedRect.Height()
                            );
                    }

     
                    // corect the top with the height of a page
                    if (viewSizes != null) {

                        // The iterator's page numbers start at 1, hence the - 1.
                        var viewSize = viewSizes[pdfFormField.PageNumber - 1];
                        EnrichToBrowserCoords(ref pdfFormField, viewSize.Height );
                    }


                    foundFields.Add(pdfFormField);

                }
                catch (Exception e) {
                    // Any failure on this annotation is reported through Log, and the loop goes on
                    // with the next index.
                    Log?.Invoke(e, String.Empty );
                }


            }
        }



        /// <summary>
        /// Builds a combo box when the combo flag is set and a list box otherwise, then fills Items
        /// from the inherited Opt array. A combo item is selected when the value equals its display
        /// text. A list item is selected when its display text equals the value or one of the
        /// values of a multiselect list, so a value of "Dark Red" does not select "Red".
        /// </summary>
        private PdfFormField HandleChoiceFromParse(Field field) {

            PdfFormField pdfFormField;

            var optionItems = new List<PdfFormItemEntry>();

            GetFontSettings(field);

            if (field.GetFlag(Field.Flag.e_combo)) {
                // Items refers to optionItems, which is filled after construction, so entries
                // added below appear in the returned field.
                pdfFormField = new PdfFormFieldComboBox() {
                    IsEditable = field.GetFlag(Field.Flag.e_edit), Items = optionItems, Value = field.GetValueAsString()
                    , PdfFormFieldType = FormFieldType.ComboBox
                };
                ((PdfFormFieldComboBox)pdfFormField).IsRequired = field.GetFlag(Field.Flag.e_required);

            }
            else {

                // http://www.verypdf.com/pdfinfoeditor/pdf-file-format/000007.htm
                // List Box setting


                pdfFormField = new PdfFormFieldListBox() {
                    IsMultiselect = field.GetFlag(Field.Flag.e_multiselect)
                    , Items = optionItems, PdfFormFieldType = FormFieldType.ListBox
                };
                ((PdfFormFieldListBox)pdfFormField).IsRequired = field.GetFlag(Field.Flag.e_required);
            }



            var value = field.GetValueAsString();
            var selectedValues = field.FindInheritedAttribute("V");
            // The lookup climbs to parent fields, so options defined on a parent apply to its
            // kids; when Opt is missing or not an array, Items stays empty.
            var options = field.FindInheritedAttribute("Opt");

            bool hasOptions = (options != null) && options.IsArray();
            if (hasOptions) {
                for (int j = 0; j < options.Size(); ++j) {
                    var describeValue = string.Empty;
                    var optionValue = string.Empty;

                    Obj o = options.GetAt(j);

                    if (o.IsArray()) {
                        var has2Elements = o.Size() == 2;

                        if (has2Elements) {
                            // A two-element entry is the export value followed by the display
                            // text.
                            optionValue = o.GetAt(0).GetAsPDFText();
                             describeValue = o.GetAt(1).GetAsPDFText();
                        } else {
                            var has1Element = o.Size() == 1;
                            if (has1Element) {
                                // A one-element entry serves as both key and text; an array of any
                                // other length still adds an item with an empty Key and Value.
                                optionValue = describeValue = o.GetAt(0).GetAsPDFText();
                            }
                        }


                    } else {
                        var isText = o.IsString();
                        if (isText) {
                            optionValue = describeValue = o.GetAsPDFText();
                        }
                        else {
                            // Entries that are neither arrays nor strings add no item.
                            continue;
                        }
                    }

                    optionItems.Add(new PdfFormItemEntry() {
                        Key = optionValue, Value = describeValue, IsSelected = field.GetFlag(Field.Flag.e_combo)
                            ? value == describeValue
                            : selectedValues != null && selectedValues.IsArray()
                                ? Enumerable.Range(0, selectedValues.Size()).Any(k => selectedValues.GetAt(k).GetAsPDFText() == describeValue)
                                : value == describeValue

                    });

                }
            }

            return pdfFormField;
        }

        /// <summary>
        /// Value starts as the widget's on-state name. When that name is a number, it is used as an
        /// index into the Opt entry of the kid's parent field, and the Opt text at that index replaces it.
        /// Example: on-state 1 with three Opt texts gives the second text; an index at or past the
        /// array's size keeps "1".
        /// </summary>
        private PdfFormField HandleRadioButtonFromParse(Field field) {

            var fieldName = field.GetName();
            var val = GetOnValue(field);
            // Non-numeric names, and a null name when there is no appearance, are kept as they
            // are.
            if (Int32.TryParse(val, out int iVal)) {
                // Retrieve the AP stream for the radio button selected state, and get the actual 'Value'
                // https://stackoverflow.com/questions/30339469/pdfnet-form-fields-radiobutton

                var parent = field.GetSDFObj().FindObj("Parent");
                if (parent != null) {
                    var itr = parent.Find("Opt");
                    bool canUseOpt = itr != null && itr.HasNext() && itr.Value().IsArray() && itr.Value().Size() > iVal;

                    if (canUseOpt) {
                        val = itr.Value().GetAt(iVal).GetAsPDFText();
                    }
                }
            }

            // Id is set to the field name here, and the caller sets it again to the same value.
            var radioButtonField = new PdfFormFieldRadioButton() {
                Id = fieldName, IsChecked = field.GetValueAsBool()
                , IsSelectInUnison = field.GetFlag(Field.Flag.e_radios_in_unison)
                , IsToggleToOff = field.GetFlag(Field.Flag.e_toggle_to_off), Value = val
                , PdfFormFieldType = FormFieldType.RadioButton
            };
            return radioButtonField;

        }


        /// <summary>
        /// Adjust rectangle co-ordinates according with page settings: the normalized rectangle
        /// (x1 at most x2, y1 at most y2) loses the crop box origin and is mapped back through the
        /// page rotation by ParsingUtilities.GetUnrotatedRect.
        /// </summary>
        private Rect FlipRectAccordingToPageRotationSettings(Rect rect, Page page) {
            rect.Normalize();
            return new ParsingUtilities().GetUnrotatedRect(page, rect);
        }

        /// <summary>
        /// Returns the first key in the normal appearance dictionary that is not Off, which is the
        /// widget's on-state name. It returns null when there is no AP, no N dictionary or an empty
        /// one, and "Off" when Off is the only key.
        /// </summary>
        private string GetOnValue(Field field) {
            string value = null;

            var ap = field.FindInheritedAttribute("AP");
            var normal = ap?.FindObj("N");

            if (normal != null && normal.IsDict()) {
                var itrOfN = normal.GetDictIterator();
                while (itrOfN.HasNext()) {
                    value = itrOfN.Key().GetName();

                    if (value != "Off") {
                        break;
                    }

                    itrOfN.Next();
                }
            }

            return value;
        }

        /// <summary>
        /// Fallback used when the default appearance has no font object or reading the font fails.
        /// </summary>
        private FontSettings GetDefaultFontSettings() {

            return new FontSettings() {
                FontName = "Verdana",
                FontFamily = "Verdana",
                FontSize = 12,
                TextColor = Color.FromArgb(255, 0, 0, 0),
                FontStyleBold = false,
                FontStyleItalic = false
            };
        }


        /// <summary>
        /// Transform coordinates used by Adobe for D&D in the Browser.
        /// </summary>
        public double TopUpperLeft(int imageHeight, int imageDpi, double top) {
            // The image height is converted at the given dpi and top is subtracted from it, which
            // turns a distance from the bottom into a distance from the top.
            return conversions.PixelsToPoints((float)imageHeight, (float)imageDpi) - top;
        }

        /// <summary>
        /// Adapt all coordinates on the browser.
        /// </summary>
        private void EnrichToBrowserCoords(ref PdfFormField? field, int imageHeight) {

            //no need to update the content since it's zoomed; we keep the points since this is the way how components were built JS side.
            field.Top = imageHeight - conversions.PointsToPixels( field.Top, 100);
            // Top was flipped against the page height on the line above; Left, Width and Height
            // use the same conversion at 100, so all four values share one unit.
            field.Left = conversions.PointsToPixels(field.Left, 100);
            field.Width = conversions.PointsToPixels(field.Width, 100);
            field.Height = conversions.PointsToPixels(field.Height, 100);

            //Adjust top + height since we use at the moment and also the poistion is adjusted by height
            field.Top = field.Top - field.Height;
            // Subtracting the height moves Top from the box's lower edge to its upper edge, and a
            // field reaching past the top of the page is clamped to 0. Example: with a converted
            // page height of 792, Top of 100 and Height of 20, Top becomes 792 - 100 - 20 = 672.
            if (field.Top < 0) {
                field.Top = 0;
            }
            
        }

        /// <summary>
        /// Reads family, name, italic, bold, size and text colour from the field's default
        /// appearance. A missing font object or any exception returns the Verdana defaults, and a
        /// null default appearance returns a FontSettings with no values set.
        /// </summary>
        private FontSettings GetFontSettings(Field field) {
            FontSettings fontSettings = new FontSettings();
            try {


                var da = field.GetDefaultAppearance();
                if (da != null) {
                    var font = da.GetFont();
                    if (font.GetSDFObj() == null) {
                        return GetDefaultFontSettings();
                    }
       
                    fontSettings.FontFamily = font.GetFamilyName();
                    fontSettings.FontName = font.GetName();
                    fontSettings.FontStyleItalic = font.IsItalic();

                    // set as bold
                    if (fontSettings.FontName != null && fontSettings.FontName.IndexOf("bold", StringComparison.InvariantCultureIgnoreCase) >= 0) {
                        fontSettings.FontStyleBold = true;
                    }
                    else {

                        // When the font name does not mention bold, an AP stored as a string is
                        // scanned for slash-prefixed names. Any name containing bold, Bd, Black or
                        // Demi, ignoring case, marks the font as bold.
                        var ap = field.GetSDFObj().FindObj("AP");
                        if (ap != null && ap.IsString()) {
                            var content = ap.GetAsPDFText();
                            var regex = new Regex(@"\/(.*?)\s");
                            var matches = regex.Matches(content);
                            if (matches.Count == 0) {
                                // If no name is followed by whitespace, the scan falls back to
                                // matching from a slash up to the next g.
                                regex = new Regex(@"\/(.*?)g");
                                matches = regex.Matches(content);
                            }

                            if (matches.Count > 0) {
                                for (int i = 0; i < matches.Count; i++) {
                                    var cur = matches[i].Value;
                                    if (cur.IndexOf("bold", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                                        cur.IndexOf("Bd", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                                        cur.IndexOf("Black", StringComparison.InvariantCultureIgnoreCase) >= 0 ||
                                        cur.IndexOf("Demi", StringComparison.InvariantCultureIgnoreCase) >= 0
                                    ) {
                                        fontSettings.FontStyleBold = true;
                                    }
                                }
                            }

                        }
                    }


                    fontSettings.FontSize = da.GetFontSize();
                    var fillColorPt = da.GetFillColor();
                    if (fillColorPt != null) {
                        using var colRgb = new ColorPt();
                        da.GetFillColorSpace().Convert2RGB(fillColorPt, colRgb);
                        // The fill colour is converted to RGB through its own colour space, and
                        // each 0 to 1 component is scaled to 0 to 255 and rounded; 0.5 becomes
                        // 128.
                        fontSettings.TextColor = Color.FromArgb((int)Math.Round(colRgb.Get(0) * 255), (int)Math.Round(colRgb.Get(1) * 255),
                            (int)Math.Round(colRgb.Get(2) * 255));
                    }

                }
            }
            catch (Exception e) {
                Trace.WriteLine("GetFontSettings failed: " + e);
                // log the error, but don't stop everything
                return GetDefaultFontSettings();
            }


            return fontSettings;
        }

        /// <summary>
        /// Decides whether the tag pass has to save a modified document: no tags means no,
        /// DeleteTagText means yes, and otherwise yes only when some tag is not
        /// IsPdfTagOnlyAndValue.
        /// </summary>
        private bool HasTagsToHandle(List<AdvancedTag> tags, DocumentParsionOptions option) {
            //if tags are not extracted
            if (!tags.Any()) {
                return false;
            }
            //option is to delete tags
            if (option.DeleteTagText) {
                return true;
            }
            //there are tags to be deleted.
            var tagsToDelete = tags.Count(t => t.IsPdfTagOnlyAndValue == false);
            return tagsToDelete > 0;
        }

        
    }
}
