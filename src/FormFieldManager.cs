/*
 * Adds content to the PDFDoc held by the base class: attachment and free-text annotations,
 * embedded files, and signature, combo box, list box, check box and text fields. It also sets the
 * values of existing fields by name. The combo, list, check and text methods first check the id
 * against DocumentUtilities.GetFieldNames and throw ArgumentException on a clash. New widgets are
 * made visible and printable, their appearance is refreshed, and they are pushed onto the page's
 * annotation list, with page numbers starting at 1. Changes stay in memory until the document is
 * saved.
 */
using System.Collections.Generic;
using System.IO;
using pdftron.Filters;
using pdftron.PDF;
using pdftron.PDF.Annots;
using pdftron.SDF;

namespace Ralnoria.Pal
{
    public class FormFieldManager : BaseManager
    {
        public FormFieldManager(byte[] fileContent) : base(fileContent)
        {
        }

        public FormFieldManager(PDFDoc document) : base(document)
        {
        }

        /// <summary>
        /// Places a file attachment annotation in a fixed box from (80, 280) to (200, 320), which
        /// is 120 wide and 40 high in page units, whatever the page size. The file at the path is
        /// embedded through the SDK.
        /// </summary>
        public void AddAttachmentAnnotation(int pageIndex, string pathFileToAttach)
        {
            var page = document.GetPage(pageIndex);
            var fileAttachmentAnnot = FileAttachment.Create(document.GetSDFDoc(), new Rect(80, 280, 200, 320),
                pathFileToAttach, "icons");

            page.AnnotPushBack(fileAttachmentAnnot);
        }

        /// <summary>
        /// Embeds the file at the path as a document-level attachment named after its file name, so
        /// docs/terms.txt becomes terms.txt. The description is set only when it is non-empty. The
        /// finally block releases the wrappers even when embedding fails.
        /// </summary>
        public void AddDocumentAttachment(string pathFileToAttach, string attachmentDescription)
        {
            FileSpec fileSpec = null;
            SDFDoc doc = null;

            try
            {
                doc = document.GetSDFDoc();
                fileSpec = FileSpec.Create(doc, pathFileToAttach, true);

                if (!string.IsNullOrEmpty(attachmentDescription))
                    fileSpec.SetDesc(attachmentDescription);

                document.AddFileAttachment(Path.GetFileName(pathFileToAttach), fileSpec);
            }
            finally
            {
                fileSpec?.Dispose();
                doc?.Dispose();
            }
        }

        /// <summary>
        /// Builds the file specification by hand because there is no file on disk. It sets Type to
        /// Filespec, puts the name under both UF and F, and adds an EF dictionary whose F and UF
        /// entries are a new indirect stream holding the bytes.
        /// </summary>
        public void AddDocumentAttachment(byte[] fileContent, string fileName, string attachmentDescription)
        {
            var fileSpecDict = document.CreateIndirectDict();
            fileSpecDict.PutName("Type", "Filespec");
            fileSpecDict.PutString("UF", fileName);
            fileSpecDict.PutText("F", fileName);

            var efDict = fileSpecDict.PutDict("EF");
            var fileStream = document.CreateIndirectStream(fileContent);
            efDict.Put("F", fileStream);
            efDict.Put("UF", fileStream);

            var fileSpec = new FileSpec(fileSpecDict);
            if (!string.IsNullOrEmpty(attachmentDescription))
                fileSpec.SetDesc(attachmentDescription);

            document.AddFileAttachment(fileName, fileSpec);
        }

        /// <summary>
        /// Returns each embedded file's data keyed by its file path. It throws
        /// InvalidOperationException when the document has no valid EmbeddedFiles tree, and a
        /// repeated path makes Dictionary.Add throw ArgumentException. The tree and each value
        /// object are disposed in finally blocks, and the iterator moves on only after the entry
        /// has been read.
        /// </summary>
        public Dictionary<string, Filter> ReadDocumentAttachments()
        {
            NameTree? nameTree = null;

            try
            {
                nameTree = NameTree.Find(document, "EmbeddedFiles");
                if (!nameTree.IsValid())
                {
                    throw new System.InvalidOperationException();
                }

                var dict = new Dictionary<string, Filter>();

                var itr = nameTree.GetIterator();
                while (itr.HasNext())
                {
                    Obj? file = null;

                    try
                    {
                        file = itr.Value();

                        var fileSpec = new pdftron.PDF.FileSpec(file);
                        dict.Add(fileSpec.GetFilePath(), fileSpec.GetFileData());
                    }
                    finally
                    {
                        if (file != null)
                        {
                            file.Dispose();
                        }
                    }

                    itr.Next();
                }

                return dict;
            }
            finally
            {
                if (nameTree != null)
                {
                    nameTree.Dispose();
                }
            }
        }

        /// <summary>
        /// Creates a free-text note in blue (RGB 0, 0, 1) with a zero-width solid border, so no
        /// frame is drawn. The appearance is refreshed before the note joins the page so that it
        /// renders at once.
        /// </summary>
        public void AddTextAnnotation(string text, int pageIndex, int fontSize, Rect rect)
        {
            var page = document.GetPage(pageIndex);

            var txAnnot = FreeText.Create(document, rect);
            txAnnot.SetFontSize(fontSize);
            txAnnot.SetTextColor(new ColorPt(0, 0, 1), 3);
            txAnnot.SetContents(text);
            txAnnot.SetBorderStyle(new Annot.BorderStyle(Annot.BorderStyle.Style.e_solid, 0));
            txAnnot.RefreshAppearance();

            page.AnnotPushBack(txAnnot);
        }

        /// <summary>
        /// Creates a signature field named signature.Id with a widget at signature.SignaturePosition
        /// on page signature.PageIndex. The widget is borderless and tied to its page before it is
        /// added.
        /// </summary>
        public void AddSignatureField(AppendNewSignature signature)
        {
            var page = document.GetPage(signature.PageIndex);
            var field = document.FieldCreate(signature.Id, Field.Type.e_signature);
            var widgetAnnot = Widget.Create(document.GetSDFDoc(), signature.SignaturePosition, field);

            widgetAnnot.SetBorderStyle(new Annot.BorderStyle(Annot.BorderStyle.Style.e_solid, 0));
            widgetAnnot.SetPage(page);
            widgetAnnot.RefreshAppearance();

            page.AnnotPushBack(widgetAnnot);
        }

        public void AddComboBoxField(NewComboBox form)
        {
            // The id check runs before anything is created, so a clash leaves the document
            // untouched.
            var fieldsNames = new DocumentUtilities().GetFieldNames(document);
            if(fieldsNames.Contains(form.Id))
            {
                throw new System.ArgumentException("A form field with this Id already exists! Id:" + form.Id);
            }
            
            const Field.Type type = Field.Type.e_choice;
            var page = document.GetPage(form.PageNumber);
            var field = document.FieldCreate(form.Id, type);
            using var widgetAnnot = ComboBoxWidget.Create(document, form.Rect, field);
            var rotation = 0;

            // The widget's rotation copies the page rotation, so a page at e_270 gives 270. Any
            // other value throws ArgumentOutOfRangeException.
            switch (page.GetRotation())
            {
                case Page.Rotate.e_270:
                    rotation = 90 * 3;
                    break;
                case Page.Rotate.e_180:
                    rotation = 90 * 2;
                    break;
                case Page.Rotate.e_90:
                    rotation = 90;
                    break;
                case Page.Rotate.e_0:
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            widgetAnnot.AddOptions(form.Items);

            if (!string.IsNullOrEmpty(form.SelectedItem))
            {
                widgetAnnot.SetSelectedOption(form.SelectedItem);
            }

            widgetAnnot.SetRotation(rotation);

            // Clearing invisible and setting print makes the field show on screen and in print.
            widgetAnnot.SetFlag(Annot.Flag.e_invisible, false);
            widgetAnnot.SetFlag(Annot.Flag.e_print, true);
            widgetAnnot.RefreshAppearance();

            page.AnnotPushBack(widgetAnnot);
            
            // Regenerates the appearance of every field in the document, not only the new one.
            document.RefreshFieldAppearances();
        }

        /// <summary>
        /// Follows the same steps as AddComboBoxField but with a list widget. The field's
        /// multiselect flag is set only when requested, and items are selected only when
        /// SelectedItems reports a value.
        /// </summary>
        public void AddListBoxField(NewListBox form)
        {
            var fieldsNames = new DocumentUtilities().GetFieldNames(document);
            if (fieldsNames.Contains(form.Id))
            {
                throw new System.ArgumentException("A form field with this Id already exists! Id:" + form.Id);
            }
            const Field.Type Type = Field.Type.e_choice;
            var page = document.GetPage(form.PageNumber);
            var field = document.FieldCreate(form.Id, Type);

            using var widgetAnnot = ListBoxWidget.Create(document, form.Rect, field);

            var rotation = 0;
            switch (page.GetRotation())
            {
                case Page.Rotate.e_270:
                    rotation = 90 * 3;
                    break;
                case Page.Rotate.e_180:
                    rotation = 90 * 2;
                    break;
                case Page.Rotate.e_90:
                    rotation = 90;
                    break;
                case Page.Rotate.e_0:
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }

            widgetAnnot.AddOptions(form.Items);

            if (form.AllowMultipleItemSelection)
            {
                widgetAnnot.GetField().SetFlag(Field.Flag.e_multiselect, true);
            }

            if (form.SelectedItems.HasValue())
            {
                widgetAnnot.SetSelectedOptions(form.SelectedItems);
            }

            widgetAnnot.SetRotation(rotation);
            widgetAnnot.SetFlag(Annot.Flag.e_invisible, false);
            widgetAnnot.SetFlag(Annot.Flag.e_print, true);
            widgetAnnot.RefreshAppearance();
            page.AnnotPushBack(widgetAnnot);
        }

        /// <summary>
        /// CheckBoxWidget.Create builds the field from form.Id itself. The box starts checked only
        /// when IsChecked is true.
        /// </summary>
        public void AddCheckboxField(NewCheckBox form)
        {
            var fieldsNames = new DocumentUtilities().GetFieldNames(document);
            if (fieldsNames.Contains(form.Id))
            {
                throw new System.ArgumentException("A form field with this Id already exists! Id:" + form.Id);
            }

            var page = document.GetPage(form.PageNumber);

            var cbAnnot = CheckBoxWidget.Create(document, form.Rect, form.Id);
            if (form.IsChecked)
            {
                cbAnnot.SetChecked(true);
            }

            cbAnnot.SetFlag(Annot.Flag.e_invisible, false);
            cbAnnot.SetFlag(Annot.Flag.e_print, true);
            cbAnnot.RefreshAppearance();

            page.AnnotPushBack(cbAnnot);
            
            document.RefreshFieldAppearances();
        }

        /// <summary>
        /// Follows the same steps for a text field. Initial text is set only when it is non-empty,
        /// and IsReadOnly sets the read_only flag of the widget and of its field.
        /// </summary>
        public void AddTextField(NewTextBox form)
        {
            var fieldsNames = new DocumentUtilities().GetFieldNames(document);
            if (fieldsNames.Contains(form.Id))
            {
                throw new System.ArgumentException("A form field with this Id already exists! Id:" + form.Id);
            }

            var page = document.GetPage(form.PageNumber);
            
            var textAnnotWidget = TextWidget.Create(document, form.Rect, form.Id);
            if (!string.IsNullOrEmpty(form.Text))
            {
                textAnnotWidget.SetText(form.Text);
            }

            textAnnotWidget.SetFlag(Annot.Flag.e_invisible, false);
            textAnnotWidget.SetFlag(Annot.Flag.e_print, true);
            if (form.IsReadOnly)
            {
                textAnnotWidget.SetFlag(Annot.Flag.e_read_only, true);
                textAnnotWidget.GetField().SetFlag(Field.Flag.e_read_only, true);
            }

            textAnnotWidget.RefreshAppearance();

            page.AnnotPushBack(textAnnotWidget);
            
            document.RefreshFieldAppearances();
        }

        /// <summary>
        /// Looks the field up by name and throws ArgumentException when it is absent. It then sets
        /// the value according to the field type and refreshes the appearance in every branch.
        /// </summary>
        public void SetFieldValue(string id, string value)
        {
            var field = document.GetField(id);
            if (field == null)
            {
                throw new System.ArgumentException($"Form field with id: {id} is not found in the file!");
            }
            
            if (field?.GetType() == Field.Type.e_text)
            {
                field.SetValue(value);
                field.RefreshAppearance();
            }
            else if (field?.GetType() == Field.Type.e_check)
            {
       
                // Convert.ToBoolean accepts true or false in any letter case. Other text throws
                // FormatException, and null gives false.
                field.SetValue(System.Convert.ToBoolean(value));
                field.RefreshAppearance();
            }
            else if (field?.GetType() == Field.Type.e_choice)
            {
                var isComboBox = field.GetFlag(Field.Flag.e_combo);
                if (isComboBox)
                {
                    field.SetValue(value);
                    field.RefreshAppearance();
                }
                else
                {
                    // A multiselect list takes several values joined by ##, so A##B splits into A
                    // and B, and both are selected together. A value without ## yields a
                    // single item and goes straight to SetValue.
                    var isListBox = field.GetFlag(Field.Flag.e_multiselect);

                    if (isListBox)
                    {
                        var values = value.Split(new string[] {"##"}, System.StringSplitOptions.None);
                        if (values.Length > 1)
                        {
                            //update the form with all the values from the list

                            new ListBoxWidget(field.GetSDFObj()).SetSelectedOptions(values);

                            field.RefreshAppearance();
                        }
                        else
                        {
                            field.SetValue(value);
                            field.RefreshAppearance();
                        }
                    }
                    else
                    {
                        field.SetValue(value);
                        field.RefreshAppearance();
                    }
                }
            }
            else if (field?.GetType() == Field.Type.e_radio)
            {
                // The radio field is first set to false and then to the requested value.
                field.SetValue(false);
                field.SetValue(value);
                field.RefreshAppearance();
            }
            else
            {
                // Other field types, such as signatures or push buttons, get the string as it is.
                field.SetValue(value);
                field.RefreshAppearance();
            }
        }
    }
}
