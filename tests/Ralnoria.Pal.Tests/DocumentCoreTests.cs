/*
 * Tests for the core document layer: incremental saving keeps earlier bytes as an unchanged
 * prefix, object-stream files load and save, a wrong startxref offset is repaired on load and
 * written correctly on save, and page sizes follow inherited rotation and crop boxes. Each test
 * builds a PDF with the TestPdfs helpers, goes through DocumentUtilities, FormFieldManager or
 * PdfImageGenerator, and reloads or checks the output, with TestPdfs.Check expected to return 0.
 */
using System.Text;
using Xunit;

namespace Ralnoria.Pal.Tests;

public class DocumentCoreTests
{
    private readonly DocumentUtilities utilities = new DocumentUtilities();

    [Fact]
    public void SaveAppendsChangesAfterTheOriginalBytes()
    {
        var original = TestPdfs.Simple();
        var doc = utilities.GetPdfDocument(TestPdfs.Temp(original));
        doc.GetRoot().PutString("First", "one");
        // This save becomes the base for the second one, which goes through FormFieldManager
        // instead of DocumentUtilities.
        var saved = utilities.Save(doc);

        var manager = new FormFieldManager(saved);
        manager.PdfDocument.GetRoot().PutString("Second", "two");
        var again = manager.Save();

        // The prefix checks prove that each save appends after the previous bytes rather than
        // rewriting the file.
        Assert.True(saved.AsSpan().StartsWith(original));
        Assert.True(again.AsSpan().StartsWith(saved));
        Assert.Equal(0, TestPdfs.Check(again));
        var root = utilities.GetPdfDocument(again).GetRoot();
        Assert.Equal("one", root.FindObj("First").GetAsPDFText());
        Assert.Equal("two", root.FindObj("Second").GetAsPDFText());
    }

    [Fact]
    public void ObjectStreamsLoadAndSaveIncrementally()
    {
        // Generating object streams means the loader must resolve objects stored compressed inside
        // /ObjStm streams, not only plain indirect objects.
        var original = TestPdfs.Qpdf(TestPdfs.Simple(2), "--object-streams=generate");
        var doc = utilities.GetPdfDocument(original);

        Assert.Contains("/ObjStm", Encoding.Latin1.GetString(original));
        Assert.Equal(2, doc.GetPageCount());
        Assert.Equal(842, doc.GetPage(2).GetMediaBox().Height());
        Assert.Equal("Catalog", doc.GetRoot().FindObj("Type").GetName());
        doc.GetRoot().PutString("Changed", "yes");
        var saved = utilities.Save(doc);

        Assert.True(saved.AsSpan().StartsWith(original));
        Assert.Equal(0, TestPdfs.Check(saved));
        Assert.Equal("yes", utilities.GetPdfDocument(saved).GetRoot().FindObj("Changed").GetAsPDFText());
    }

    [Fact]
    public void WrongStartxrefIsRepairedAndRewritten()
    {
        var text = Encoding.Latin1.GetString(TestPdfs.Simple(2));
        var at = text.LastIndexOf("startxref");
        // Everything from the last startxref on is replaced by an offset of 17, which the test
        // expects not to point at the cross-reference data, so loading must fall back to repair.
        var broken = Encoding.Latin1.GetBytes(text[..at] + "startxref\n17\n%%EOF\n");
        var doc = utilities.GetPdfDocument(broken);

        Assert.True(doc.HasRepairedXRef());
        var saved = utilities.Save(doc);

        Assert.Equal(0, TestPdfs.Check(saved));
        var reloaded = utilities.GetPdfDocument(saved);
        // A clean reload shows that the save wrote a valid cross-reference section instead of
        // carrying the broken offset forward.
        Assert.False(reloaded.HasRepairedXRef());
        Assert.Equal(2, reloaded.GetPageCount());
    }

    [Fact]
    public void PageSizesFollowInheritedRotationAndCropBox()
    {
        var pdf = TestPdfs.FromObjects(
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R 4 0 R] /Count 2 /MediaBox [0 0 600 800] /Rotate 90 >>",
            "<< /Type /Page /Parent 2 0 R /CropBox [20 30 420 730] >>",
            "<< /Type /Page /Parent 2 0 R /Rotate -180 /MediaBox [0 0 300 500] >>");

        var sizes = new PdfImageGenerator().GetPageSizes(new MemoryStream(pdf));

        // Page 1 inherits Rotate 90 from its parent, and its crop box is 400 wide (420 - 20) and
        // 700 tall (730 - 30); the rotated page size swaps these to 700 x 400, while the crop box
        // size stays unrotated.
        Assert.Equal(90, sizes[0].PageRotationInDegrees);
        Assert.Equal(new SizeX(700, 400), sizes[0].PageSizeInPoints);
        Assert.Equal(new SizeX(400, 700), sizes[0].CropBoxSizeInPoints);
        // Rotate -180 comes back as 180, and page 2's own 300 x 500 media box is kept unswapped
        // because a half turn does not exchange width and height.
        Assert.Equal(180, sizes[1].PageRotationInDegrees);
        Assert.Equal(new SizeX(300, 500), sizes[1].PageSizeInPoints);
    }
}
