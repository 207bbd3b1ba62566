/*
 * Tests for drawing and rendering. Text blocks, images and lines are drawn onto pages through the
 * ElementWriter and ElementBuilder pair, watermarks are stamped on every page, and page images are
 * generated at a chosen DPI. Results are read back with PdfPig for letter and image positions and
 * with TestPdfs.Render for pixel colours, so each assertion checks the actual page content rather
 * than the drawing objects' own state.
 */
using System.Drawing;
using pdftron.PDF;
using pdftron.SDF;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Writer;
using Xunit;
using PigPageSize = UglyToad.PdfPig.Content.PageSize;

namespace Ralnoria.Pal.Tests;

public class DrawingTests
{
    [Fact]
    public void TextImageAndLineElementsDrawOnThePage()
    {
        var doc = new PDFDoc(new MemoryStream(TestPdfs.Simple()));
        var page = doc.GetPage(1);
        using var writer = new ElementWriter();
        using var builder = new ElementBuilder();
        using var fonts = new FontManager(doc, "Arial");
        const string text = "Signed-by:john.doe@example.com_on_the-first-day-of-the-month";
        // The test expects lines to end at x 200, the left edge 150 plus the width 50. That narrow
        // width forces many lines, and because the text has no spaces the breaks must fall inside
        // it.
        var block = new TextBlockElement(fonts, text, 150, 50, 600) { Bold = true, FontSize = 12, Alignment = TextHorizontalAlignment.Right };
        var size = block.DrawToPage(doc, page, writer, builder);
        using var blue = TestPdfs.Solid(Color.Blue);
        // The read-back box is left 300, bottom 350, width 100, height 50, so the test expects 300
        // as the left edge and 400 as the top edge, with the 50-point height reaching down to 350.
        new ImageElement(blue, 100, 50, 300, 400, 1).DrawToPage(doc, page, writer, builder);
        // The refused element's finalizer still runs and must not end the process.
        Assert.Throws<ArgumentNullException>(() => new ImageElement(null, 1, 1, 0, 0, 1));
        // Forcing a collection and waiting for finalizers makes the refused element's finalizer
        // run now, inside the test, rather than at some later point.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        new LineElement(200, 4, 50, 300) { Color = Color.Red }.DrawToPage(doc, page, writer, builder);
        var pdf = doc.Save(SDFDoc.SaveOptions.e_incremental);

        using var read = PdfDocument.Open(pdf);
        // Keeping only the bold letters and grouping them by baseline Y from top to bottom gives
        // one group per drawn line.
        var lines = read.GetPage(1).Letters.Where(l => l.FontName.Contains("LiberationSans-Bold"))
            .GroupBy(l => l.StartBaseLine.Y).OrderByDescending(g => g.Key).ToList();
        // Joined back together, the letters must equal the input exactly, so wrapping neither
        // drops nor inserts characters.
        Assert.Equal(text, string.Concat(lines.SelectMany(g => g).Select(l => l.Value)));
        Assert.True(lines.Count > 2);
        Assert.Equal(block.NumberOfCalculatedLines, lines.Count);
        Assert.All(lines, g => Assert.Equal(200, g.Last().EndBaseLine.X, 3));
        Assert.Equal(lines.Max(g => g.Last().EndBaseLine.X - g.First().StartBaseLine.X), size.Width, 3);
        // Each line takes 14 points at font size 12. For example, 5 lines give a height of 70 and
        // a bottom Y of 530 below the top of 600.
        Assert.Equal((600 - lines.Count * 14d, lines.Count * 14d), (size.Y, size.Height));
        // The first baseline sits one font size, 12 points, below the block's top.
        Assert.Equal(600 - 12, lines[0].Key, 3);
        var image = Assert.Single(read.GetPage(1).GetImages()).BoundingBox;
        Assert.Equal((300d, 350d, 100d, 50d), (image.Left, image.Bottom, image.Width, image.Height));
        using var shown = TestPdfs.Render(pdf);
        // Bitmap rows count down from the top while PDF coordinates count up from the bottom,
        // hence Height minus the Y value.
        Assert.Equal(Color.Red.ToArgb(), shown.GetPixel(150, shown.Height - 302).ToArgb());
        Assert.Equal(Color.Blue.ToArgb(), shown.GetPixel(350, shown.Height - 375).ToArgb());
    }

    // Spaces are break points: every line ends at a word's end.
    [Fact]
    public void TextBlockWrapsBetweenWords()
    {
        var doc = new PDFDoc(new MemoryStream(TestPdfs.Simple()));
        using var writer = new ElementWriter();
        using var builder = new ElementBuilder();
        using var fonts = new FontManager(doc, "Arial");
        const string text = "The quick brown fox jumps over the lazy dog while the text wraps inside its block and every word arrives in order.";
        var block = new TextBlockElement(fonts, text, 220, 50, 760) { FontSize = 11 };
        block.DrawToPage(doc, doc.GetPage(1), writer, builder);

        // Lines starting with "Page" are dropped so that only the block's words are compared.
        var shown = TestPdfs.PdfToText(doc.Save(SDFDoc.SaveOptions.e_incremental)).Split('\n').Where(l => !l.StartsWith("Page")).ToList();
        Assert.True(block.NumberOfCalculatedLines > 2);
        // Comparing word sequences proves that the lines break only at spaces and keep every word
        // in order.
        Assert.Equal(text.Split(' '), string.Join(" ", shown).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }

    [Fact]
    public void WatermarkIsStampedOnEveryPageUnderTheText()
    {
        using var green = TestPdfs.Solid(Color.Green, 200, 100);
        using var manager = new WatermarkManager(TestPdfs.Simple(3));
        // The watermark is placed absolutely at 72, 36 and scaled to half the page width. As a
        // background it must be drawn before the page text, which the Do-before-Tj order check
        // below confirms.
        manager.AddImageWatermarkToPdf(new WatermarkSettings
        {
            Positioning = PdfWatermarkPosition.Absolute, XInPoints = 72, YInPoints = 36, SizeRelativeToPageSize = 0.5f,
            Opacity = 0.5f, IsBackground = true, IsVisibleOnPrint = false,
        }, green);
        var pdf = manager.Save();

        Assert.Equal(0, TestPdfs.Check(pdf));
        using var read = PdfDocument.Open(pdf);
        Assert.Equal(3, read.NumberOfPages);
        foreach (var page in read.GetPages())
        {
            var image = Assert.Single(page.GetImages()).BoundingBox;
            Assert.Equal(72, image.Left, 3);
            Assert.Equal(36, image.Bottom, 3);
            Assert.Equal(page.Width / 2, image.Width, 3);
            var ops = page.Operations.Select(o => o.Operator).ToList();
            Assert.True(ops.IndexOf("Do") < ops.IndexOf("Tj"));
        }
        using var shown = TestPdfs.Render(pdf, 2);
        var seen = shown.GetPixel(100, shown.Height - 50);
        // Color.Green is (0, 128, 0), and at opacity 0.5 over white it blends to roughly (127,
        // 191, 127), which is what the R and G ranges accept.
        Assert.True(seen.R is > 100 and < 160 && seen.G > 170, seen.ToString());
    }

    [Fact]
    public void PageImagesAreRenderedAtTheDpiAndRegenerated()
    {
        var builder = new PdfDocumentBuilder();
        builder.AddPage(PigPageSize.Letter);
        builder.AddPage(PigPageSize.Letter);
        // Both pages are Letter, 612 x 792 points, and page 2 is rotated a quarter turn.
        var pdf = TestPdfs.Qpdf(builder.Build(), "--rotate=+90:2");
        var folder = Directory.CreateTempSubdirectory().FullName + "/";
        var generator = new PdfImageGenerator { ImageFormat = "png", FullDpi = 50 };
        var raised = new List<string>();
        generator.ImageGenerated += raised.Add;

        var images = generator.GenerateImages(new MemoryStream(pdf), folder);

        Assert.Equal(images.Select(i => i.Path), raised);
        // At 50 DPI a page renders at 612 * 50 / 72 = 425 by 792 * 50 / 72 = 550 pixels, and the
        // rotated page 2 swaps these to 550 x 425.
        Assert.Equal(new[] { new Size(425, 550), new Size(550, 425) }, images.Select(i => i.Size));
        foreach (var image in images)
        {
            using var file = new Bitmap(image.Path);
            Assert.Equal(image.Size, file.Size);
        }

        raised.Clear();
        generator.ImageFormat = "jpg";
        // This writes page 2 over the first image's path, so a file path need not match the page
        // it was first generated from.
        generator.RegenerateSingleImage(new MemoryStream(pdf), 2, images[0].Path);
        generator.RegenerateMultipleImages(new MemoryStream(pdf), [1, 2], [images[1].Path, images[0].Path]);

        // ImageGenerated fires once for each image written, in order: once for the single
        // regeneration and then once per pair in the multiple call.
        Assert.Equal([images[0].Path, images[1].Path, images[0].Path], raised);
        using var regenerated = new Bitmap(images[1].Path);
        // images[1] now holds page 1 again, so it is upright at 425 x 550.
        Assert.Equal(new Size(425, 550), regenerated.Size);
        // Read little-endian, the bytes FF D8 give 0xD8FF, the JPEG start marker, which shows that
        // the format switch took effect whatever the file path is called.
        Assert.Equal(0xD8FF, BitConverter.ToUInt16(File.ReadAllBytes(images[1].Path), 0));
    }
}
