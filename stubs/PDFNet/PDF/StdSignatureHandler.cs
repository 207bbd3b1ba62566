// Stand-in for the PDF SDK (written from the library's callers): the standard signature handler, which signs at save.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using pdftron.Common;
using pdftron.SDF;

namespace pdftron.SDF
{
    // A PKCS#12 key and its certificates, making detached CMS signatures (SHA-256) with signed attributes.
    internal class StdSignatureHandler : SignatureHandlerId
    {
        private readonly AsymmetricKeyParameter key;
        private readonly X509Certificate[] chain;
        internal readonly int size; // bytes reserved in /Contents

        internal StdSignatureHandler(byte[] pkcs12, string password)
        {
            Pkcs12Store store;
            try { store = new Pkcs12Store(new MemoryStream(pkcs12), (password ?? "").ToCharArray()); }
            catch (Exception e) { throw new PDFNetException("cannot open the PKCS#12 data: " + e.Message, e); }
            var alias = store.Aliases.Cast<string>().FirstOrDefault(store.IsKeyEntry) ?? throw new PDFNetException("the PKCS#12 data holds no private key");
            key = store.GetKey(alias).Key;
            chain = (store.GetCertificateChain(alias) ?? new[] { store.GetCertificate(alias) }).Select(c => c.Certificate).ToArray();
            size = Sign(Array.Empty<byte>()).Length + 256;
        }

        internal byte[] Sign(byte[] data)
        {
            var gen = new CmsSignedDataGenerator();
            gen.AddSigner(key, chain[0], CmsSignedGenerator.DigestSha256);
            gen.AddCertificates(X509StoreFactory.Create("Certificate/Collection", new X509CollectionStoreParameters(chain)));
            return gen.Generate(new CmsProcessableByteArray(data), false).ContentInfo.GetEncoded("DER");
        }
    }

    public partial class SDFDoc
    {
        private const string UnsetRange = "[0 9999999999 9999999999 9999999999]";
        private readonly List<(Obj dict, StdSignatureHandler handler)> pendingSignatures = new List<(Obj, StdSignatureHandler)>();

        internal void AddPendingSignature(Obj dict, StdSignatureHandler handler) => pendingSignatures.Add((dict, handler));

        // Signs each pending signature written in the saved bytes: its /ByteRange is set around the
        // /Contents placeholder and the CMS over those ranges is written in the placeholder.
        private byte[] SignPending(byte[] bytes)
        {
            foreach (var (d, h) in pendingSignatures)
            {
                var hole = Encoding.Latin1.GetBytes("<" + new string('0', 2 * d.FindObj("Contents").GetBuffer().Length) + ">");
                var at = bytes.AsSpan().IndexOf(hole);
                var br = at < 0 ? -1 : bytes.AsSpan(0, at).LastIndexOf(Encoding.Latin1.GetBytes(UnsetRange));
                if (br < 0) continue;
                var end = at + hole.Length;
                Encoding.Latin1.GetBytes($"[0 {at} {end} {bytes.Length - end}".PadRight(UnsetRange.Length - 1) + "]").CopyTo(bytes, br);
                var cms = h.Sign([.. bytes[..at], .. bytes[end..]]);
                if (cms.Length * 2 > hole.Length - 2) throw new PDFNetException("the signature does not fit its placeholder");
                Encoding.Latin1.GetBytes(Convert.ToHexString(cms)).CopyTo(bytes, at + 1);
            }
            return bytes;
        }
    }
}

namespace pdftron.PDF
{
    public partial class Field
    {
        // Makes the field's value a signature dictionary with placeholders, signed by the handler at save.
        private Obj UseStdSignatureHandler(StdSignatureHandler handler)
        {
            var sdf = obj.GetDoc();
            var d = sdf.CreateIndirectDict();
            d.PutName("Type", "Sig");
            d.PutName("Filter", "Adobe.PPKLite");
            d.PutName("SubFilter", "adbe.pkcs7.detached");
            d.PutString("M", DateTime.UtcNow.ToString("'D:'yyyyMMddHHmmss'Z'", CultureInfo.InvariantCulture));
            d.PutRect("ByteRange", 0, 9999999999, 9999999999, 9999999999);
            d.PutString("Contents", new byte[handler.size]);
            Owner.Put("V", d);
            PDFDoc.AcroForm(sdf)?.PutNumber("SigFlags", 3);
            sdf.AddPendingSignature(d, handler);
            return d;
        }
    }
}
