namespace Ralnoria.Pal.Precomputed
{
    public class TimeStampValidator
    {
        public TimeStampValidator()
        {
        }
        public string GetHashAlgorithmOid(byte[] asn1TimestampResponseData)
        {
            Org.BouncyCastle.Tsp.TimeStampResponse? response;
            bool dataMissing = asn1TimestampResponseData == null;
            if (dataMissing)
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
            bool infoMissing = (object?)response == null
                || (object?)response.TimeStampToken == null
                || (object?)response.TimeStampToken.TimeStampInfo == null;
            if (infoMissing)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914039852),
                    StringCache.fx(914040031));
            }
            string oid = response.TimeStampToken.TimeStampInfo.MessageImprintAlgOid;
            return oid;
        }
        public string GetHashAlgorithmOidFromToken(byte[] asn1TimestampTokenData)
        {
            Org.BouncyCastle.Tsp.TimeStampToken? token;
            bool dataMissing = asn1TimestampTokenData == null;
            if (dataMissing)
            {
                throw new System.ArgumentNullException(StringCache.fx(914039831));
            }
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
            bool infoMissing = (object?)token == null
                || (object?)token.TimeStampInfo == null;
            if (infoMissing)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914039912),
                    StringCache.fx(914040031));
            }
            string oid = token.TimeStampInfo.MessageImprintAlgOid;
            return oid;
        }
        public byte[] GetTimestampTokenFromTimestampResponse(byte[] asn1TimestampResponseData)
        {
            Org.BouncyCastle.Tsp.TimeStampResponse? response;
            bool dataMissing = asn1TimestampResponseData == null;
            if (dataMissing)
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
            bool infoMissing = (object?)response == null
                || (object?)response.TimeStampToken == null
                || (object?)response.TimeStampToken.TimeStampInfo == null;
            if (infoMissing)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914039881),
                    StringCache.fx(914040031));
            }
            byte[] encodedToken = response.TimeStampToken.GetEncoded();
            return encodedToken;
        }
        public Ralnoria.Pal.Precomputed.ValidateTimeResult VerifyTimeStamp(byte[] hashValue, byte[] asn1TimestampResponseData, System.Security.Cryptography.X509Certificates.X509Certificate2? tmcCertificate = null)
        {
            Ralnoria.Pal.Precomputed.ValidateTimeResult result;
            bool hashMissing = hashValue == null;
            if (hashMissing)
            {
                throw new System.ArgumentNullException(StringCache.fx(914037684));
            }
            bool dataMissing = asn1TimestampResponseData == null;
            if (dataMissing)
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
            bool infoMissing = (object?)response == null
                || (object?)response.TimeStampToken == null
                || (object?)response.TimeStampToken.TimeStampInfo == null;
            if (infoMissing)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914037653),
                    StringCache.fx(914040031));
            }
            result = new Ralnoria.Pal.Precomputed.ValidateTimeResult(
                response.TimeStampToken.TimeStampInfo.GenTime,
                Ralnoria.Pal.Precomputed.TimestampStatus.Unknown,
                Ralnoria.Pal.Precomputed.TimestampErrors.None);
            bool hashMismatch = !BytesEqual(
                hashValue,
                response.TimeStampToken.TimeStampInfo.TstInfo.MessageImprint.GetHashedMessage());
            if (hashMismatch)
            {
                result.ErrorCode = Ralnoria.Pal.Precomputed.TimestampErrors.DocumentBindingFailed;
                return result;
            }
            bool statusInvalid = response.Status != 0 && response.Status != 1;
            if (statusInvalid)
            {
                result.ErrorCode = Ralnoria.Pal.Precomputed.TimestampErrors.TimeStampStatusInvalid;
                return result;
            }
            result.TimeServerSigningCertificate = GetSigningCertificate(
                response.TimeStampToken);
            bool certificateMissing = result.TimeServerSigningCertificate == null;
            if (certificateMissing)
            {
                result.Notice = Ralnoria.Pal.Precomputed.TimestampNotices.TimestampCertUnknown;
                return result;
            }
            Org.BouncyCastle.X509.X509Certificate signingCertificate = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(result.TimeServerSigningCertificate.GetRawCertData());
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
            bool hasTmcCertificate = tmcCertificate != null;
            if (hasTmcCertificate)
            {
                Ralnoria.Pal.Precomputed.TimestampErrors tmcError = ValidateTsmcAttributeCertificate(
                    response,
                    tmcCertificate,
                    response.TimeStampToken.TimeStampInfo.GenTime);
                bool tmcFailed = tmcError != Ralnoria.Pal.Precomputed.TimestampErrors.None;
                if (tmcFailed)
                {
                    result.ErrorCode = tmcError;
                    return result;
                }
            }
            result.TimeTrustStatus = Ralnoria.Pal.Precomputed.TimestampStatus.TrustedTime;
            return result;
        }
        public Ralnoria.Pal.Precomputed.ValidateTimeResult VerifyTimeStampToken(byte[] hashValue, byte[] asn1TimestampTokenData)
        {
            Ralnoria.Pal.Precomputed.ValidateTimeResult result;
            bool hashMissing = hashValue == null;
            if (hashMissing)
            {
                throw new System.ArgumentNullException(StringCache.fx(914037632));
            }
            bool dataMissing = asn1TimestampTokenData == null;
            if (dataMissing)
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
            bool infoMissing = (object?)token == null
                || (object?)token.TimeStampInfo == null;
            if (infoMissing)
            {
                throw new System.ArgumentNullException(
                    StringCache.fx(914037729),
                    StringCache.fx(914040031));
            }
            result = new Ralnoria.Pal.Precomputed.ValidateTimeResult(
                token.TimeStampInfo.GenTime,
                Ralnoria.Pal.Precomputed.TimestampStatus.TrustedTime,
                Ralnoria.Pal.Precomputed.TimestampErrors.None);
            string tsaName = string.Empty;
            bool hasTsaName = (object?)token.TimeStampInfo != null &&
                (object?)token.TimeStampInfo.Tsa != null &&
                (object?)token.TimeStampInfo.Tsa.Name != null;
            if (hasTsaName)
            {
                tsaName = token.TimeStampInfo.Tsa.Name.ToString()!;
            }
            result.TimestampInformation = new Ralnoria.Pal.Precomputed.TimeStampInformation(
                asn1TimestampTokenData,
                null,
                tsaName);
            result.TimestampInformation.HashAlgOid = token.TimeStampInfo.MessageImprintAlgOid;
            bool hashMismatch = !BytesEqual(
                hashValue,
                token.TimeStampInfo.TstInfo.MessageImprint.GetHashedMessage());
            if (hashMismatch)
            {
                result.TimeTrustStatus = Ralnoria.Pal.Precomputed.TimestampStatus.Unknown;
                result.ErrorCode = Ralnoria.Pal.Precomputed.TimestampErrors.DocumentBindingFailed;
                return result;
            }
            result.TimeServerSigningCertificate = GetSigningCertificate(
                token);
            result.TimeTrustStatus = Ralnoria.Pal.Precomputed.TimestampStatus.Unknown;
            result.Notice = Ralnoria.Pal.Precomputed.TimestampNotices.TimestampCertUnknown;
            bool hasCertificate = result.TimeServerSigningCertificate != null;
            if (hasCertificate)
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
        private static System.Security.Cryptography.X509Certificates.X509Certificate2? GetSigningCertificate(Org.BouncyCastle.Tsp.TimeStampToken token)
        {
            System.Collections.ICollection matches = token.GetCertificates(StringCache.fx(914039695)).GetMatches(
                token.SignerID);
            bool hasMatches = matches != null && matches.Count > 0;
            System.Security.Cryptography.X509Certificates.X509Certificate2? certificate;
            if (hasMatches)
            {
                foreach (Org.BouncyCastle.X509.X509Certificate match in matches)
                {
                    certificate = Ralnoria.Pal.CertificateHelper.ParseCertificate(match.GetEncoded());
                    return certificate;
                }
            }
            certificate = null;
            return certificate;
        }
        internal static Ralnoria.Pal.Precomputed.ExternalTimestampResponse? BuildExternalTimestampResponse(
            System.Uri serverUri,
            Org.BouncyCastle.Tsp.TimeStampResponse response,
            Org.BouncyCastle.Tsp.TimeStampRequest request)
        {
            bool statusInvalid = response.Status != 0 && response.Status != 1;
            if (statusInvalid)
            {
                throw new System.Exception(StringCache.fx(914037740) + System.Enum.GetName(
                    typeof(Org.BouncyCastle.Asn1.Cmp.PkiStatus),
                    response.Status));
            }
            System.Security.Cryptography.X509Certificates.X509Certificate2? signingCertificate = GetSigningCertificate(
                response.TimeStampToken);
            try
            {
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
            Ralnoria.Pal.Precomputed.ExternalTimestampResponse externalResponse = new Ralnoria.Pal.Precomputed.ExternalTimestampResponse
            {
                TimestampSigningCertificate = signingCertificate,
                ServerUri = serverUri.ToString(),
                Status = response.Status,
                GeneratedTime = response.TimeStampToken.TimeStampInfo.GenTime,
                Asn1TimeStampResponse = response.GetEncoded(),
                HashedMessage = response.TimeStampToken.TimeStampInfo.TstInfo.MessageImprint.GetHashedMessage(),
                StatusString = response.GetStatusString()
            };
            return externalResponse;
        }
        private Ralnoria.Pal.Precomputed.TimestampErrors ValidateTsmcAttributeCertificate(
            Org.BouncyCastle.Tsp.TimeStampResponse response,
            System.Security.Cryptography.X509Certificates.X509Certificate2 tmcCertificate,
            System.DateTime generatedTime)
        {
            Org.BouncyCastle.Asn1.DerSequence sequence;
            Org.BouncyCastle.X509.X509V2AttributeCertificate attributeCertificate;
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
            bool invalidAtTime = !attributeCertificate.IsValid(generatedTime);
            if (invalidAtTime)
            {
                return Ralnoria.Pal.Precomputed.TimestampErrors.TimestampTSMC_TACTimeInvalidToTSTime;
            }
            bool expired = tmcCertificate.NotAfter < System.DateTime.Now
                || tmcCertificate.NotBefore > System.DateTime.Now;
            return expired ? Ralnoria.Pal.Precomputed.TimestampErrors.TimestampTSMC_TACCertificateExprired :
                Ralnoria.Pal.Precomputed.TimestampErrors.None;
        }
        private bool BytesEqual(byte[] expected, byte[] actual)
        {
            bool lengthDiffers = expected.Length != actual.Length;
            if (lengthDiffers)
            {
                return false;
            }
            for (int index = 0; index < expected.Length; index++)
            {
                bool byteDiffers = expected[index] != actual[index];
                if (byteDiffers)
                {
                    return false;
                }
            }
            return true;
        }
        private Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters ToRsaKeyParameters(System.Security.Cryptography.AsymmetricAlgorithm key)
        {
            bool isDsa = key is System.Security.Cryptography.DSACryptoServiceProvider;
            if (isDsa)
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
        private Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters ToRsaKeyParameters(System.Security.Cryptography.RSAParameters rsa)
        {
            Org.BouncyCastle.Math.BigInteger modulus = new Org.BouncyCastle.Math.BigInteger(
                1,
                rsa.Modulus);
            Org.BouncyCastle.Math.BigInteger exponent = new Org.BouncyCastle.Math.BigInteger(
                1,
                rsa.Exponent);
            Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters keyParameters = new Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters(
                false,
                modulus,
                exponent);
            Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters parameters = keyParameters;
            return parameters;
        }
    }
}
