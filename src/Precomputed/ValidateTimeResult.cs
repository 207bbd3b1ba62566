/*
 * Carries the outcome of checking a signing time: the UTC time, a trust status, and either an
 * error code or a notice. Each constructor sets whichever of ErrorCode and Notice it is not given
 * to None, so a freshly built result never holds both. Every property stays settable afterwards,
 * so callers can add the certificate, cause or timestamp details later.
 */
namespace Ralnoria.Pal.Precomputed
{
    using System;
    using System.Security.Cryptography.X509Certificates;
    public class ValidateTimeResult
    {
        /// <summary>
        /// Error path: Notice is forced to None, so a notice must be assigned separately if one is
        /// also needed.
        /// </summary>
        public ValidateTimeResult(DateTime validatedTimeInUtc, TimestampStatus timeTrustStatus, TimestampErrors errorCode)
        {
            this.Notice = TimestampNotices.None;
            this.ValidatedTimeInUtc = validatedTimeInUtc;
            this.TimeTrustStatus = timeTrustStatus;
            this.ErrorCode = errorCode;
        }

        /// <summary>
        /// Notice path: ErrorCode is forced to None.
        /// </summary>
        public ValidateTimeResult(DateTime validatedTimeInUtc, TimestampStatus timeTrustStatus, TimestampNotices notice)
        {
            this.ErrorCode = TimestampErrors.None;
            this.ValidatedTimeInUtc = validatedTimeInUtc;
            this.TimeTrustStatus = timeTrustStatus;
            this.Notice = notice;
        }

        /// <summary>
        /// Plain success path: both ErrorCode and Notice are None.
        /// </summary>
        public ValidateTimeResult(DateTime validatedTimeInUtc, TimestampStatus timeTrustStatus)
        {
            this.Notice = TimestampNotices.None;
            this.ErrorCode = TimestampErrors.None;
            this.ValidatedTimeInUtc = validatedTimeInUtc;
            this.TimeTrustStatus = timeTrustStatus;
        }

        /// <summary>
        /// ValidatedTimeInUtc keeps the DateTime default, DateTime.MinValue, and the status is
        /// Unknown until set.
        /// </summary>
        public ValidateTimeResult()
        {
            this.TimeTrustStatus = TimestampStatus.Unknown;
            this.Notice = TimestampNotices.None;
            this.ErrorCode = TimestampErrors.None;
        }



        public string CertificateProvider { get; set; }

        //
        // Summary:
        //     Return the cause of the exception (if there is one).
        public Exception ErrorCause { get; set; }

        //
        // Summary:
        //     Gets the error code.
        public TimestampErrors ErrorCode { get; set; }

        //
        // Summary:
        //     Gets the notices.
        public TimestampNotices Notice { get; set; }


        /// <summary>
        /// No constructor sets this, so it is null until assigned.
        /// </summary>
        public X509Certificate2 TimeServerSigningCertificate { get; set; }

        //
        // Summary:
        //     Gets the time trust status.
        public TimestampStatus TimeTrustStatus { get; set; }

        //
        // Summary:
        //     Gets the timestamp information.
        public TimeStampInformation TimestampInformation { get; set; }

        //
        // Summary:
        //     Returns the validated local time
        public string ValidatedLocalTime { get; set; }

        //
        // Summary:
        //     Returns the validated time .
        public DateTime ValidatedTimeInUtc { get; set; }
    }
}
