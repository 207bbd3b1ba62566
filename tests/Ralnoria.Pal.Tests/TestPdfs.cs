using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;
using Xunit;

namespace Ralnoria.Pal.Tests;

// Test inputs and checks: small PDFs made with PdfPig or by hand, images, and qpdf and poppler run on them.
public static class TestPdfs
{
    // A4 pages, each with one line of text ("Page 1", ...).
    public static byte[] Simple(int pages = 1) => Text(Enumerable.Range(1, pages).Select(i => new[] { "Page " + i }).ToArray());

    // One A4 page per string array, one line of 10 pt Helvetica per string from the top down.
    public static byte[] Text(params string[][] pages)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        foreach (var lines in pages)
        {
            var page = builder.AddPage(PageSize.A4);
            for (var i = 0; i < lines.Length; i++) page.AddText(lines[i], 10, new PdfPoint(40, 780 - 30 * i), font);
        }
        return builder.Build();
    }

    // A PDF whose objects 1, 2, ... have the given bodies; object 1 is the catalog.
    public static byte[] FromObjects(params string[] bodies)
    {
        var sb = new StringBuilder("%PDF-1.7\n");
        var offsets = new List<int>();
        for (var i = 0; i < bodies.Length; i++)
        {
            offsets.Add(sb.Length);
            sb.Append($"{i + 1} 0 obj\n{bodies[i]}\nendobj\n");
        }
        var xref = sb.Length;
        sb.Append($"xref\n0 {bodies.Length + 1}\n0000000000 65535 f\r\n");
        foreach (var o in offsets) sb.Append($"{o:D10} 00000 n\r\n");
        sb.Append($"trailer\n<< /Size {bodies.Length + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Encoding.Latin1.GetBytes(sb.ToString());
    }

    // A bitmap of one colour, and the same as PNG bytes.
    public static Bitmap Solid(Color color, int width = 40, int height = 20)
    {
        var bitmap = new Bitmap(width, height);
        using var g = Graphics.FromImage(bitmap);
        g.Clear(color);
        return bitmap;
    }

    public static byte[] Png(Color color, int width = 40, int height = 20)
    {
        using var bitmap = Solid(color, width, height);
        using var ms = new MemoryStream();
        bitmap.Save(ms, ImageFormat.Png);
        return ms.ToArray();
    }

    public static string Temp(byte[] bytes)
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, bytes);
        return path;
    }

    // Runs qpdf on the input with the given options and returns the file it writes.
    public static byte[] Qpdf(byte[] input, params string[] options)
    {
        var output = Path.GetTempFileName();
        Run("qpdf", [.. options, Temp(input), output]);
        return File.ReadAllBytes(output);
    }

    // qpdf --check's exit code: 0 when the file has neither errors nor warnings.
    public static int Check(byte[] pdf) => Run("qpdf", "--check", Temp(pdf)).ExitCode;

    // pdfsig (without certificate checks) reports count valid signatures, the last over the whole file.
    public static void AssertSigned(byte[] pdf, int count)
    {
        var report = Run("pdfsig", "-nocert", Temp(pdf)).Output;
        Assert.Equal(count, Regex.Matches(report, "Signature is Valid").Count);
        Assert.Contains("Total document signed", report);
    }

    public static string PdfToText(byte[] pdf) => Run("pdftotext", Temp(pdf), "-").Output;

    // The page's crop box drawn by poppler at 72 dpi, one pixel a point, y from the top.
    public static Bitmap Render(byte[] pdf, int page = 1)
    {
        var path = Temp(pdf);
        Run("pdftoppm", "-png", "-cropbox", "-r", "72", "-f", $"{page}", "-l", $"{page}", "-singlefile", path, path);
        return new Bitmap(path + ".png");
    }

    private static (int ExitCode, string Output) Run(string tool, params string[] args)
    {
        using var p = Process.Start(new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        _ = p.StandardError.ReadToEndAsync();
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        return (p.ExitCode, output);
    }
}
