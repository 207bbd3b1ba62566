// Stand-in for the PDF SDK (written from the library's callers): interactive form fields.
using System;
using pdftron.SDF;

namespace pdftron.PDF
{
    public partial class Field : IDisposable
    {
        public enum Type { e_button, e_check, e_radio, e_text, e_choice, e_signature, e_null }
        public enum Flag { e_read_only, e_required, e_no_export, e_pushbutton_flag, e_radio_flag, e_toggle_to_off, e_radios_in_unison, e_multiline, e_password, e_file_select, e_no_spellcheck, e_no_scroll, e_comb, e_rich_text, e_combo, e_edit, e_sort, e_multiselect, e_commit_on_sel_change }

        internal readonly Obj obj;

        public Field(Obj fieldDict) => obj = fieldDict;

        public Obj GetSDFObj() => obj;
        public bool IsValid() => obj != null;
        public string GetName() => throw Todo.Issue(4);
        public new Type GetType() => throw Todo.Issue(4);
        public bool GetFlag(Flag flag) => throw Todo.Issue(4);
        public void SetFlag(Flag flag, bool value) => throw Todo.Issue(4);
        public string GetValueAsString() => throw Todo.Issue(4);
        public bool GetValueAsBool() => throw Todo.Issue(4);
        public void SetValue(string value) => throw Todo.Issue(4);
        public void SetValue(bool value) => throw Todo.Issue(4);
        public int GetMaxLen() => throw Todo.Issue(4);
        public Obj FindInheritedAttribute(string attrib) => throw Todo.Issue(4);
        public GState GetDefaultAppearance() => throw Todo.Issue(4);
        public void RefreshAppearance() => throw Todo.Issue(4);
        public Obj UseSignatureHandler(SignatureHandlerId signatureHandlerId) => throw Todo.Issue(5);
        public void Dispose() { }
    }

    public class FieldIterator : IDisposable
    {
        public bool HasNext() => throw Todo.Issue(4);
        public Field Current() => throw Todo.Issue(4);
        public void Next() => throw Todo.Issue(4);
        public void Dispose() { }
    }

    public partial class PDFDoc
    {
        public Field FieldCreate(string fieldName, Field.Type type) => throw Todo.Issue(4);
        public Field GetField(string fieldName) => throw Todo.Issue(4);
        public FieldIterator GetFieldIterator() => throw Todo.Issue(4);
        public Obj GetAcroForm() => throw Todo.Issue(4);
        public void RefreshFieldAppearances() => throw Todo.Issue(4);
        public Obj CreateIndirectStream(byte[] data) => throw Todo.Issue(4);
        public void AddFileAttachment(string fileKey, FileSpec embeddedFile) => throw Todo.Issue(4);
    }
}
