/*
 * Declares shared value types for the signing library: a logging callback and enums for
 * measurement units, form field values and kinds, watermark placement, text alignment, input
 * validation and annotation text substitution. The watermark stamper maps each
 * PdfWatermarkPosition to a horizontal and vertical alignment, and only Absolute uses the X and Y
 * offsets from the settings. For Pixels, a point value converts as points / 72 * dpi, so 72 points
 * at 300 dpi is 300 pixels. TextInputValidationType, AnnotationTagTextType and FormFieldType start
 * at 1, so their default value of zero names no member. AnnotationTagTextType skips 7 and 8 and
 * jumps to SenderCustom = 9, and changing any number changes what a stored integer means.
 */
using System;

namespace Ralnoria.Pal;
/// <summary>
/// Callback for reporting a failure: it receives the exception and an optional message that callers
/// may omit.
/// </summary>
public delegate void LoggingDelegate(Exception ex, string message = "");

/// <summary>
/// Metric units
/// </summary>
public enum MetricUnits
{
    /// <summary>
    /// PDF units - points
    /// </summary>
    PdfUnits = 0,
    /// <summary>
    /// Millimeters
    /// </summary>
    Millimeters = 1,
    /// <summary>
    /// Inches
    /// </summary>
    Inches = 2,
    /// <summary>
    /// Image pixels
    /// 
    /// Points to pixels conversion formula = point value/72 *dpi
    /// </summary>
    Pixels = 3,
    /// <summary>
    /// 1/72 of an inch
    /// </summary>
    Points = 4,
}

/// <summary>
/// Field value types enumeration
/// </summary>
public enum FieldValueTypes
{
    /// <summary>
    /// All form fields in general - text boxes, radio buttons, check boxes, comboboxes
    /// </summary>
    String = 0,
    /// <summary>
    /// For checkboxes
    /// </summary>
    Bool = 1,
    /// <summary>
    /// Radio buttons
    /// <para>
    /// You must set TextValue to name of radio button you want to set value to
    /// </para>
    /// </summary>
    RadioButton = 2,
    /// <summary>
    /// <para>
    /// List boxes!!!!
    /// </para>
    /// Multi select is automatically detected and sets proper values
    /// </summary>
    ListBox = 3,
    /// <summary>
    /// Combo boxes
    /// </summary>
    ComboBox = 4
}

/// <summary>
/// Watermark positioning
/// </summary>
public enum PdfWatermarkPosition
{
    /// <summary>
    /// Center of page
    /// </summary>
    Center = 0,
    /// <summary>
    /// Left lower corner
    /// </summary>
    LowerLeft = 1,
    /// <summary>
    /// Center left
    /// </summary>
    CenterLeft = 2,
    /// <summary>
    /// Left upper corner
    /// </summary>
    UpperLeft = 3,
    /// <summary>
    /// Lower center
    /// </summary>
    LowerCenter = 4,
    /// <summary>
    /// Upper center
    /// </summary>
    UpperCenter = 5,
    /// <summary>
    /// Lower right corner
    /// </summary>
    LowerRight = 6,
    /// <summary>
    /// Center right
    /// </summary>
    CenterRight = 7,
    /// <summary>
    /// Upper right corner
    /// </summary>
    UpperRight = 8,
    /// <summary>
    /// Absolute positioning in points. Postion on X axis and postion on Y axis absolute coordinates in points are set via parameters
    /// </summary>
    Absolute = 9
}

/// <summary>
/// Text horizontal text alignment
/// </summary>
public enum TextHorizontalAlignment
{
    /// <summary>
    /// Text is aligned to left
    /// </summary>
    Left = 0,
    /// <summary>
    /// Text is aligned to right
    /// </summary>
    Right = 1,
    /// <summary>
    /// Text is centered
    /// </summary>
    Center = 2
}

/// <summary>
/// Type of the validation to execute on raw text input data
/// </summary>
public enum TextInputValidationType
{
    /// <summary>
    /// Input text is validated for being phone number number
    /// </summary>
    PhoneNumber = 1,
    /// <summary>
    /// Input text is validated for being email address
    /// </summary>
    EmailAddress = 2,
    /// <summary>
    /// Input text is validated for being time
    /// </summary>
    Time = 3,
    /// <summary>
    /// Input text is validated against custom Regex expression
    /// </summary>
    Regex = 4,
    /// <summary>
    /// Input text is validated for being calendar date
    /// </summary>
    Date = 5,
    /// <summary>
    /// Input text is validated for being number
    /// </summary>
    Number = 6
}

/// <summary>
/// Recognized types of annotation (or comments).
/// </summary>
public enum AnnotationTagTextType
{
    /// <summary>
    /// The annotation will be replaced with name of the sender.
    /// </summary>
    SenderName = 1,

    /// <summary>
    /// The annotation will be replaced with email of the sender.
    /// </summary>
    SenderEmail = 2,

    /// <summary>
    /// The annotation will be replaced with organization name of the sender.
    /// </summary>
    SenderOrganizationName = 3,

    /// <summary>
    /// The annotation will be replaced with recipient name.
    /// </summary>
    RecipientName = 4,

    /// <summary>
    /// The annotation will be replaced with recipient email.
    /// </summary>
    RecipientEmail = 5,

    /// <summary>
    /// The annotation will be replaced with custom recipient-related value.
    /// </summary>
    RecipientCustom = 6,

    /// <summary>
    /// The annotation will be replaced with custom sender value.
    /// </summary>
    SenderCustom = 9
}

/// <summary>
/// Supported types of forms and form fields.
/// </summary>
public enum FormFieldType
{
    /// <summary>
    /// See PDFTron's Annotations.TextWidget class.
    /// </summary>
    TextBox = 1,

    /// <summary>
    /// See PDFTron's Annotations.RadioButtonWidget class.
    /// </summary>
    RadioButton = 2,

    /// <summary>
    /// See PDFTron's Annotations.CheckBoxWidget class.
    /// </summary>
    CheckBox = 3,

    /// <summary>
    /// See PDFTron's Annotations.ComboBoxWidget class.
    /// </summary>
    ComboBox = 4,

    /// <summary>
    /// See PDFTron's Annotations.ListBoxWidget class.
    /// </summary>
    ListBox = 5,

    /// <summary>
    /// See PDFTron's Annotations.SignatureWidget class.
    /// </summary>
    Signature = 6,
    
    /// <summary>
    /// This form field type won't be part of forms collection when you call SignatureManager.Forms.GetForms() method.
    /// </summary>
    Attachment = 7,
    
    /// <summary>
    /// AnnotatedText object are not really a field - these are just a texts you can add into a PDF, but this object
    /// type will be more suitable to represent these annotations in a JSON request.
    /// </summary>
    AnnotatedText=8
}
