/*
 * Walks the extracted text of every page word by word, and each word that both starts and ends
 * with the tag markers is parsed into an AdvancedTag. That tag is turned into a form field in the
 * same document, optionally erased from the page, and collected. Parsing splits the tag body on
 * colons into an id, a signer index, a field-type section and optional extra-attribute sections,
 * filling the matching attributes object on the tag. Extra attributes can reshape the tag's
 * rectangle and set default values before the field exists, because createField runs only after
 * extractTag returns. A tag that fails to parse yields null, so it gets no field and its text
 * stays on the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using pdftron.PDF;
using PDF = pdftron.PDF;

namespace Ralnoria.Pal
{
    public partial class AdvancedTagExtractor
    {
        /// <summary>
        /// Accepted signature type values; matchSignatureType matches input against them
        /// case-insensitively and stores the constant itself in SignatureType.
        /// </summary>
        public const string OPTION_SIG_DRAW_TO_SIGN = "drawtypetosign";
        public const string OPTION_SIG_CLICK_TO_SIGN = "clicktosign";
        public const string OPTION_SIG_OTP_SIGN = "otpsign";
        public const string OPTION_SIG_LOCAL_CERTIFICATE = "localcertificate";
        public const string OPTION_SIG_STAMP = "stamp";
        public const string OPTION_SIG_AUTOMATIC = "automatic";

        /// <summary>
        /// Receives parse problems as an exception plus a message; every call uses a
        /// null-conditional invoke, so extraction also runs with no handler attached.
        /// </summary>
        public event LoggingDelegate Log;

        public AdvancedTagExtractor()
        { 
        }

        public AdvancedTagExtractor(LoggingDelegate log)
        {
            Log = log;
        }


        /// <summary>
        /// Returns every tag that parsed, in page order and then in the order the text extractor
        /// yields lines and words. Fields have already been added to doc by the time this returns,
        /// and with deleteTagText the tag words are already gone from the page content.
        /// </summary>
        public List<AdvancedTag> ExtractAdvancedTags(PDFDoc doc, bool deleteTagText) 
        {
            List<AdvancedTag> res = new List<AdvancedTag>();
            
            // PDFNet page numbers run from 1 to GetPageCount inclusive.
            for (int i = 1; i <= doc.GetPageCount(); i++)
            {
                PDF.Page page = doc.GetPage(i);

                extractTags(doc, page, ref res, deleteTagText);
            }

            // extractTags has already renamed every repeated id before its field was made, so the
            // ids in res are unique.
            return res;
        }

        /// <summary>
        /// Fields and text removal are applied to doc as each tag is found, not after the page
        /// scan; found tags are appended to tags.
        /// </summary>
        private void extractTags(PDFDoc doc, PDF.Page page, ref List<AdvancedTag> tags, bool deleteTagText)
        {
            // The extractor is disposed by the using block once every line of this page has been
            // read.
            using (PDF.TextExtractor txt = new PDF.TextExtractor())
            {
                txt.Begin(page);
                PDF.TextExtractor.Line currLine = txt.GetFirstLine();
                PDF.TextExtractor.Word currWord;
                while (currLine.IsValid())
                {
                    currWord = currLine.GetFirstWord();
                    while (currWord.IsValid())
                    {
                        string word = currWord.GetString();
                        PDF.Rect wordBox = currWord.GetBBox();

                        // A tag must be a single extracted word, and these checks are
                        // case-sensitive. Values therefore write spaces as underscores, and
                        // extractItem turns them back.
                        if (word.StartsWith(ADVANCED_TAG_START) && word.EndsWith(ADVANCED_TAG_END))
                        {
                            // wordBox is stored on the tag as the same Rect object, so extra attributes
                            // parsed inside extractTag reshape the rectangle that createField then
                            // uses.
                            AdvancedTag tag = extractTag(word, wordBox, page.GetIndex());
                            if(tag != null)
                            {
                                // An id that an earlier tag already carries gets a new GUID
                                // appended before its field is made.
                                if (tags.Any(x => x.Id == tag.Id))
                                    tag.Id += Guid.NewGuid().ToString();
                                createField(doc, tag);
                                if (deleteTagText)
                                {
                                    // Asks the word for its box again rather than using
                                    // tag.Position, which extra attributes may have changed. The
                                    // empty replacement blanks the text in that box, and Process
                                    // rewrites the page right away, once per tag.
                                    PDF.ContentReplacer replacer = new PDF.ContentReplacer();
                                    replacer.AddText(currWord.GetBBox(), string.Empty);
                                    replacer.Process(page);
                                }
                                
                                tags.Add(tag);
                            }
                        }

                        currWord = currWord.GetNextWord();
                    }
                    currLine = currLine.GetNextLine();
                }
            }
        } 

        /// <summary>
        /// Creates the field matching tag.FieldType through a new FormFieldManager on doc. The
        /// attributes object read here is the one extractFieldType creates for that type.
        /// Attachment tags match no branch and add no field, but they are still returned.
        /// </summary>
        private void createField(PDFDoc doc, AdvancedTag tag)
        {
            if(tag.FieldType == FormFieldType.Signature)
            {
                FormFieldManager fieldManager = new FormFieldManager(doc);
                fieldManager.AddSignatureField(new AppendNewSignature() {
                    PageIndex = tag.PageIndex,
                    Id = tag.Id,
                    SignaturePosition = tag.Position
                });
            }

            if(tag.FieldType == FormFieldType.TextBox)
            {
                FormFieldManager fieldManager = new FormFieldManager(doc);
                // Text is the default text, which is empty unless a common extra attribute set it.
                fieldManager.AddTextField(new NewTextBox()
                {
                    PageNumber = tag.PageIndex,
                    Id = tag.Id,
                    Rect = tag.Position,
                    Text = tag.TextBoxAttributes.DefaultText,
                    IsReadOnly = false
                });
            }

            if(tag.FieldType == FormFieldType.ComboBox)
            {
                FormFieldManager fieldManager = new FormFieldManager(doc);
                // Items keep the order written in the tag; SelectedItem is empty unless a common
                // default value was given, and it is not checked against Items.
                fieldManager.AddComboBoxField(new NewComboBox()
                { 
                    PageNumber = tag.PageIndex,
                    Id = tag.Id,
                    Rect = tag.Position,
                    Items = tag.ComboBoxAttributes.Items.ToArray(),
                    SelectedItem = tag.ComboBoxAttributes.Selected
                });
            }

            if(tag.FieldType == FormFieldType.CheckBox)
            {
                FormFieldManager fieldManager = new FormFieldManager(doc);
                // IsChecked is false unless a common default value set it.
                fieldManager.AddCheckboxField(new NewCheckBox()
                {
                    PageNumber = tag.PageIndex,
                    Id = tag.Id,
                    Rect = tag.Position,
                    IsChecked = tag.CheckBoxAttributes.Checked
                });
            }

        }

        /// <summary>
        /// Returns null when the body has fewer than two colon parts or an unrecognised field type,
        /// without logging. A signer index that is not an integer, or any exception thrown further
        /// on, is logged before null is returned.
        /// </summary>
        private AdvancedTag extractTag(string tagText, PDF.Rect wordBox, int pageIndex)
        {
            try
            {
                // Drops the three leading and two trailing characters, which belong to the start
                // and end markers; a word whose body is "a:1:X" leaves exactly "a:1:X".
                tagText = tagText.Remove(0, 3);
                tagText = tagText.Remove(tagText.Length - 2, 2);
                // Empty parts are removed, so "a::1:X" still gives ["a","1","X"]. Part 0 is the
                // id, part 1 the signer index, part 2 the field type, and any further parts are
                // extra attributes.
                string[] elements = tagText.Split(new char[] { ':' }, StringSplitOptions.RemoveEmptyEntries);
                if (elements.Length < 2)
                    return null;

                AdvancedTag toRet = new AdvancedTag()
                {
                    Id = elements[0],
                    Position = wordBox,
                    PageIndex = pageIndex
                };

                try
                {
                    // For example "2" gives 2; text that is not an integer throws here and the tag
                    // is dropped.
                    toRet.SignerIndex = Convert.ToInt32(elements[1]);
                }
                catch (Exception ce)
                {
                    Log?.Invoke(ce, "Error converting signer index for: " + elements[1]);
                    return null;
                } 

                // With exactly two parts this index is out of range; the outer catch logs that and
                // returns null.
                if(!extractFieldType(elements[2], toRet))
                    return null;

                // Parts after the field type are applied in order, so a later common default value
                // overrides an earlier one.
                for (int i = 3; i < elements.Length; i++)
                {
                    extractExtraAttributes(elements[i], toRet);
                }

                return toRet;
            }
            catch (Exception ee)
            {
                if(Log != null)
                    Log?.Invoke(ee, "Exception extracting tag from: " + tagText);
                return null;
            }
        }

        /// <summary>
        /// Picks the field type by a lowercase prefix test, sets FieldType, creates that type's
        /// attributes with defaults, then reads the parameters left after stripping the type name
        /// and markers. Returns false only when no known prefix matches.
        /// </summary>
        private bool extractFieldType(string s, AdvancedTag toRet)
        {
            if(s.ToLower().StartsWith(FIELD_SIGNATURE))
            {
                s = s.Remove(0, FIELD_SIGNATURE.Length).Replace(PARAM_START, string.Empty).Replace(PARAM_END, string.Empty);
                string[] pars = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // A single pair is split on the value separator directly. Its name is compared
                // lowercased with FIELD_SIGNATURETYPE, and the value goes through
                // matchSignatureType, whose exception for an unknown type drops the whole
                // tag.
                if(pars.Length == 1)
                {
                    string[] parsName = s.Split(new string[] { PARAM_VALUE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                    toRet.FieldType = FormFieldType.Signature;
                    toRet.SignatureAttributes = new SignatureAttributes();
                    toRet.SignatureAttributes.AutomaticSignerProfile = string.Empty;
                    if(parsName[0].ToLower() == FIELD_SIGNATURETYPE)
                        toRet.SignatureAttributes.SignatureType = matchSignatureType(parsName[1]);
                }
                else
                {
                    // Each comma-separated pair is matched by lowercased name against the
                    // signature type name and the automatic signer profile name; the profile value
                    // is kept as written. A tag without parameters keeps the default attributes.
                    toRet.FieldType = FormFieldType.Signature;
                    toRet.SignatureAttributes ??= new SignatureAttributes();
                    toRet.SignatureAttributes.AutomaticSignerProfile ??= string.Empty;
                    foreach(string t in pars)
                    {
                        string[] parsName = t.Split(new string[] { PARAM_VALUE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                        if (parsName[0].ToLower() == FIELD_SIGNATURETYPE)
                            toRet.SignatureAttributes.SignatureType = matchSignatureType(parsName[1]);

                        if (parsName[0].ToLower() == FIELD_AUTOMATICSIGNERPROFILE)
                            toRet.SignatureAttributes.AutomaticSignerProfile = parsName[1];
                    }
                }

                return true;
            }
            else if (s.ToLower().StartsWith(FIELD_ATTACHMENT))
            {
                s = s.Remove(0, FIELD_ATTACHMENT.Length).Replace(PARAM_START, string.Empty).Replace(PARAM_END, string.Empty);
                // Non-signature types split on '=' instead of the signature value separator, so
                // only a single name=value pair is read.
                string[] pars = s.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                toRet.FieldType = FormFieldType.Attachment;
                toRet.AttachmentAttributes = new AttachmentAttributes();
                toRet.AttachmentAttributes.AttachmentText = string.Empty;

                // When CollectionHelper.HasValues accepts the parts and there are exactly two,
                // the value becomes AttachmentText with underscores turned to spaces; [name,
                // "Upload_here"] gives "Upload here".
                if (CollectionHelper.HasValues(pars))
                {
                    if (pars.Length == 2)
                    {
                        toRet.AttachmentAttributes.AttachmentText = pars[1].Replace('_', ' ');
                    }
                }

                return true;
            }
            else if (s.ToLower().StartsWith(FIELD_TEXTBOX))
            {
                s = s.Remove(0, FIELD_TEXTBOX.Length).Replace(PARAM_START, string.Empty).Replace(PARAM_END, string.Empty);
                string[] pars = s.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                toRet.FieldType = FormFieldType.TextBox;
                toRet.TextBoxAttributes = new TextBoxAttributes();
                toRet.TextBoxAttributes.DefaultText = string.Empty;
                toRet.TextBoxAttributes.IsRequired = false;

                if (CollectionHelper.HasValues(pars))
                {
                    if(pars.Length == 2)
                    {
                        try
                        {
                            // Convert.ToBoolean takes "true" or "false" in any case. Other text
                            // throws, which is logged with an empty message; IsRequired then stays
                            // false and the tag is kept.
                            if (pars[0].ToLower() == FIELD_TEXTBOXISREQUIRED)
                                toRet.TextBoxAttributes.IsRequired = Convert.ToBoolean(pars[1]);
                        }
                        catch (Exception eee)
                        {
                            Log?.Invoke(eee, string.Empty);
                        }
                    }

                }

                return true;
            }
            else if(s.ToLower().StartsWith(FIELD_COMBOBOX))
            {
                s = s.Remove(0, FIELD_COMBOBOX.Length).Replace(PARAM_START, string.Empty).Replace(PARAM_END, string.Empty);
                string[] pars = s.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                toRet.FieldType = FormFieldType.ComboBox;
                toRet.ComboBoxAttributes = new ComboBoxAttributes();
                toRet.ComboBoxAttributes.Items = new List<string>();
                toRet.ComboBoxAttributes.Values = new List<string>();
                toRet.ComboBoxAttributes.Selected = string.Empty;

                if (CollectionHelper.HasValues(pars))
                {
                    if(pars.Length == 2)
                    {
                        try
                        {
                            if (pars[0].ToLower() == FIELD_COMBOBOXITEMS)
                            {
                                // The value is a comma list: "Yes_please,No" gives the items "Yes
                                // please" and "No". Values is left empty.
                                string[] items = pars[1].Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                foreach (string it in items)
                                {
                                    toRet.ComboBoxAttributes.Items.Add(extractItem(it));
                                }
                            }
                        }
                        catch (Exception eee)
                        {
                            Log?.Invoke(eee, string.Empty);
                        }
                    }                    
                }

                return true;
            }
            else if (s.ToLower().StartsWith(FIELD_CHECKBOX))
            {
                s = s.Remove(0, FIELD_CHECKBOX.Length).Replace(PARAM_START, string.Empty).Replace(PARAM_END, string.Empty);
                string[] pars = s.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                toRet.FieldType = FormFieldType.CheckBox;
                toRet.CheckBoxAttributes = new CheckBoxAttributes();
                toRet.CheckBoxAttributes.IsRequired = false;
                toRet.CheckBoxAttributes.Checked = false;

                if (CollectionHelper.HasValues(pars))
                {
                    if (pars.Length == 2)
                    {
                        try
                        {
                            // Works the same way as the text box flag. The checked state itself
                            // comes only from a common default value in extractExtraAttributes.
                            if (pars[0].ToLower() == FIELD_CHECKBOXISREQUIRED)
                                toRet.CheckBoxAttributes.IsRequired = Convert.ToBoolean(pars[1]);
                        }
                        catch (Exception eee)
                        {
                            Log?.Invoke(eee, string.Empty);
                        }
                    }

                }

                return true;
            }

            // No known prefix: extractTag returns null without logging, so no field is made and
            // the tag text stays.
            return false;

        }

        /// <summary>
        /// Applies one extra part to the tag. The position section reshapes Position from pixel
        /// offsets, matching names lowercased; the common section sets default values, matching
        /// names exactly. Exceptions here, such as a non-integer offset or a name with no value,
        /// reach extractTag's catch and drop the whole tag.
        /// </summary>
        private void extractExtraAttributes(string s, AdvancedTag toRet)
        {
            if(s.StartsWith(EXTRA_ATTRIBUTES))
            {
                s = s.Replace(EXTRA_ATTRIBUTES, string.Empty).Replace(PARAM_START, string.Empty).Replace(PARAM_END, string.Empty);
                string[] pars = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Offsets stay 0 when not given, and unknown names are ignored.
                int fromRight = 0, fromTop = 0;
                foreach(string p in pars)
                {
                    string[] par = p.Split(new string[] { PARAM_VALUE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                    if (par[0].ToLower() == ADJUST_POSITION_X_FROM_RIGHT)
                        fromRight = Convert.ToInt32(par[1]);

                    if (par[0].ToLower() == ADJUST_POSITION_Y_FROM_TOP)
                        fromTop = Convert.ToInt32(par[1]);
                    
                }

                //transform y point into top view instead of bottom view
                int height = (int) toRet.Position.y2 - (int) toRet.Position.y1;
                toRet.Position.y1 += height;

                // Example: a word box with y1 100.6 and y2 112.3 gives height 112 - 100 = 12 after
                // the casts, so y1 becomes 112.6 and initialY 112. With x1 200, fromRight 50 and
                // fromTop 30, x2 becomes PixelsToPoints(250, 72) and y2 becomes
                // PixelsToPoints(82, 72). fromRight feeds x2 and fromTop feeds y2.
                int initialY = (int) toRet.Position.y1;
                //adjust x, y point after the right and top distances are converted to position
                toRet.Position.x2 = new Conversions().PixelsToPoints(toRet.Position.x1 + fromRight, 72);

                
                //also convert the y point
                toRet.Position.y2 = new Conversions().PixelsToPoints(initialY - fromTop, 72);
            }

            // Only COMMON_SET_DEFAULT_VALUE is acted on; other names fall through the switch
            // untouched.
            if (s.StartsWith(EXTRA_ATTRIBUTES_COMMON))
            {
                s = s.Replace(EXTRA_ATTRIBUTES_COMMON, string.Empty).Replace(PARAM_START, string.Empty).Replace(PARAM_END, string.Empty);
                string[] pars = s.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                foreach(string p in pars)
                {
                    string[] par = p.Split(new string[] { PARAM_VALUE_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries);
                    switch (par[0])
                    {
                        // The value applies to whichever field type the tag has, and signature and
                        // attachment tags ignore it. Text values get underscores turned to spaces,
                        // while the check box value goes through Convert.ToBoolean and throws on
                        // anything other than true or false.
                        case COMMON_SET_DEFAULT_VALUE:
                            if (toRet.FieldType == FormFieldType.TextBox)
                            {
                                toRet.TextBoxAttributes.DefaultText = extractItem(par[1]);
                            }

                            if(toRet.FieldType == FormFieldType.ComboBox)
                            {
                                toRet.ComboBoxAttributes.Selected = extractItem(par[1]);
                            }

                            if (toRet.FieldType == FormFieldType.CheckBox)
                            {
                                toRet.CheckBoxAttributes.Checked = Convert.ToBoolean(par[1]);
                            }

                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns every underscore into a space, so a value written as "Yes_please" inside a
        /// one-word tag becomes "Yes please".
        /// </summary>
        private string extractItem(string s)
        {
            return s.Replace('_', ' ');
        }

        /// <summary>
        /// Returns the OPTION_SIG constant string that matches the input ignoring case;
        /// "ClickToSign" gives "clicktosign".
        /// </summary>
        private string matchSignatureType(string s)
        {
            switch(s.ToLower()) 
            {
                case OPTION_SIG_DRAW_TO_SIGN:
                    return OPTION_SIG_DRAW_TO_SIGN;
                case OPTION_SIG_CLICK_TO_SIGN:
                    return OPTION_SIG_CLICK_TO_SIGN;
                case OPTION_SIG_OTP_SIGN:
                    return OPTION_SIG_OTP_SIGN;
                case OPTION_SIG_LOCAL_CERTIFICATE:
                    return OPTION_SIG_LOCAL_CERTIFICATE;
                case OPTION_SIG_STAMP:
                    return OPTION_SIG_STAMP;
                case OPTION_SIG_AUTOMATIC:
                    return OPTION_SIG_AUTOMATIC;
                // extractTag catches this, logs it and drops the tag.
                default:
                    throw new Exception("Unknown signature type " + s + ". Cannot parse it.");
            }
        }
    }
}
