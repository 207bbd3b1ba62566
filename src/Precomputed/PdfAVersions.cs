/*
 * PDF/A conformance choices; None is zero, so it is the default.
 */
namespace Ralnoria.Pal.Precomputed;

/// <summary>
/// Supported PDF/A versions
/// </summary>
public enum PdfAVersions
{
    None = 0,
    Version1 = 1,
    Version2 = 2
}
