using System.Diagnostics;
using System.Text;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Fonts.Standard14Fonts;
using UglyToad.PdfPig.Writer;

namespace Ralnoria.Pal.Tests;

// Test inputs: small PDFs made with PdfPig or by hand, and qpdf run on them.
public static class TestPdfs
{
    // A4 pages, each with one line of text ("Page 1", ...).
    public static byte[] Simple(int pages = 1)
    {
        var builder = new PdfDocumentBuilder();
        var font = builder.AddStandard14Font(Standard14Font.Helvetica);
        for (var i = 1; i <= pages; i++) builder.AddPage(PageSize.A4).AddText("Page " + i, 12, new PdfPoint(50, 700), font);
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

    // Runs qpdf on the input with the given options and returns the file it writes.
    public static byte[] Qpdf(byte[] input, params string[] options)
    {
        var (inPath, outPath) = (Path.GetTempFileName(), Path.GetTempFileName());
        File.WriteAllBytes(inPath, input);
        Run("qpdf", [.. options, inPath, outPath]);
        return File.ReadAllBytes(outPath);
    }

    // qpdf --check's exit code: 0 when the file has neither errors nor warnings.
    public static int Check(byte[] pdf)
    {
        var path = Path.GetTempFileName();
        File.WriteAllBytes(path, pdf);
        return Run("qpdf", "--check", path);
    }

    private static int Run(string tool, params string[] args)
    {
        using var p = Process.Start(new ProcessStartInfo(tool, args) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        p.StandardOutput.ReadToEnd();
        p.StandardError.ReadToEnd();
        p.WaitForExit();
        return p.ExitCode;
    }
}
