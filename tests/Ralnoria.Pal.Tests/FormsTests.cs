/*
 * Tests the form layer end to end. FormFieldManager adds fields, annotations and attachments to
 * small generated PDFs. The saved bytes are read back through FormFieldManager, DocumentParser and
 * DocumentUtilities, and are also checked with PdfPig, qpdf and a poppler rendering. NewForm is
 * the shared fixture: it puts six widgets, a free text note and a file attachment annotation on
 * page 1, so the later counts follow from it. Positions from DocumentParser are in units of 100/72
 * of a point, measured from the top-left of the crop box, and the assertions convert back by
 * multiplying by 0.72 or 72/100.
 */
using pdftron.Filters;
using pdftron.PDF;
using UglyToad.PdfPig;
using UglyToad.PdfPig.AcroForms;
using UglyToad.PdfPig.AcroForms.Fields;
using Xunit;

namespace Ralnoria.Pal.Tests;

public class FormsTests
{
    /// <summary>
    /// xUnit builds a new test class instance for each test, so each test gets its own
    /// DocumentUtilities for saving and reopening PDFDoc objects.
    /// </summary>
    private readonly DocumentUtilities utilities = new DocumentUtilities();

    // Every kind of field and annotation FormFieldManager makes, on page 1.
    private static FormFieldManager NewForm(int pages, string attachment)
    {
        // Later tests look fields up by these ids, and an id that is already in the form is
        // rejected.
        var m = new FormFieldManager(TestPdfs.Simple(pages));
        m.AddTextField(new NewTextBox { Id = "name", PageNumber = 1, Rect = new Rect(50, 600, 250, 620), Text = "John" });
        // This is the only read-only field, and the parser later counts it in ReadOnlyFieldsCount.
        m.AddTextField(new NewTextBox { Id = "fixed", PageNumber = 1, Rect = new Rect(300, 600, 500, 620), Text = "Locked", IsReadOnly = true });
        m.AddCheckboxField(new NewCheckBox { Id = "agree", PageNumber = 1, Rect = new Rect(50, 550, 70, 570), IsChecked = true });
        m.AddComboBoxField(new NewComboBox { Id = "color", PageNumber = 1, Rect = new Rect(50, 500, 200, 520), Items = ["Red", "Green", "Blue"], SelectedItem = "Green" });
        // Two of the four items are selected, which needs AllowMultipleItemSelection.
        m.AddListBoxField(new NewListBox { Id = "fruits", PageNumber = 1, Rect = new Rect(250, 440, 400, 520), Items = ["Apple", "Banana", "Cherry", "Date"], AllowMultipleItemSelection = true, SelectedItems = ["Apple", "Cherry"] });
        // Signature fields take PageIndex rather than PageNumber; the value 1 puts the widget on
        // the first page.
        m.AddSignatureField(new AppendNewSignature { Id = "sig", PageIndex = 1, SignaturePosition = new Rect(50, 350, 250, 400) });
        m.AddTextAnnotation("A free text note", 1, 14, new Rect(300, 300, 550, 380));
        m.AddAttachmentAnnotation(1, attachment);
        return m;
    }

    /// <summary>
    /// Drains a pdftron filter into one 4096-byte buffer and returns only the bytes actually read,
    /// e.g. 3 for the "data.bin" attachment.
    /// </summary>
    private static byte[] Read(Filter filter)
    {
        var buf = new byte[4096];
        return buf[..new FilterReader(filter).Read(buf)];
    }

    [Fact]
    public void FormFieldManagerAddsFieldsAnnotationsAndAttachments()
    {
        // Writes known bytes to a temp file, so the attachment made from a path can be compared
        // byte for byte.
        var file = TestPdfs.Temp("terms of use"u8.ToArray());
        var m = NewForm(1, file);
        // An attachment made from a path is keyed by the file's name; one made from bytes is keyed
        // by the name passed with it.
        m.AddDocumentAttachment(file, "from a path");
        m.AddDocumentAttachment(new byte[] { 1, 2, 250 }, "data.bin", "from bytes");
        var saved = m.Save();

        // A qpdf exit code of 0 means the saved file has neither errors nor warnings.
        Assert.Equal(0, TestPdfs.Check(saved));
        using (var reader = new FormFieldManager(saved))
        {
            var attachments = reader.ReadDocumentAttachments();
            // The keys are sorted before comparing, so the order in which the attachments were
            // read does not matter.
            Assert.Equal(["data.bin", Path.GetFileName(file)], attachments.Keys.Order());
            Assert.Equal(new byte[] { 1, 2, 250 }, Read(attachments["data.bin"]));
            Assert.Equal("terms of use"u8.ToArray(), Read(attachments[Path.GetFileName(file)]));
        }
        // PdfPig reads the same bytes on its own, so the fields and attachments are checked by a
        // second parser.
        using var pdf = PdfDocument.Open(saved);
        Assert.True(pdf.Advanced.TryGetEmbeddedFiles(out var embedded));
        Assert.Equal(new byte[] { 1, 2, 250 }, embedded.Single(e => e.Name == "data.bin").Bytes);
        Assert.True(pdf.TryGetForm(out var form));
        // Fields are keyed by their partial name, which matches the Id given when the field was
        // added.
        var fields = form.Fields.ToDictionary(f => f.Information.PartialName);
        Assert.Equal("John", ((AcroTextField)fields["name"]).Value);
        Assert.True(((AcroCheckboxField)fields["agree"]).IsChecked);
        Assert.Equal(["Green"], ((AcroComboBoxField)fields["color"]).SelectedOptions);
        Assert.Equal(["Apple", "Cherry"], ((AcroListBoxField)fields["fruits"]).SelectedOptions);
        Assert.IsType<AcroSignatureField>(fields["sig"]);
        // Eight annotations: the six widgets from NewForm plus the free text note and the file
        // attachment.
        Assert.Equal(8, pdf.GetPage(1).ExperimentalAccess.GetAnnotations().Count());
        // The free text note is drawn in blue.
        using var shown = TestPdfs.Render(saved);
        // The bitmap's y runs from the top, so the note's rect (y 300 to 380 in points) becomes
        // rows Height-380 to Height-301, scanned across x 300 to 549.
        var note = Enumerable.Range(300, 250).SelectMany(x => Enumerable.Range(shown.Height - 380, 80).Select(y => shown.GetPixel(x, y)));
        Assert.Contains(note, c => c.B > 200 && c.R < 80 && c.G < 80);
    }

    [Fact]
    public void DuplicateIdIsRejectedAndLeavesTheDocumentUnchanged()
    {
        var m = new FormFieldManager(TestPdfs.Simple());
        m.AddTextField(new NewTextBox { Id = "id", PageNumber = 1, Rect = new Rect(50, 600, 250, 620) });
        // Saves a snapshot after the first field, so the failed add below can be compared against
        // it.
        var before = utilities.Save(m.PdfDocument);

        Assert.Throws<ArgumentException>(() => m.AddCheckboxField(new NewCheckBox { Id = "id", PageNumber = 1, Rect = new Rect(50, 550, 70, 570) }));
        // Identical bytes show that the rejected duplicate left nothing half-added.
        Assert.Equal(before, m.Save());
    }

    [Fact]
    public void UnknownFieldAndMissingAttachmentsThrow()
    {
        var m = new FormFieldManager(TestPdfs.Simple());

        Assert.Throws<ArgumentException>(() => m.SetFieldValue("missing", "x"));
        // With no attachments in the document, reading them throws instead of returning an empty
        // result.
        Assert.Throws<InvalidOperationException>(() => m.ReadDocumentAttachments());
        m.Close();
    }

    [Fact]
    public void DocumentParserReadsSetValuesPositionsAndSigningState()
    {
        // Two pages are used, so page 2 can be turned without affecting the fields on page 1.
        var m = NewForm(2, TestPdfs.Temp("x"u8.ToArray()));
        // Page 2 is rotated before "turned" is added, so its rect is in the page's unrotated
        // space.
        m.PdfDocument.GetPage(2).GetSDFObj().PutNumber("Rotate", 90);
        m.AddTextField(new NewTextBox { Id = "turned", PageNumber = 2, Rect = new Rect(100, 200, 140, 300), Text = "T" });
        m.SetFieldValue("name", "Jane");
        // A checkbox is cleared by passing the text "False".
        m.SetFieldValue("agree", "False");
        m.SetFieldValue("color", "Blue");
        // Several list box selections go in one string, separated by "##".
        m.SetFieldValue("fruits", "Banana##Date");
        var saved = m.Save();

        var parser = new DocumentParser();
        var result = parser.GetFormFields(new MemoryStream(saved), new DocumentParsionOptions());
        var fields = result.Fields.ToDictionary(f => f.Id);
        // The read-only "fixed" field is left out of Fields and only counted; the free text and
        // attachment annotations, which are not form fields, do not appear either.
        Assert.Equal(["agree", "color", "fruits", "name", "sig", "turned"], fields.Keys.Order());
        // Two pages, one read-only field, the document can be processed, and the unsigned
        // signature field does not count as a signature.
        Assert.Equal((2, 1, true, false), (result.NumberOfPages, result.ReadOnlyFieldsCount, result.CanDocumentBeProcessed, result.IsDocumentAlreadySigned));
        var name = (PdfFormFieldTextField)fields["name"];
        Assert.Equal(("Jane", false), (name.Value, name.IsReadOnly));
        // Left and size are the points scaled by 100/72: 50 → 69.4, a width of 200 → 277.8, a
        // height of 20 → 27.8.
        Assert.Equal((69.4, 307.9, 277.8, 27.8), (Math.Round(name.Left, 1), Math.Round(name.Top, 1), Math.Round(name.Width, 1), Math.Round(name.Height, 1)));
        var agree = (PdfFormFieldCheckBox)fields["agree"];
        // Clearing the box does not change its export value "Yes".
        Assert.Equal((false, "Yes"), (agree.IsChecked, agree.ExportValue));
        var color = (PdfFormFieldComboBox)fields["color"];
        Assert.Equal(("Blue", "Blue"), (color.Value, color.Items.Single(i => i.IsSelected).Key));
        var fruits = (PdfFormFieldListBox)fields["fruits"];
        Assert.True(fruits.IsMultiselect);
        Assert.Equal(["Banana", "Date"], fruits.Items.Where(i => i.IsSelected).Select(i => i.Key));
        Assert.Equal(FormFieldType.Signature, fields["sig"].PdfFormFieldType);
        var turned = fields["turned"];
        // On the page turned by 90°, the left edge 277.8 is 200 × 100/72, the rect's lower y, so
        // the parser swaps the axes for rotation.
        Assert.Equal((2, 277.8, 138.5), (turned.PageNumber, Math.Round(turned.Left, 1), Math.Round(turned.Top, 1)));

        var doc = utilities.GetPdfDocument(saved);
        Assert.Empty(parser.ExtractSignedSignatureFields(doc));
        // The empty signature field still has its /FT entry, but it has no /FieldMDP.
        Assert.True(parser.HasDictionary(doc.GetField("sig"), "FT"));
        Assert.False(parser.HasDictionary(doc.GetField("sig"), "FieldMDP"));
    }

    // A black widget on a cropped page: the parser places it where poppler draws it, on every rotation.
    [Theory]
    [InlineData(0)]
    [InlineData(90)]
    [InlineData(180)]
    [InlineData(270)]
    public void DocumentParserPlacesFieldsOnCroppedTurnedPagesAsDrawn(int rotation)
    {
        // A hand-built page: the MediaBox is 420×595, the CropBox is shifted by 10 and 20, and the
        // widget is 40×150 with an appearance that fills its whole box with black.
        var pdf = TestPdfs.FromObjects("<</Type/Catalog/Pages 2 0 R/AcroForm<</Fields[4 0 R]>>>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
            $"<</Type/Page/Parent 2 0 R/MediaBox[0 0 420 595]/CropBox[10 20 410 585]/Rotate {rotation}/Annots[4 0 R]>>",
            "<</Type/Annot/Subtype/Widget/FT/Tx/T(box)/Rect[100 300 140 450]/P 3 0 R/AP<</N 5 0 R>>>>",
            "<</Type/XObject/Subtype/Form/BBox[0 0 40 150]/Length 19>>stream\n0 g 0 0 40 150 re f\nendstream");

        var field = new DocumentParser().GetFormFields(new MemoryStream(pdf), new DocumentParsionOptions()).Fields.Single();

        using var shown = TestPdfs.Render(pdf);
        // Collects every dark pixel of the poppler rendering, so the field's drawn box can be
        // measured.
        var black = Enumerable.Range(0, shown.Width).SelectMany(x => Enumerable.Range(0, shown.Height).Where(y => shown.GetPixel(x, y).R < 128).Select(y => (x, y))).ToList();
        var (left, top) = (black.Min(p => p.x), black.Min(p => p.y));
        // The width and height add 1 because the max pixel is inclusive, e.g. columns 90 to 129
        // give 40.
        var drawn = new[] { left, top, black.Max(p => p.x) + 1 - left, black.Max(p => p.y) + 1 - top };
        // Multiplying by 0.72 turns the parser's 100/72 units back into points, which are pixels
        // at 72 dpi. With no rotation: left 100-10 = 90, top 585-450 = 135, width 40, height 150.
        Assert.Equal(drawn, new[] { field.Left, field.Top, field.Width, field.Height }.Select(v => (int)Math.Round(v * 0.72)));
    }

    // Radio kids whose on-states are indexes take their text from the group's /Opt.
    [Fact]
    public void DocumentParserReadsRadioButtonTextFromOpt()
    {
        // Widget template: {0} and {1} are its x range and {2} is its on-state name, here an
        // index, not a label; both kids start in the Off state.
        var kid = "<</Type/Annot/Subtype/Widget/Parent 4 0 R/P 3 0 R/Rect[{0} 700 {1} 720]/AS/Off/AP<</N<</{2} 7 0 R/Off 7 0 R>>>>>>";
        var pdf = TestPdfs.FromObjects("<</Type/Catalog/Pages 2 0 R/AcroForm<</Fields[4 0 R]>>>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
            "<</Type/Page/Parent 2 0 R/MediaBox[0 0 595 842]/Annots[5 0 R 6 0 R]>>", "<</FT/Btn/Ff 49152/T(size)/Opt[(Small)(Large)]/Kids[5 0 R 6 0 R]>>",
            string.Format(kid, 50, 70, 0), string.Format(kid, 100, 120, 1), "<</Type/XObject/Subtype/Form/BBox[0 0 20 20]/Length 0>>stream\n\nendstream");

        var fields = new DocumentParser().GetFormFields(new MemoryStream(pdf), new DocumentParsionOptions()).Fields;

        // On-states 0 and 1 are looked up in the group's /Opt, giving Small and Large instead of
        // the index names.
        Assert.Equal(["Small", "Large"], fields.Cast<PdfFormFieldRadioButton>().Select(f => f.Value));
    }

    [Fact]
    public void DocumentUtilitiesListFlattenAndReadText()
    {
        // SaveToFile writes to this path, and the document is then reopened from the path rather
        // than from bytes.
        var path = Path.GetTempFileName();
        var m = new FormFieldManager(TestPdfs.Simple(2));
        m.AddTextField(new NewTextBox { Id = "name", PageNumber = 1, Rect = new Rect(50, 600, 250, 620), Text = "John Smith" });
        m.AddTextAnnotation("Second note", 2, 12, new Rect(50, 500, 300, 540));
        m.SaveToFile(path);

        var doc = utilities.GetPdfDocument(path);
        Assert.Contains("Second note", utilities.GetDocumentContentAsText(doc));
        Assert.Equal(["name"], utilities.GetFieldNames(doc));
        Assert.True(utilities.IsSigningAllowed(doc));
        Assert.False(utilities.HasSignatures(doc));
        Assert.Empty(utilities.GetSignedSignatureFields(doc));
        Assert.False(utilities.IsDocumentCertified(doc));
        // An empty /Perms/DocMDP dictionary is not enough for the document to count as certified.
        doc.GetRoot().PutDict("Perms").PutDict("DocMDP");
        Assert.False(utilities.IsDocumentCertified(doc));
        // With no locking signature, the method returns an empty string rather than null.
        Assert.Equal("", utilities.GetDocumentLockedSignatureField(doc));
        // PDF date format: D, then 14 digits for year to second, then the UTC offset written as
        // +HH'mm'.
        Assert.Matches(@"^D:\d{14}[+-]\d\d'\d\d'$", utilities.GetFormattedDateTimeStringToEmbed(DateTime.UtcNow));

        // After flattening, the field and annotation text must survive as page content while the
        // AcroForm and every annotation are removed.
        utilities.Flatten(doc);
        var flat = utilities.GetPdfDocument(utilities.Save(doc));
        Assert.Empty(utilities.GetFieldNames(flat));
        Assert.Null(flat.GetAcroForm());
        Assert.Equal((0, 0), (flat.GetPage(1).GetNumAnnots(), flat.GetPage(2).GetNumAnnots()));
        var text = utilities.GetDocumentContentAsText(flat);
        foreach (var s in new[] { "Page 1", "John Smith", "Page 2", "Second note" }) Assert.Contains(s, text);
    }

    [Fact]
    public void GetDocumentContentAsTextReadsLinesAndPages()
    {
        var doc = new PDFDoc(new MemoryStream(TestPdfs.Text(["First line", "Second line"], ["Other page"])));

        // Lines on one page are joined by Environment.NewLine, while pages are joined with no
        // separator.
        Assert.Equal("First line" + Environment.NewLine + "Second line" + "Other page", utilities.GetDocumentContentAsText(doc));
    }
}
