/*
 * Defines data holders for a staged signature process (configuration, a serializable CMS result,
 * hash and CMS finalization inputs, timestamp settings and details) plus a double-precision size
 * value and a timestamp validator. TimeStampValidator holds the logic. It parses timestamp
 * responses or bare tokens with BouncyCastle, compares the stamped message imprint with a caller's
 * hash, checks the PKI status, finds the token's signing certificate and verifies the token
 * signature against it. It can also check an embedded attribute certificate against a separately
 * supplied certificate. Its checks run in a fixed order and stop at the first failure, mostly
 * recording the outcome in a ValidateTimeResult while null or unparsable input throws.
 */
namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Settings bag with no logic: every property reads or writes its field directly. Nothing is
    /// checked or defaulted beyond the field defaults, which are false for the three flags and null
    /// for the image, field name and timestamp settings.
    /// </summary>
    public class SignatureProcessConfiguration
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.SignatureDictionaryExtraInformations signatureInformation;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[]? signatureImage;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? existingSignatureFieldName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.Precomputed.SignatureLocation signatureLocation;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool pdfACompliantSignature;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool padesPart4CompliantSignature;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.Precomputed.SignatureTimestampConfiguration? signatureTimestampConfiguration;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool lockDocumentWithSignature;
        public SignatureProcessConfiguration()
        {
        }
        public Ralnoria.Pal.SignatureDictionaryExtraInformations SignatureInformation
        {
            get
            {
                return signatureInformation;
            }
            set
            {
                signatureInformation = value;
            }
        }
        public byte[]? SignatureImage
        {
            get
            {
                return signatureImage;
            }
            set
            {
                signatureImage = value;
            }
        }
        public string? ExistingSignatureFieldName
        {
            get
            {
                return existingSignatureFieldName;
            }
            set
            {
                existingSignatureFieldName = value;
            }
        }
        public Ralnoria.Pal.Precomputed.SignatureLocation SignatureLocation
        {
            get
            {
                return signatureLocation;
            }
            set
            {
                signatureLocation = value;
            }
        }
        public bool PdfACompliantSignature
        {
            get
            {
                return pdfACompliantSignature;
            }
            set
            {
                pdfACompliantSignature = value;
            }
        }
        public bool PadesPart4CompliantSignature
        {
            get
            {
                return padesPart4CompliantSignature;
            }
            set
            {
                padesPart4CompliantSignature = value;
            }
        }
        public Ralnoria.Pal.Precomputed.SignatureTimestampConfiguration? SignatureTimestampConfiguration
        {
            get
            {
                return signatureTimestampConfiguration;
            }
            set
            {
                signatureTimestampConfiguration = value;
            }
        }
        public bool LockDocumentWithSignature
        {
            get
            {
                return lockDocumentWithSignature;
            }
            set
            {
                lockDocumentWithSignature = value;
            }
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Adds one byte array to the serialization data it derives from. It takes part in runtime
    /// serialization through a SerializationInfo constructor and an AddObjectData override that use
    /// the same key.
    /// </summary>
    public class SignatureProcessedResultCms : Ralnoria.Pal.Precomputed.DynamicSignatureSerializationData
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] data;
        public SignatureProcessedResultCms()
        {
        }
        /// <summary>
        /// The base receives the other object; Data is not set here and stays null until assigned.
        /// </summary>
        public SignatureProcessedResultCms(Ralnoria.Pal.Precomputed.DynamicSignatureSerializationData signatureSerializationData)
            : base(signatureSerializationData)
        {
        }
        /// <summary>
        /// The base reads its own values first, then Data is read under the cached key.
        /// SerializationInfo.GetValue throws when that key is absent.
        /// </summary>
        public SignatureProcessedResultCms(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
            Data = (byte[])info.GetValue(StringCache.fx(914043506), typeof(byte[]));
        }
        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
        /// <summary>
        /// Writes Data under the same cached key the serialization constructor reads, so changing
        /// one without the other breaks round trips. A null Data is written as null, and the cast
        /// on read then gives null back.
        /// </summary>
        protected override void AddObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue(StringCache.fx(914043506), Data);
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Carries a CMS blob next to the hash-stage data it derives from. The constructor only
    /// forwards to the base, so Cms stays null until the caller sets it.
    /// </summary>
    public class SignatureResultFinalizationConfigurationCms : Ralnoria.Pal.Precomputed.DynamicSignatureProcessedResultHash
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] cms;
        public SignatureResultFinalizationConfigurationCms(Ralnoria.Pal.Precomputed.DynamicSignatureSerializationData signaturePreparationResult) : base(signaturePreparationResult)
        {
        }
        public byte[] Cms
        {
            get
            {
                return cms;
            }
            set
            {
                cms = value;
            }
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Carries a signature value next to the hash-stage data it derives from.
    /// </summary>
    public class SignatureResultFinalizationConfigurationHash : Ralnoria.Pal.Precomputed.DynamicSignatureProcessedResultHash
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] signature;
        /// <summary>
        /// The argument goes to the base as serialization data through an explicit cast. The six
        /// hash-stage properties are then assigned from the same object one by one, and Signature
        /// is left unset.
        /// </summary>
        public SignatureResultFinalizationConfigurationHash(Ralnoria.Pal.Precomputed.DynamicSignatureProcessedResultHash signatureComputeResultComputeHash) : base((Ralnoria.Pal.Precomputed.DynamicSignatureSerializationData)signatureComputeResultComputeHash)
        {
            Hash = signatureComputeResultComputeHash.Hash;
            PreparedCms = signatureComputeResultComputeHash.PreparedCms;
            HashAlgorithm = signatureComputeResultComputeHash.HashAlgorithm;
            SigningCertificate = signatureComputeResultComputeHash.SigningCertificate;
            CertificateChain = signatureComputeResultComputeHash.CertificateChain;
            PreparedDocument = signatureComputeResultComputeHash.PreparedDocument;
        }
        /// <summary>
        /// Null until assigned; the constructor never sets it.
        /// </summary>
        public byte[]? Signature
        {
            get
            {
                return signature;
            }
            set
            {
                signature = value;
            }
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Settings bag pairing a timestamp requester with a digest algorithm. The requester may stay
    /// null, and HashAlgorithm holds the enum's zero value until set.
    /// </summary>
    public class SignatureTimestampConfiguration
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.Precomputed.BaseTimestampRequester? timestampRequester;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Ralnoria.Pal.Precomputed.Digest.DigestAlgorithms hashAlgorithm;
        public SignatureTimestampConfiguration()
        {
        }
        public Ralnoria.Pal.Precomputed.BaseTimestampRequester? TimestampRequester
        {
            get
            {
                return timestampRequester;
            }
            set
            {
                timestampRequester = value;
            }
        }
        public Ralnoria.Pal.Precomputed.Digest.DigestAlgorithms HashAlgorithm
        {
            get
            {
                return hashAlgorithm;
            }
            set
            {
                hashAlgorithm = value;
            }
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Mutable pair of doubles with exact component-wise equality and unclamped arithmetic.
    /// </summary>
    [System.Serializable]
    public struct SizeD
    {
        /// <summary>
        /// Copies both components of another size; plain struct assignment would give the same
        /// result.
        /// </summary>
        public SizeD(Ralnoria.Pal.Precomputed.SizeD size)
            : this()
        {
            Width = size.Width;
            Height = size.Height;
        }
        /// <summary>
        /// Maps X to Width and Y to Height. The explicit cast to PointD below maps them back, so a
        /// round trip keeps both values.
        /// </summary>
        public SizeD(Ralnoria.Pal.Precomputed.PointD pt)
            : this()
        {
            Width = pt.X;
            Height = pt.Y;
        }
        public SizeD(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }
        /// <summary>
        /// Same value as default(SizeD).
        /// </summary>
        public static readonly Ralnoria.Pal.Precomputed.SizeD Empty = new Ralnoria.Pal.Precomputed.SizeD(0.0, 0.0);
        /// <summary>
        /// True only when both components compare equal to 0.0. A size of (0, 5) or (1e-300, 0) is
        /// not empty, while -0.0 counts because it equals 0.0.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public bool IsEmpty
        {
            get
            {
                return Width == 0.0 && Height == 0.0;
            }
        }
        /// <summary>
        /// Auto-properties make the struct mutable. A SizeD returned from a property must be copied
        /// to a local before Width or Height can be changed.
        /// </summary>
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Component-wise: (3, 4) + (1, 2) gives (4, 6).
        /// </summary>
        public static Ralnoria.Pal.Precomputed.SizeD operator +(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return Add(sz1, sz2);
        }
        /// <summary>
        /// Component-wise and unclamped: (1, 2) - (3, 4) gives (-2, -2).
        /// </summary>
        public static Ralnoria.Pal.Precomputed.SizeD operator -(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return Subtract(sz1, sz2);
        }
        /// <summary>
        /// Exact floating-point comparison. Sizes built from 0.1 + 0.2 and from 0.3 differ, and a
        /// NaN component makes a size unequal even to itself.
        /// </summary>
        public static bool operator ==(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return sz1.Width == sz2.Width && sz1.Height == sz2.Height;
        }
        public static bool operator !=(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return !(sz1 == sz2);
        }
        /// <summary>
        /// Width becomes X and Height becomes Y; ToPointD relies on this cast.
        /// </summary>
        public static explicit operator Ralnoria.Pal.Precomputed.PointD(Ralnoria.Pal.Precomputed.SizeD size)
        {
            return new Ralnoria.Pal.Precomputed.PointD(size.Width, size.Height);
        }
        public static Ralnoria.Pal.Precomputed.SizeD Add(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return new Ralnoria.Pal.Precomputed.SizeD(sz1.Width + sz2.Width, sz1.Height + sz2.Height);
        }
        public static Ralnoria.Pal.Precomputed.SizeD Subtract(Ralnoria.Pal.Precomputed.SizeD sz1, Ralnoria.Pal.Precomputed.SizeD sz2)
        {
            return new Ralnoria.Pal.Precomputed.SizeD(sz1.Width - sz2.Width, sz1.Height - sz2.Height);
        }
        /// <summary>
        /// A boxed SizeD compares like ==. Any other type returns false, including a boxed PointD
        /// with the same numbers.
        /// </summary>
        public override bool Equals(object? obj)
        {
            bool result;
            if (!(obj is Ralnoria.Pal.Precomputed.SizeD))
            {
                result = false;
            }
            else
            {
                Ralnoria.Pal.Precomputed.SizeD other = (Ralnoria.Pal.Precomputed.SizeD)obj;
                result = other.Width == Width
                    && other.Height == Height
                    && other.GetType().Equals(GetType());
            }
            return result;
        }
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public Ralnoria.Pal.Precomputed.PointD ToPointD()
        {
            return (Ralnoria.Pal.Precomputed.PointD)this;
        }
        /// <summary>
        /// Components are formatted with the current culture, so 1.5 prints as 1,5 where the
        /// decimal separator is a comma. The fixed text around the numbers comes from the string
        /// cache.
        /// </summary>
        public override string ToString()
        {
            return StringCache.fx(914040054)
                + Width.ToString(System.Globalization.CultureInfo.CurrentCulture)
                + StringCache.fx(914040036)
                + Height.ToString(System.Globalization.CultureInfo.CurrentCulture)
                + StringCache.fx(914039128);
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Data holder for a stored timestamp token and its source. VerifyTimeStampToken fills it with
    /// the token bytes, the TSA name as server and the imprint algorithm OID.
    /// </summary>
    public class TimeStampInformation
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] asn1TimestampToken;
        /// <summary>
        /// False unless set.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool containsOcspData;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? hashAlgOid;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Xml.XmlNode? providerCertOcspResponse;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? providerName;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? timestampServer;
        public TimeStampInformation()
        {
        }
        /// <summary>
        /// Maps provider to ProviderName and serverAddress to TimestampServer; the token array is
        /// kept by reference.
        /// </summary>
        public TimeStampInformation(byte[] asn1TimestampToken, string? provider, string? serverAddress)
        {
            Asn1TimestampToken = asn1TimestampToken;
            ProviderName = provider;
            TimestampServer = serverAddress;
        }
        public byte[] Asn1TimestampToken
        {
            get
            {
                return asn1TimestampToken;
            }
            set
            {
                asn1TimestampToken = value;
            }
        }
        public bool ContainsOcspData
        {
            get
            {
                return containsOcspData;
            }
            set
            {
                containsOcspData = value;
            }
        }
        public string? HashAlgOid
        {
            get
            {
                return hashAlgOid;
            }
            set
            {
                hashAlgOid = value;
            }
        }
        public System.Xml.XmlNode? ProviderCertOcspResponse
        {
            get
            {
                return providerCertOcspResponse;
            }
            set
            {
                providerCertOcspResponse = value;
            }
        }
        public string? ProviderName
        {
            get
            {
                return providerName;
            }
            set
            {
                providerName = value;
            }
        }
        public string? TimestampServer
        {
            get
            {
                return timestampServer;
            }
            set
            {
                timestampServer = value;
            }
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Abstract holder for the outcome of a timestamp request. It declares no abstract members,
    /// only settable fields, so subclasses add whatever else they need.
    /// </summary>
    public abstract class TimeStampResponse
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.DateTime generatedTime;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private byte[] hashedMessage;
        /// <summary>
        /// Raw integer status, comparable with the PkiStatus values the validator treats as
        /// success.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private int status;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private string? statusString;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private System.Security.Cryptography.X509Certificates.X509Certificate2? timestampSigningCertificate;
        protected TimeStampResponse()
        {
        }
        /// <summary>
        /// Holds DateTime.MinValue until set.
        /// </summary>
        public System.DateTime GeneratedTime
        {
            get
            {
                return generatedTime;
            }
            set
            {
                generatedTime = value;
            }
        }
        public byte[] HashedMessage
        {
            get
            {
                return hashedMessage;
            }
            set
            {
                hashedMessage = value;
            }
        }
        public int Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
        public string? StatusString
        {
            get
            {
                return statusString;
            }
            set
            {
                statusString = value;
            }
        }
        public System.Security.Cryptography.X509Certificates.X509Certificate2? TimestampSigningCertificate
        {
            get
            {
                return timestampSigningCertificate;
            }
            set
            {
                timestampSigningCertificate = value;
            }
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Keeps no fields, so one instance can serve any number of calls. All parsing and checking
    /// state lives in locals and in the returned result.
    /// </summary>
    public class TimeStampValidator
    {
        public TimeStampValidator()
        {
        }
        /// <summary>
        /// Parses a full timestamp response and returns the OID of the digest used for its message
        /// imprint. A parse failure becomes ArgumentException with the library exception as inner.
        /// A parsed response without a token or token info becomes ArgumentNullException.
        /// </summary>
        public string GetHashAlgorithmOid(byte[] asn1TimestampResponseData)
        {
            Org.BouncyCastle.Tsp.TimeStampResponse? response;
            if (asn1TimestampResponseData == null)
            {
                throw new System.ArgumentNullException(StringCache.fx(914040020));
            }
            try
            {
                response = new Org.BouncyCastle.Tsp.TimeStampResponse(
                    asn1TimestampResponseData);
            }
            catch (System.Exception e)
            {
                throw new System.ArgumentException(StringCache.fx(914040031), StringCache.fx(914039841), e);
            }
            // A response can parse yet carry no token, so each level is checked before it is
            // dereferenced.
            if ((object?)response == null
                || (object?)response.TimeStampToken == null
                || (object?)response.TimeStampToken.TimeStampInfo == null)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914039852),
                    StringCache.fx(914040031));
            }
            return response.TimeStampToken.TimeStampInfo.MessageImprintAlgOid;
        }
        /// <summary>
        /// Does the same lookup as GetHashAlgorithmOid, but for a bare token instead of a full
        /// response.
        /// </summary>
        public string GetHashAlgorithmOidFromToken(byte[] asn1TimestampTokenData)
        {
            Org.BouncyCastle.Tsp.TimeStampToken? token;
            if (asn1TimestampTokenData == null)
            {
                throw new System.ArgumentNullException(StringCache.fx(914039831));
            }
            // The first attempt treats the bytes as inner content and wraps them in a ContentInfo
            // under a fixed type identifier. If that throws, the bytes are parsed whole as CMS
            // signed data. When both fail, the first attempt's exception becomes the inner
            // exception.
            try
            {
                token = new Org.BouncyCastle.Tsp.TimeStampToken(
                    new Org.BouncyCastle.Asn1.Cms.ContentInfo(
                        new Org.BouncyCastle.Asn1.DerObjectIdentifier(
                            StringCache.fx(914039810)),
                        Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(
                            asn1TimestampTokenData)));
            }
            catch (System.Exception e)
            {
                try
                {
                    token = new Org.BouncyCastle.Tsp.TimeStampToken(
                        new Org.BouncyCastle.Cms.CmsSignedData(
                            asn1TimestampTokenData));
                }
                catch
                {
                    throw new System.ArgumentException(
                        StringCache.fx(914040031),
                        StringCache.fx(914039933),
                        e);
                }
            }
            if ((object?)token == null
                || (object?)token.TimeStampInfo == null)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914039912),
                    StringCache.fx(914040031));
            }
            return token.TimeStampInfo.MessageImprintAlgOid;
        }
        /// <summary>
        /// Extracts the token from a full response and returns its encoding. Unlike
        /// GetHashAlgorithmOid, a parse failure here throws ArgumentNullException and drops the
        /// library exception.
        /// </summary>
        public byte[] GetTimestampTokenFromTimestampResponse(byte[] asn1TimestampResponseData)
        {
            Org.BouncyCastle.Tsp.TimeStampResponse? response;
            if (asn1TimestampResponseData == null)
            {
                throw new System.ArgumentNullException(StringCache.fx(914039891));
            }
            try
            {
                response = new Org.BouncyCastle.Tsp.TimeStampResponse(
                    asn1TimestampResponseData);
            }
            catch
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914039902),
                    StringCache.fx(914040031));
            }
            // A response without token info is refused, even though only the token is returned.
            if ((object?)response == null
                || (object?)response.TimeStampToken == null
                || (object?)response.TimeStampToken.TimeStampInfo == null)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914039881),
                    StringCache.fx(914040031));
            }
            return response.TimeStampToken.GetEncoded();
        }
        /// <summary>
        /// Checks a full response against the caller's hash in a fixed order and returns at the
        /// first failure: imprint match, granted status, signing certificate found, token
        /// signature, then the optional attribute certificate. Only when every step passes does
        /// TimeTrustStatus become TrustedTime. Each early return leaves it Unknown, with GenTime
        /// already filled.
        /// </summary>
        public Ralnoria.Pal.Precomputed.ValidateTimeResult VerifyTimeStamp(byte[] hashValue, byte[] asn1TimestampResponseData, System.Security.Cryptography.X509Certificates.X509Certificate2? tmcCertificate = null)
        {
            Ralnoria.Pal.Precomputed.ValidateTimeResult result;
            if (hashValue == null)
            {
                throw new System.ArgumentNullException(StringCache.fx(914037684));
            }
            if (asn1TimestampResponseData == null)
            {
                throw new System.ArgumentNullException(StringCache.fx(914037695));
            }
            Org.BouncyCastle.Tsp.TimeStampResponse? response;
            try
            {
                response = new Org.BouncyCastle.Tsp.TimeStampResponse(
                    asn1TimestampResponseData);
            }
            catch
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914037674),
                    StringCache.fx(914040031));
            }
            if ((object?)response == null
                || (object?)response.TimeStampToken == null
                || (object?)response.TimeStampToken.TimeStampInfo == null)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914037653),
                    StringCache.fx(914040031));
            }
            // Starts as Unknown with no error, so each early return below sets only the field that
            // explains it.
            result = new Ralnoria.Pal.Precomputed.ValidateTimeResult(
                response.TimeStampToken.TimeStampInfo.GenTime,
                Ralnoria.Pal.Precomputed.TimestampStatus.Unknown,
                Ralnoria.Pal.Precomputed.TimestampErrors.None);
            // Binding is checked before status. For example, a 32-byte hash against a 20-byte
            // imprint fails on length alone in BytesEqual and yields DocumentBindingFailed.
            if (!BytesEqual(
                hashValue,
                response.TimeStampToken.TimeStampInfo.TstInfo.MessageImprint.GetHashedMessage()))
            {
                result.ErrorCode = Ralnoria.Pal.Precomputed.TimestampErrors.DocumentBindingFailed;
                return result;
            }
            // Any status other than Granted or GrantedWithMods is refused; GrantedWithMods counts
            // as success.
            if (response.Status != (int)Org.BouncyCastle.Asn1.Cmp.PkiStatus.Granted && response.Status != (int)Org.BouncyCastle.Asn1.Cmp.PkiStatus.GrantedWithMods)
            {
                result.ErrorCode = Ralnoria.Pal.Precomputed.TimestampErrors.TimeStampStatusInvalid;
                return result;
            }
            result.TimeServerSigningCertificate = GetSigningCertificate(
                response.TimeStampToken);
            // No matching certificate in the token is a notice, not an error: ErrorCode stays None
            // and the status stays Unknown.
            if (result.TimeServerSigningCertificate == null)
            {
                result.Notice = Ralnoria.Pal.Precomputed.TimestampNotices.TimestampCertUnknown;
                return result;
            }
            // The .NET certificate is turned back into a BouncyCastle certificate from its raw
            // bytes, because Validate takes the library's own certificate type.
            Org.BouncyCastle.X509.X509Certificate signingCertificate = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(result.TimeServerSigningCertificate.GetRawCertData());
            // Validate checks the token signature against that certificate. Any exception is kept
            // as ErrorCause next to TimestampIntegrityFailed.
            try
            {
                response.TimeStampToken.Validate(signingCertificate);
            }
            catch (System.Exception e)
            {
                result.ErrorCode = Ralnoria.Pal.Precomputed.TimestampErrors.TimestampIntegrityFailed;
                result.ErrorCause = e;
                return result;
            }
            // Runs only when the caller passes a certificate. The attribute certificate is checked
            // against the stamped generation time.
            if (tmcCertificate != null)
            {
                Ralnoria.Pal.Precomputed.TimestampErrors tmcError = ValidateTsmcAttributeCertificate(
                    response,
                    tmcCertificate,
                    response.TimeStampToken.TimeStampInfo.GenTime);
                if (tmcError != Ralnoria.Pal.Precomputed.TimestampErrors.None)
                {
                    result.ErrorCode = tmcError;
                    return result;
                }
            }
            result.TimeTrustStatus = Ralnoria.Pal.Precomputed.TimestampStatus.TrustedTime;
            return result;
        }
        /// <summary>
        /// Checks a bare token, so no PKI status is checked: that value lives in the response, not
        /// the token. It also fills TimestampInformation, and unlike VerifyTimeStamp it starts at
        /// TrustedTime and downgrades as checks run.
        /// </summary>
        public Ralnoria.Pal.Precomputed.ValidateTimeResult VerifyTimeStampToken(byte[] hashValue, byte[] asn1TimestampTokenData)
        {
            Ralnoria.Pal.Precomputed.ValidateTimeResult result;
            if (hashValue == null)
            {
                throw new System.ArgumentNullException(StringCache.fx(914037632));
            }
            if (asn1TimestampTokenData == null)
            {
                throw new System.ArgumentNullException(StringCache.fx(914037643));
            }
            Org.BouncyCastle.Tsp.TimeStampToken? token;
            try
            {
                token = new Org.BouncyCastle.Tsp.TimeStampToken(
                    new Org.BouncyCastle.Asn1.Cms.ContentInfo(
                        new Org.BouncyCastle.Asn1.DerObjectIdentifier(
                            StringCache.fx(914039810)),
                        Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(
                            asn1TimestampTokenData)));
            }
            catch
            {
                try
                {
                    token = new Org.BouncyCastle.Tsp.TimeStampToken(
                        new Org.BouncyCastle.Cms.CmsSignedData(
                            asn1TimestampTokenData));
                }
                catch
                {
                    throw new System.ArgumentNullException(
                        StringCache.fx(914037750),
                        StringCache.fx(914040031));
                }
            }
            if ((object?)token == null
                || (object?)token.TimeStampInfo == null)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914037729),
                    StringCache.fx(914040031));
            }
            result = new Ralnoria.Pal.Precomputed.ValidateTimeResult(
                token.TimeStampInfo.GenTime,
                Ralnoria.Pal.Precomputed.TimestampStatus.TrustedTime,
                Ralnoria.Pal.Precomputed.TimestampErrors.None);
            // Without a TSA name an empty string is stored as TimestampServer; otherwise the
            // name's text form is used.
            string tsaName = string.Empty;
            if ((object?)token.TimeStampInfo != null &&
                (object?)token.TimeStampInfo.Tsa != null &&
                (object?)token.TimeStampInfo.Tsa.Name != null)
            {
                tsaName = token.TimeStampInfo.Tsa.Name.ToString()!;
            }
            // ProviderName is passed null here.
            result.TimestampInformation = new Ralnoria.Pal.Precomputed.TimeStampInformation(
                asn1TimestampTokenData,
                null,
                tsaName);
            result.TimestampInformation.HashAlgOid = token.TimeStampInfo.MessageImprintAlgOid;
            // TimestampInformation is filled before this check, so callers can still read the
            // algorithm OID of a token whose imprint did not match.
            if (!BytesEqual(
                hashValue,
                token.TimeStampInfo.TstInfo.MessageImprint.GetHashedMessage()))
            {
                result.TimeTrustStatus = Ralnoria.Pal.Precomputed.TimestampStatus.Unknown;
                result.ErrorCode = Ralnoria.Pal.Precomputed.TimestampErrors.DocumentBindingFailed;
                return result;
            }
            result.TimeServerSigningCertificate = GetSigningCertificate(
                token);
            // Defaults are set before the signature check. If no certificate is found, or Validate
            // throws, the result stays Unknown with the TimestampCertUnknown notice. Only a
            // successful Validate sets TrustedTime and clears the notice; on failure the notice
            // stays next to TimestampIntegrityFailed.
            result.TimeTrustStatus = Ralnoria.Pal.Precomputed.TimestampStatus.Unknown;
            result.Notice = Ralnoria.Pal.Precomputed.TimestampNotices.TimestampCertUnknown;
            if (result.TimeServerSigningCertificate != null)
            {
                Org.BouncyCastle.X509.X509Certificate signingCertificate = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(result.TimeServerSigningCertificate.GetRawCertData());
                try
                {
                    token.Validate(signingCertificate);
                    result.TimeTrustStatus = Ralnoria.Pal.Precomputed.TimestampStatus.TrustedTime;
                    result.Notice = Ralnoria.Pal.Precomputed.TimestampNotices.None;
                }
                catch (System.Exception e)
                {
                    result.ErrorCode = Ralnoria.Pal.Precomputed.TimestampErrors.TimestampIntegrityFailed;
                    result.ErrorCause = e;
                }
            }
            return result;
        }
        /// <summary>
        /// Looks up certificates in the token's store that match its SignerID and converts the
        /// first match to X509Certificate2 through its encoding. The loop returns on its first
        /// pass, so further matches are ignored, and null is returned when nothing matches.
        /// </summary>
        private static System.Security.Cryptography.X509Certificates.X509Certificate2? GetSigningCertificate(Org.BouncyCastle.Tsp.TimeStampToken token)
        {
            System.Collections.ICollection matches = token.GetCertificates(StringCache.fx(914039695)).GetMatches(
                token.SignerID);
            if (matches != null && matches.Count > 0)
            {
                foreach (Org.BouncyCastle.X509.X509Certificate match in matches)
                {
                    return Ralnoria.Pal.CertificateHelper.ParseCertificate(match.GetEncoded());
                }
            }
            return null;
        }
        /// <summary>
        /// Builds an ExternalTimestampResponse from a library response to a request sent to
        /// serverUri, throwing instead of recording errors. A non-granted status throws with the
        /// status name appended. Enum.GetName returns null for a value outside PkiStatus, and the
        /// message then simply ends after the fixed text.
        /// </summary>
        internal static Ralnoria.Pal.Precomputed.ExternalTimestampResponse? BuildExternalTimestampResponse(
            System.Uri serverUri,
            Org.BouncyCastle.Tsp.TimeStampResponse response,
            Org.BouncyCastle.Tsp.TimeStampRequest request)
        {
            if (response.Status != (int)Org.BouncyCastle.Asn1.Cmp.PkiStatus.Granted && response.Status != (int)Org.BouncyCastle.Asn1.Cmp.PkiStatus.GrantedWithMods)
            {
                throw new System.Exception(StringCache.fx(914037740) + System.Enum.GetName(
                    typeof(Org.BouncyCastle.Asn1.Cmp.PkiStatus),
                    response.Status));
            }
            System.Security.Cryptography.X509Certificates.X509Certificate2? signingCertificate = GetSigningCertificate(
                response.TimeStampToken);
            try
            {
                // Validate(request) ties the response to the request that produced it before the
                // token signature is checked with the signing certificate. A failure in either
                // throws with the whole response Base64-encoded in the message.
                response.Validate(request);
                response.TimeStampToken.Validate(
                    new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(
                        signingCertificate.GetRawCertData()));
            }
            catch (System.Exception e)
            {
                throw new System.Exception(
                    StringCache.fx(914037564) + System.Convert.ToBase64String(
                        response.GetEncoded()) + StringCache.fx(914037622),
                    e);
            }
            // Asn1TimeStampResponse keeps the whole encoded response, while HashedMessage holds
            // only the stamped imprint.
            return new Ralnoria.Pal.Precomputed.ExternalTimestampResponse
            {
                TimestampSigningCertificate = signingCertificate,
                ServerUri = serverUri.ToString(),
                Status = response.Status,
                GeneratedTime = response.TimeStampToken.TimeStampInfo.GenTime,
                Asn1TimeStampResponse = response.GetEncoded(),
                HashedMessage = response.TimeStampToken.TimeStampInfo.TstInfo.MessageImprint.GetHashedMessage(),
                StatusString = response.GetStatusString()
            };
        }
        /// <summary>
        /// Checks an attribute certificate embedded in the token's signed attributes. The order
        /// decides which error wins: missing or malformed, signature invalid under tmcCertificate's
        /// key, not valid at generatedTime, then tmcCertificate itself outside its validity period
        /// at the current time.
        /// </summary>
        private Ralnoria.Pal.Precomputed.TimestampErrors ValidateTsmcAttributeCertificate(
            Org.BouncyCastle.Tsp.TimeStampResponse response,
            System.Security.Cryptography.X509Certificates.X509Certificate2 tmcCertificate,
            System.DateTime generatedTime)
        {
            Org.BouncyCastle.Asn1.DerSequence sequence;
            Org.BouncyCastle.X509.X509V2AttributeCertificate attributeCertificate;
            // The attribute is read under a fixed identifier. Its first value must be a sequence
            // whose first element is a tagged object wrapping another sequence, which is then
            // parsed as a version 2 attribute certificate. A missing attribute, a wrong type at
            // any step or a parse error all end in the catch.
            try
            {
                Org.BouncyCastle.Asn1.Cms.Attribute attribute = response.TimeStampToken
                    .SignedAttributes[new Org.BouncyCastle.Asn1.DerObjectIdentifier(StringCache.fx(914037631))];
                Org.BouncyCastle.Asn1.DerSet values = (Org.BouncyCastle.Asn1.DerSet)attribute.AttrValues;
                sequence = (Org.BouncyCastle.Asn1.DerSequence)values[0];
                Org.BouncyCastle.Asn1.DerTaggedObject tagged = (Org.BouncyCastle.Asn1.DerTaggedObject)sequence[0];
                sequence = (Org.BouncyCastle.Asn1.DerSequence)tagged.GetObject();
                attributeCertificate = new Org.BouncyCastle.X509.X509V2AttributeCertificate(sequence.GetDerEncoded());
            }
            catch
            {
                return Ralnoria.Pal.Precomputed.TimestampErrors.TimestampTSMC_TACMissing;
            }
            // The key conversion accepts only RSA keys exposed as RSACryptoServiceProvider. Its
            // exceptions are caught here too and reported as an invalid certificate.
            try
            {
                Org.BouncyCastle.Crypto.AsymmetricKeyParameter publicKey = this.ToRsaKeyParameters(
                    tmcCertificate.PublicKey.Key);
                attributeCertificate.Verify(publicKey);
            }
            catch
            {
                return Ralnoria.Pal.Precomputed.TimestampErrors.TimestampTSMC_TACCertificateInvalid;
            }
            // The attribute certificate's validity window is checked against the stamped time, not
            // the current time.
            if (!attributeCertificate.IsValid(generatedTime))
            {
                return Ralnoria.Pal.Precomputed.TimestampErrors.TimestampTSMC_TACTimeInvalidToTSTime;
            }
            // X509Certificate2 reports NotBefore and NotAfter in local time, matching
            // DateTime.Now. A certificate whose NotAfter passed yesterday counts as expired even
            // if it was valid at generatedTime.
            bool expired = tmcCertificate.NotAfter < System.DateTime.Now
                || tmcCertificate.NotBefore > System.DateTime.Now;
            return expired ? Ralnoria.Pal.Precomputed.TimestampErrors.TimestampTSMC_TACCertificateExprired :
                Ralnoria.Pal.Precomputed.TimestampErrors.None;
        }
        /// <summary>
        /// Compares lengths first, then bytes one by one, stopping at the first difference: {1, 2}
        /// against {1, 2, 3} fails on length, and {1, 2} against {1, 3} fails at index 1. A null
        /// argument throws at the length check; both verify methods reject a null hashValue before
        /// calling this.
        /// </summary>
        private bool BytesEqual(byte[] expected, byte[] actual)
        {
            if (expected.Length != actual.Length)
            {
                return false;
            }
            for (int index = 0; index < expected.Length; index++)
            {
                if (expected[index] != actual[index])
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// A DSA provider is refused with its own message before the RSA cast, and any other key
        /// that is not an RSACryptoServiceProvider throws ArgumentException.
        /// ExportParameters(false) exports only the public part.
        /// </summary>
        private Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters ToRsaKeyParameters(System.Security.Cryptography.AsymmetricAlgorithm key)
        {
            if (key is System.Security.Cryptography.DSACryptoServiceProvider)
            {
                throw new System.Exception(
                    StringCache.fx(914037568));
            }
            System.Security.Cryptography.RSACryptoServiceProvider rsaProvider = key as
                System.Security.Cryptography.RSACryptoServiceProvider;
            bool isRsa = rsaProvider != null;
            Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters parameters;
            if (isRsa)
            {
                parameters = this.ToRsaKeyParameters(
                    rsaProvider.ExportParameters(false));
            }
            else
            {
                throw new System.ArgumentException(
                    StringCache.fx(914039115), StringCache.fx(914037411));
            }
            return parameters;
        }
        /// <summary>
        /// Sign 1 makes BouncyCastle read the big-endian bytes as an unsigned magnitude, so a
        /// modulus whose first byte is 0xC3 stays positive. The exponent bytes {1, 0, 1} give
        /// 65537. The false flag marks the key as public.
        /// </summary>
        private Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters ToRsaKeyParameters(System.Security.Cryptography.RSAParameters rsa)
        {
            Org.BouncyCastle.Math.BigInteger modulus = new Org.BouncyCastle.Math.BigInteger(
                1,
                rsa.Modulus);
            Org.BouncyCastle.Math.BigInteger exponent = new Org.BouncyCastle.Math.BigInteger(
                1,
                rsa.Exponent);
            return new Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters(
                false,
                modulus,
                exponent);
        }
    }
}

namespace Ralnoria.Pal.Precomputed
{
    /// <summary>
    /// Exception type for timestamping failures. Each constructor forwards to ApplicationException
    /// with the message and inner exception it is given.
    /// </summary>
    public class TimeStampingException : System.ApplicationException
    {
        /// <summary>
        /// Uses a fixed message from the string cache.
        /// </summary>
        public TimeStampingException()
            : this(StringCache.fx(914037422))
        {
        }
        public TimeStampingException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// Reuses the inner exception's message. A null innerException throws
        /// NullReferenceException while the base arguments are evaluated.
        /// </summary>
        public TimeStampingException(System.Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
        public TimeStampingException(
            string message,
            System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
