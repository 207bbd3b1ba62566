// Stand-in for the PDF SDK (written from the library's callers): interactive form fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using pdftron.SDF;

namespace pdftron.PDF
{
    public partial class Field : IDisposable
    {
        public enum Type { e_button, e_check, e_radio, e_text, e_choice, e_signature, e_null }
        // The values are the flags' bit positions (1-based) in /Ff.
        public enum Flag { e_read_only = 1, e_required = 2, e_multiline = 13, e_password = 14, e_toggle_to_off = 15, e_combo = 18, e_edit = 19, e_multiselect = 22, e_radios_in_unison = 26 }

        // Fields whose value or options changed since their appearance was last generated.
        internal static readonly ConditionalWeakTable<Obj, object> Changed = new ConditionalWeakTable<Obj, object>();

        internal readonly Obj obj;

        public Field(Obj fieldDict) => obj = fieldDict;

        // The field dictionary that holds the name: the object itself, or the parent of a widget kid.
        internal Obj Owner
        {
            get
            {
                for (var o = obj; o != null; o = o.FindObj("Parent"))
                    if (o.FindObj("T") != null) return o;
                return obj;
            }
        }

        internal IEnumerable<Obj> Widgets()
        {
            var f = Owner;
            if (f.FindObj("Subtype")?.GetName() == "Widget") yield return f;
            var kids = f.FindObj("Kids");
            for (var i = 0; kids != null && i < kids.Size(); i++)
                if (kids.GetAt(i).FindObj("T") == null) yield return kids.GetAt(i);
        }

        public Obj GetSDFObj() => obj;
        public bool IsValid() => obj != null;

        public string GetName()
        {
            var parts = new List<string>();
            for (var o = obj; o != null; o = o.FindObj("Parent"))
                if (o.FindObj("T") is Obj t) parts.Insert(0, t.GetAsPDFText());
            return string.Join(".", parts);
        }

        public new Type GetType()
        {
            var ff = Ff();
            switch (FindInheritedAttribute("FT")?.GetName())
            {
                case "Btn": return (ff & 1 << 16) != 0 ? Type.e_button : (ff & 1 << 15) != 0 ? Type.e_radio : Type.e_check;
                case "Tx": return Type.e_text;
                case "Ch": return Type.e_choice;
                case "Sig": return Type.e_signature;
                default: return Type.e_null;
            }
        }

        private int Ff() => (int)(FindInheritedAttribute("Ff")?.GetNumber() ?? 0);

        public bool GetFlag(Flag flag) => (Ff() & 1 << (int)flag - 1) != 0;

        public void SetFlag(Flag flag, bool value)
        {
            var bit = 1 << (int)flag - 1;
            Owner.PutNumber("Ff", value ? Ff() | bit : Ff() & ~bit);
            Changed.AddOrUpdate(Owner, null);
        }

        public string GetValueAsString()
        {
            var v = FindInheritedAttribute("V");
            if (v == null) return string.Empty;
            if (v.IsArray()) return string.Join(", ", Enumerable.Range(0, v.Size()).Select(i => v.GetAt(i).GetAsPDFText()));
            return v.IsString() || v.IsName() ? v.GetAsPDFText() : string.Empty;
        }

        public bool GetValueAsBool()
        {
            var v = FindInheritedAttribute("V");
            switch (GetType())
            {
                case Type.e_check:
                case Type.e_radio: return v != null && v.IsName() && v.GetName() != "Off";
                case Type.e_signature: return v != null && !v.IsNull();
                default: return false;
            }
        }

        public void SetValue(string value)
        {
            var f = Owner;
            var type = GetType();
            if (type == Type.e_check || type == Type.e_radio)
            {
                f.PutName("V", value);
                foreach (var w in Widgets())
                    w.PutName("AS", w.FindObj("AP")?.FindObj("N") is Obj n && !n.IsStream() ? (n.FindObj(value) != null ? value : "Off") : value);
            }
            else f.PutText("V", value);
            Changed.AddOrUpdate(f, null);
        }

        public void SetValue(bool value)
        {
            if (!value) { SetValue("Off"); return; }
            var on = Widgets().Select(w => w.FindObj("AP")?.FindObj("N")).Where(n => n != null && !n.IsStream())
                .SelectMany(n => n.dict.Keys)
                .FirstOrDefault(k => k != "Off");
            SetValue(on ?? "Yes");
        }

        public int GetMaxLen() => (int)(FindInheritedAttribute("MaxLen")?.GetNumber() ?? -1);

        public Obj FindInheritedAttribute(string attrib) => obj?.FindInherited(attrib);

        // The field's /DA, else the form's.
        internal Obj DA() => FindInheritedAttribute("DA") ?? PDFDoc.AcroForm(obj.GetDoc())?.FindObj("DA");

        // The field's /DA (or the form's), parsed into font, size and fill colour.
        public GState GetDefaultAppearance()
        {
            var da = DA();
            if (da == null) return null;
            var (font, size, color) = Appearance.ParseDA(da.GetAsPDFText());
            var fontDict = PDFDoc.AcroForm(obj.GetDoc())?.FindObj("DR")?.FindObj("Font")?.FindObj(font);
            var cs = color.Length == 1 ? "DeviceGray" : color.Length == 4 ? "DeviceCMYK" : "DeviceRGB";
            var pt = new ColorPt();
            for (var i = 0; i < color.Length; i++) pt.Set(i, color[i]);
            return new GState { font = new Font(fontDict), fontSize = size, fillColor = pt, fillColorSpace = new ColorSpace(Obj.Name(cs)) };
        }

        public void RefreshAppearance()
        {
            foreach (var w in Widgets().ToList()) new Annot(w).RefreshAppearance();
            Changed.Remove(Owner);
        }

        public Obj UseSignatureHandler(SignatureHandlerId signatureHandlerId) => UseStdSignatureHandler((StdSignatureHandler)signatureHandlerId);
        /// <summary>
        /// Disposing releases nothing in this stub, while the library's Field frees the native
        /// object behind it.
        /// </summary>
        public void Dispose() { }
    }

    public class FieldIterator : IDisposable
    {
        private readonly List<Field> fields;
        private int index;

        internal FieldIterator(List<Field> list) => fields = list;

        public bool HasNext() => index < fields.Count;
        public Field Current() => fields[index];
        public void Next() => index++;
        public void Dispose() { }
    }

    public partial class PDFDoc
    {
        internal static Obj AcroForm(SDFDoc sdf) => sdf?.Root()?.FindObj("AcroForm");

        // Terminal fields: those whose kids, if any, are widgets rather than named fields.
        internal static List<Field> Fields(SDFDoc sdf)
        {
            var list = new List<Field>();
            void Walk(Obj arr)
            {
                for (var i = 0; arr != null && i < arr.Size(); i++)
                {
                    var f = arr.GetAt(i);
                    var kids = f?.FindObj("Kids");
                    if (kids != null && Enumerable.Range(0, kids.Size()).Any(k => kids.GetAt(k).FindObj("T") != null)) Walk(kids);
                    else if (f != null) list.Add(new Field(f));
                }
            }
            Walk(AcroForm(sdf)?.FindObj("Fields"));
            return list;
        }

        internal static Field FieldCreate(SDFDoc sdf, string fieldName, Field.Type type)
        {
            var existing = Fields(sdf).FirstOrDefault(f => f.GetName() == fieldName);
            if (existing != null) return existing;
            var root = sdf.Root();
            var form = root.FindObj("AcroForm") ?? root.Put("AcroForm", sdf.CreateIndirectDict());
            var dr = form.FindObj("DR") ?? form.PutDict("DR");
            var fonts = dr.FindObj("Font") ?? dr.PutDict("Font");
            if (fonts.FindObj("Helv") == null) fonts.Put("Helv", Appearance.NewHelv(sdf));
            if (form.FindObj("DA") == null) form.PutString("DA", "/Helv 0 Tf 0 g");
            var field = sdf.CreateIndirectDict();
            field.PutText("T", fieldName);
            field.PutName("FT", type == Field.Type.e_text ? "Tx" : type == Field.Type.e_choice ? "Ch" : type == Field.Type.e_signature ? "Sig" : "Btn");
            if (type == Field.Type.e_radio) field.PutNumber("Ff", 1 << 15 | 1 << 14);
            if (type == Field.Type.e_button) field.PutNumber("Ff", 1 << 16);
            (form.FindObj("Fields") ?? form.PutArray("Fields")).PushBack(field);
            return new Field(field);
        }

        public Field FieldCreate(string fieldName, Field.Type type) => FieldCreate(sdf, fieldName, type);
        public Field GetField(string fieldName) => Fields(sdf).FirstOrDefault(f => f.GetName() == fieldName);
        public FieldIterator GetFieldIterator() => new FieldIterator(Fields(sdf));
        public Obj GetAcroForm() => AcroForm(sdf);

        public void RefreshFieldAppearances()
        {
            foreach (var f in Fields(sdf)) f.RefreshAppearance();
        }

        public void AddFileAttachment(string fileKey, FileSpec embeddedFile)
        {
            var root = GetRoot();
            var names = root.FindObj("Names") ?? root.PutDict("Names");
            var tree = names.FindObj("EmbeddedFiles") ?? names.Put("EmbeddedFiles", sdf.CreateIndirectDict());
            var arr = tree.FindObj("Names") ?? tree.PutArray("Names");
            var i = 0;
            while (i < arr.Size() && string.CompareOrdinal(arr.GetAt(i).GetAsPDFText(), fileKey) < 0) i += 2;
            if (i < arr.Size() && arr.GetAt(i).GetAsPDFText() == fileKey) { arr.EraseAt(i); arr.EraseAt(i); }
            arr.Insert(i, Obj.Str(Obj.TextBytes(fileKey)));
            arr.Insert(i + 1, embeddedFile.GetSDFObj());
        }
    }
}
