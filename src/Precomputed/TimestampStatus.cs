/*
 * Timestamp status; its default value, zero, is TrustedTime rather than Unknown.
 */
namespace Ralnoria.Pal.Precomputed;

public enum TimestampStatus
{
    TrustedTime,
    Unknown
}
