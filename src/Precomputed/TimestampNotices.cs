namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Timestamp errors. This will tell you if time stamping succeeded or failed and why
    /// </summary>
    public enum TimestampErrors
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Server set testing time (tinme is in the past)
        /// </summary>
        TestServerTime = 1,

        /// <summary>
        /// Integrity check of timestamped content failed
        /// </summary>
        TimestampIntegrityFailed = 4,

        /// <summary>
        /// Timestamp time consistency failed
        /// </summary>
        TimeInconsistency = 5,

        /// <summary>
        /// Exceptional condition in timestamping logic
        /// </summary>
        TimeStampStatusInvalid = 6,

        /// <summary>
        /// Binding of timestamping and the content failed
        /// </summary>
        DocumentBindingFailed = 7,

        /// <summary>
        /// Timestamp certificate is invalid
        /// </summary>
        TimestampCertInvalid = 8,

        /// <summary>
        /// Timestamp certificate is missing Time Accuracy Certification (TAC)
        /// </summary>
        TimestampTSMC_TACMissing = 9,

        /// <summary>
        /// Time Accuracy Certification (TAC) is missing and is required -> invalid certificate
        /// </summary>
        TimestampTSMC_TACCertificateInvalid = 10,

        /// <summary>
        /// Time Accuracy Certification (TAC) is invalid
        /// </summary>
        TimestampTSMC_TACTimeInvalidToTSTime = 11,

        /// <summary>
        /// Time Accuracy Certification (TAC) certificate has expired
        /// </summary>
        TimestampTSMC_TACCertificateExprired = 12,
    }

    /// <summary>
    /// Timestamp notices
    /// </summary>
    public enum TimestampNotices
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Timestamp certificate is unknown
        /// </summary>
        TimestampCertUnknown = 1,

        /// <summary>
        /// No timestamp is available
        /// </summary>
        NoTimestampAvailable = 2,
    }
}
