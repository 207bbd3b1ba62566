namespace Ralnoria.Pal.Precomputed;

/// <summary>
/// OCSP status
/// </summary>
public enum CertificateStatus
{
    /// <summary>
    /// Certificate is valid
    /// </summary>
    Good = 0,

    /// <summary>
    /// Certificate status is revoked
    /// </summary>
    Revoked = 1,

    /// <summary>
    /// OCSP status is unknown
    /// </summary>
    Unknown = 2,
}
