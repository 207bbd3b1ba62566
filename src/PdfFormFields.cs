/*
 * Describes form-field values and signature fields as plain data, and renders PDF pages to image
 * files with PDFTron while reporting each page's size and rotation. Every field-value class stamps
 * its FieldValueTypes tag in its constructor, so code holding only the base type can tell which
 * kind of value it has. The image generator loads a document from a memory stream and exports
 * pages through PDFDraw using its DPI, format and quality settings. It raises ImageGenerated after
 * each file is written. GenerateImages reads the same stream twice: it renders first, then rewinds
 * and collects page sizes, which it attaches to the images by page order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Security.Cryptography;
using Binaron.Serializer;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using pdftron.Filters;
using pdftron.PDF;
using pdftron.SDF;
using Ralnoria.Pal.Precomputed;

namespace Ralnoria.Pal
{
    /// <summary>
    /// Used to declare a pdf field TextField (a standard field used for form fill).
    /// </summary>
    public class PdfFormFieldTextField : PdfFormField
    {
        /// <summary>
        /// Gets or sets the value of the text field.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Gets or sets the maximum length of the text that can be entered.
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text field can have multiple lines of text.
        /// </summary>
        public bool IsMultiline { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text field masks characters (password field).
        /// </summary>
        public bool IsPassword { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text field is required (must be filled up).
        /// </summary>
        public bool IsRequired { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the text field is ReadOnly (not editable).
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the type of validation (no validation, or specific types of text).
        /// </summary>
        public InputValidation InputValidation { get; set; }
    }

    /// <summary>
    /// Used to create form fields.
    /// The word "Value" is a bit confusingly named so I'll clarify a bit here.
    /// Imagine you are creating a field like a ComboBox, your intent is to display a list of items, for the user to select one. they are not different values, but different displaying values.
    /// Each item is a tuple "value key (unique so it's easy to extract from the output) with displaying value (so the user gets context feedback.)
    /// They in fact "are not values" they are different ways of displaying the same item. only one is true. the value is "one of the items in the list". because each item has a unique key in a combobox and a list, we will describe this as "3 types of values per item" but that might be confusing. (key/displayedValue say it better).
    /// The purpose for sending values (and not the actual field value) is so that we can find the value based on the key, and set it when using externally generated and uploaded pdf files.
    /// This allows the api user to easily send the values and data that we use, so we can fill up foreign pdf with our api..
    /// </summary>
    public abstract class PdfFormFieldValue
    {
        /// <summary>
        /// Tag read back through GetValueType. It stays at the enum's default until a derived
        /// constructor calls SetValueType, so a subclass that skips that call reports the default
        /// kind.
        /// </summary>
        private FieldValueTypes fieldValueType;

        /// <summary>
        /// Gets or sets the unique key for this field. usually uses PDFStandardFieldName.
        /// </summary>
        public string Key { get; set; }
        
        /// <summary>
        /// Gets the type of field value.
        /// </summary>
        internal FieldValueTypes GetValueType()
        {
            return fieldValueType;
        }

        /// <summary>
        /// Sets the type of field value.
        /// </summary>
        internal void SetValueType(FieldValueTypes valueType)
        {
            fieldValueType = valueType;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormFieldValue"/> class.
        /// Do not use. Only the derivatives of this class should be used.
        /// </summary>
        protected PdfFormFieldValue()
        {
        }
    }
    
    /// <summary>
    /// Use to set values for boolean fields (checkBox fields).
    /// </summary>
    public class PdfFormFieldValueBool : PdfFormFieldValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormFieldValueBool"/> class.
        /// </summary>
        public PdfFormFieldValueBool()
        {
            // Runs on construction, so every instance carries the Bool tag before any property is
            // set.
            SetValueType(FieldValueTypes.Bool);
        }
        
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public bool Value { get; set; }
    }
    
    /// <summary>
    /// Use to set values and data to ComboBox FormFields.
    /// </summary>
    public class PdfFormFieldValueComboBox : PdfFormFieldValueString
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormFieldValueComboBox"/> class.
        /// </summary>
        public PdfFormFieldValueComboBox()
        {
            // The base PdfFormFieldValueString constructor runs first and tags the value as
            // String. This call then overwrites that tag with ComboBox, so the tag matches the
            // most derived type while Value is inherited.
            SetValueType(FieldValueTypes.ComboBox);
        }
    }

    /// <summary>
    /// Use to set values and data to ListBox FormFields.
    /// </summary>
    public class PdfFormFieldValueListBox : PdfFormFieldValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormFieldValueListBox"/> class.
        /// </summary>
        public PdfFormFieldValueListBox()
        {
            // Tagged ListBox. SelectedItems stays null until assigned, which is not the same as
            // the empty list the summary describes for clearing.
            SetValueType(FieldValueTypes.ListBox);
        }

        /// <summary>
        /// Gets or sets the Value to be selected.
        /// To clear the selection, send an empty list or one with empty string.
        /// </summary>
        public List<string> SelectedItems { get; set; }
    }
    
    /// <summary>
    /// Use to set values for radio button groups.
    /// </summary>
    public class PdfFormFieldValueRadioButton : PdfFormFieldValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormFieldValueRadioButton"/> class.
        /// </summary>
        public PdfFormFieldValueRadioButton()
        {
            // Tagged RadioButton. SelectedRadioButtonId refers to a PdfFormItemEntry.Key, not a
            // displayed label.
            SetValueType(FieldValueTypes.RadioButton);
        }
        
        /// <summary>
        /// Gets or sets the id of the <see cref="PdfFormItemEntry.Key"/> of the selected radioButton. assign an empty string to unselect.
        /// </summary>
        public string SelectedRadioButtonId { get; set; }
    }

    /// <summary>
    /// Use to set values to  "string boxes" such as text fields.
    /// </summary>
    public class PdfFormFieldValueString : PdfFormFieldValue
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormFieldValueString"/> class.
        /// </summary>
        public PdfFormFieldValueString()
        {
            // Tagged String. Derived classes such as PdfFormFieldValueComboBox replace this tag in
            // their own constructors.
            SetValueType(FieldValueTypes.String);
        }
        
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public string Value { get; set; }
    }

    /// <summary>
    /// Used to build the key / value (click / label) combo for radio buttons.
    /// Radio buttons are composed of multiple  radio button items. Each radio button item has its own KEY and VALUE. The key is the actual CLICKABLE part, while the value is the function of "labels" that annotate what this the radio button item does.
    /// </summary>
    public class PdfFormItemEntry
    {
        /// <summary>
        /// Gets or sets a value indicating whether the entry is true (selected).
        /// </summary>
        public bool IsSelected { get; set; }
        
        /// <summary>
        /// Gets or sets the key of the entry (what you will get returned instead of the actual value).
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value of the entry.
        /// </summary>
        public string Value { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormItemEntry"/> class.
        /// </summary>
        public PdfFormItemEntry()
        {
        }
    }

    /// <summary>
    /// Used to declare a signature field.
    /// </summary>
    public class PdfFormSignature : PdfFormCompletable
    {
        /// <summary>
        /// Gets or sets the position lower left corner. (The coordinates of the signature, if it is uncompleted). could be empty.
        /// </summary>
        public PointX PositionLowerLeft { get; set; }

        /// <summary>
        /// Gets or sets the position upper right corner.(The coordinates of the signature, if it is uncompleted). could be empty.
        /// </summary>
        public PointX PositionUpperRight { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the signature.
        /// </summary>
        public int SignatureType { get; set; }
        
        /// <summary>
        /// Gets or sets a value indicating whether this instance is using timestamping.
        /// </summary>
        /// <value><c>true</c> if this instance is using timestamping; otherwise, <c>false</c>.</value>
        public bool EnableTimestamping { get; set; }
        
        /// <summary>
        /// Gets or sets the id of the stamp imprint.
        /// </summary>
        public int StampImprintId { get; set; }
        
        /// <summary>
        /// Gets or sets the type of the stamp.
        /// </summary>
        public int StampType { get; set; }
        
        /// <summary>
        /// Gets or sets the id of the stamp.
        /// </summary>
        public int StampId { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFormSignature"/> class.
        /// </summary>
        public PdfFormSignature()
        {
        }
    }

    /// <summary>
    /// Use this to produce images from PDF files.
    /// Use the "RegenerateMultipleImages" which can regenerate images for a single page, or multiple images for multiple pages.
    /// </summary>
    public class PdfImageGenerator
    {
        /// <summary>
        /// Handler receives the full path of each image file right after PDFDraw has written it.
        /// </summary>
        public delegate void GeneratedImageHandler(string fullPath);
        /// <summary>
        /// Raised once per exported page by all three render methods. The null-conditional
        /// invocation lets rendering run with no subscribers.
        /// </summary>
        public event GeneratedImageHandler ImageGenerated;

        /// <summary>
        /// Gets or sets the quality of the generated image.
        /// </summary>
        public int ImageEncodingQuality { get; set; }

        /// <summary>
        /// Gets or sets the dpi that is used when rendering an image.
        /// </summary>
        public int FullDpi { get; set; }

        /// <summary>
        /// Gets or sets the image format for the generated image.
        /// </summary>
        public string ImageFormat { get; set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PdfImageGenerator"/> class.
        /// </summary>
        public PdfImageGenerator()
        {
            // Defaults are quality 100, 100 DPI and the "jpg" format. All three are read on each
            // render call, so changes between calls take effect.
            ImageEncodingQuality = 100;
            FullDpi = 100;
            ImageFormat = "jpg";
        }

        /// <summary>
        /// Regenerates multiple images. This is useful for high-performance code. Instead of loading multiple documents and iterating over them, this just accepts the doc once, and then regenerates the images requested.
        /// </summary>
        /// <param name="ms">The ms.</param>
        /// <param name="pageNumbers">The page numbers.</param>
        /// <param name="outputPathToOverwrite">The output path to overwrite.</param>
        public void RegenerateMultipleImages(MemoryStream ms, int[] pageNumbers, string[] outputPathToOverwrite)
        {
            //create pdf
            using(var draw = new PDFDraw())
            {
                // The document is opened once, and every requested page is drawn from it.
                using var doc= new PDFDoc(ms);
                
                // One ObjSet serves as the factory for the per-page option dictionaries.
                var set = new ObjSet();
                draw.SetDPI(FullDpi);
                
                // pageNumbers and outputPathToOverwrite are parallel arrays: entry i of each
                // belongs together, so the path array must be at least as long as the page array.
                // Page numbers are 1-based, as GetPage uses them.
                for (int i = 0; i < pageNumbers.Length; i++)
                {
                    var page = doc.GetPage(pageNumbers[i]);
                    // A fresh dictionary per page carries the ImageQuality option that Export
                    // reads.
                    var options = set.CreateDict();
                    options.PutNumber("ImageQuality", ImageEncodingQuality);
                    // Any existing file at the target path is removed first. A failed delete is
                    // ignored, and Export is still attempted.
                    DeleteTempFile(outputPathToOverwrite[i]);
                    // Renders the page at FullDpi in ImageFormat into exactly the given path, so
                    // the caller chooses the file name and extension.
                    draw.Export(page, outputPathToOverwrite[i], ImageFormat, options);
                    
                    //Raise Event (Notify service that the file has changed and needs uploading) - Img Generation, and pdf storing are separate operations.
                    ImageGenerated?.Invoke(outputPathToOverwrite[i]);
                }
            }
        }
        
        /// <summary>
        /// Regenerates the single image.
        /// </summary>
        /// <param name="ms">The ms.</param>
        /// <param name="pageNumber">The page number.</param>
        /// <param name="outputPathToOverwrite">The output path to overwrite.</param>
        public void RegenerateSingleImage(MemoryStream ms, int pageNumber, string outputPathToOverwrite)
        {
             // Same steps as RegenerateMultipleImages for one page: open the document, set the
             // DPI, delete the old file, export, then notify.
             using var draw = new PDFDraw();
             
            //create pdf
             using var doc= new PDFDoc(ms);
            
            var set = new ObjSet();
            draw.SetDPI(FullDpi);
            
            
            // pageNumber is 1-based, matching the page loop in GenerateImagesInternal.
            var page = doc.GetPage(pageNumber);

            var options = set.CreateDict();
            options.PutNumber("ImageQuality", ImageEncodingQuality);
            DeleteTempFile(outputPathToOverwrite);
            draw.Export(page, outputPathToOverwrite, ImageFormat, options);
            
            //Raise Event (Notify service that the file has changed and needs uploading) - Img Generation, and pdf storing are separate operations.
            ImageGenerated?.Invoke(outputPathToOverwrite);
        }
        /// <summary>
        /// Generates preview images for all the pages, using the given format and quality. it returns a list of generated images.
        /// </summary>
        /// <param name="ms">The ms.</param>
        /// <param name="outputFolderPath">The output folder path.</param>
        /// <returns></returns>
        public List<GeneratedImage> GenerateImages(MemoryStream ms, string outputFolderPath)
        {
            //create images
            var generatedImages = GenerateImagesInternal(ms, outputFolderPath);
            // Rewinds the stream after rendering so the document used for page sizes is read from
            // its start.
            ms.Position = 0;
            
            //Pages
            var pages = GetPageSizes(ms);
            // Images are sorted by their 1-based page Index so that position i lines up with
            // pages[i], which GetPageSizes returns in document order. For a three-page file, Index
            // 1 pairs with pages[0].
            var orderedGeneratedImages = generatedImages.OrderBy(x => x.Index).ToList();
            for (int i = 0; i < orderedGeneratedImages.Count; i++)
            {
                // Pixel size is the page size at FullDpi, the DPI the images were rendered at, and
                // is truncated to whole pixels by the int casts, so a width of 816.7 becomes 816.
                var pixels = new Conversions().PointsToPixels(pages[i].PageSizeInPoints, FullDpi);
                orderedGeneratedImages[i].Size = new System.Drawing.Size((int) pixels.Width, (int) pixels.Height);
            }

            // The sorted list holds the same GeneratedImage objects, so the sizes set above also
            // appear in this unsorted list.
            return generatedImages;
        }

        /// <summary>
        /// Gets the sizes of the pages. the size of a page varies depending on its real content size, so the page array needs to be retrieved separately from the generated images.
        /// The pages are returned in order.
        /// </summary>
        /// <param name="ms">The MS.</param>
        /// <returns></returns>
        public List<PdfPageInformation> GetPageSizes(MemoryStream ms)
        {
            // Convenience overload that opens the stream as a PDFDoc and defers to the PDFDoc
            // overload.
            using var doc=new PDFDoc(ms);
            var pages = GetPageSizes(doc);
            
            return pages;
        }

        /// <summary>
        /// Gets the sizes of the pages. the size of a page varies depending on its real content size, so the page array needs to be retrieved separately from the generated images.
        /// </summary>
        /// <param name="pdfDocument">The PDF document.</param>
        /// <returns></returns>
        public List<PdfPageInformation> GetPageSizes(PDFDoc pdfDocument)
        {
            // Holds one entry per page in document order, each built by ProcessPage. An empty
            // document gives an empty list.
            var pageInformation = new List<PdfPageInformation>();
            var iterator = pdfDocument.GetPageIterator();
            while (iterator.HasNext())
            {
                // Next is called only after the current page is processed, so the first page is
                // included.
                var page = iterator.Current();
                pageInformation.Add(ProcessPage(page));
                iterator.Next();
            }

            return pageInformation;
        }
    
        //Deletes a temp input/output file from disk. no errors thrown, if the file fails to delete, it will just not be deleted.
        //usually we don;t care since we use a GUID to generate temp files.
        private void DeleteTempFile(string file)
        {
            try{
                // File.Delete does nothing when the file is absent. The empty catch also swallows
                // locked-file, permission and bad-path errors.
                File.Delete(file);
            }
            catch
            {
            }
        }
        
        //generates the preview images for a pdf.
        //returns the paths to the generated images.
        private List<GeneratedImage> GenerateImagesInternal(MemoryStream ms, string outputFolderPath)
        {
            var result = new List<GeneratedImage>();
            using var draw = new PDFDraw();
            
            //create pdf
            using var pdfDoc= new PDFDoc(ms);
            // Pages are drawn from 1 through GetPageCount, the 1-based numbering that GetPage
            // uses.
            var pageCount = pdfDoc.GetPageCount();

            //Need to set image quality, otherwise it will produce very low quality images.
            var set = new ObjSet();
            
            //Iterate over pages
            for (int i = 1; i <= pageCount; i++)
            {
                // The DPI is reapplied from FullDpi on every page.
                draw.SetDPI(FullDpi);
                var page = pdfDoc.GetPage(i);
                // The per-page options dictionary carries the ImageQuality value, as in the
                // regenerate methods.
                var options = set.CreateDict();
                options.PutNumber("ImageQuality", ImageEncodingQuality);

                //create temp image, level of indirection so we can "write the image part" to the upload stream.
                string filePath = outputFolderPath + Guid.NewGuid() + "_" + i.ToString() + "." + ResultImageExtension();
                
                //Export image to output path.
                draw.Export(page, filePath, ImageFormat, options);
                
                // Path was built by appending a new GUID, the page number and ResultImageExtension
                // straight onto outputFolderPath, so that folder path needs its trailing
                // separator. Index keeps the page number so GenerateImages can sort the images and
                // pair them with sizes.
                result.Add(new GeneratedImage{Path = filePath, Index = i});
                    
                //Raise Event (Notify service that the file has changed and needs uploading) - Img Generation, and pdf storing are separate operations.
                ImageGenerated?.Invoke(filePath);
            }
            
            // Returned in page order. Nothing is deleted here, so the caller owns the written
            // files.
            return result;
        }
        
        private string ResultImageExtension()
        {
            // The check ignores case, so "TIFF" and "tiff" both select the tiff suffix.
            var forceTiff = this.ImageFormat.ToLower() == "tiff";

            // The chosen suffix only goes into the generated file name; the render format still
            // comes from ImageFormat.
            var extension = "";
            if (forceTiff)
            {
                extension = "tiff";
            }
            else
            {
                extension = this.ImageFormat.ToLower();
            }

            return extension;
        }
        
        //Retrieves page information.
        //Useful for generation and rendering purposes, as well as pending document editing and publishing.
        private PdfPageInformation ProcessPage(Page page)
        {
            // Stays 0 when the rotation matches none of the four cases.
            var pageRotationInt = 0;
            var rotation = page.GetRotation();

            // Maps PDFTron's rotation enum to degrees, so e_90 gives 90. GetSizeByRotation later
            // uses that value to decide whether to swap width and height.
            switch (rotation)
            {
                case Page.Rotate.e_0:
                {
                    pageRotationInt = 0;
                    break;
                }
                case Page.Rotate.e_90:
                {
                    pageRotationInt = 90;
                    break;
                }
                case Page.Rotate.e_180:
                {
                    pageRotationInt = 180;
                    break;
                }
                case Page.Rotate.e_270:
                {
                    pageRotationInt = 270;
                    break;
                }
            }
            //When no crop box is set, the media box is used instead.
            var cropBox = page.GetCropBox() ??  page.GetMediaBox();
            

            var pageInformation = new PdfPageInformation();
            // Rotation and sizes are written through internal setters, so only this assembly fills
            // in a PdfPageInformation.
            pageInformation.SetRotation(pageRotationInt);
            // Page size comes from PDFTron's page width and height, in points.
            pageInformation.SetPageSizeInPoints(new SizeX(page.GetPageWidth(), page.GetPageHeight()));
            // Taking the absolute value of the corner differences gives width and height whatever
            // the corner order. A crop box from x1=612 to x2=0 still yields a width of 612.
            pageInformation.SetCropBoxSizeInPoints(new SizeX(Math.Abs(cropBox.x2 - cropBox.x1), Math.Abs(cropBox.y2 - cropBox.y1)));

            return pageInformation;
            
        }
    }

    /// <summary>
    /// Used to write the page information. this can come from pdfDoc or xfdf. other sources may be defined later.
    /// </summary>
    public class PdfPageInformation
    {
        /// <summary>
        /// Gets the page rotation in degrees.
        /// </summary>
        public int PageRotationInDegrees { get; private set; }

        /// <summary>
        /// Sets the page rotation in degrees.
        /// </summary>
        internal void SetRotation(int rotation)
        {
            PageRotationInDegrees = rotation;
        }
        
        /// <summary>
        /// Gets the size of the page in points. check the SizeX.IsValid.
        /// </summary>
        public SizeX PageSizeInPoints { get; private set; }

        /// <summary>
        /// Sets the size of the page in points.
        /// </summary>
        internal void SetPageSizeInPoints(SizeX size)
        {
            PageSizeInPoints = size;
        }

        /// <summary>
        /// Gets the size of the page in pixels, compute as needed.
        /// </summary>
        public SizeX PageSizeInPixels
        {
            get
            {
                // Recomputed on every read from PageSizeInPoints via Conversions, with 100d passed
                // along. Nothing is cached, so a later change to the point size is reflected.
                return new Conversions().PointsToPixels(PageSizeInPoints, 100d);
            }
        }

        /// <summary>
        /// Gets the page size in pixels at 100 dpi, rounded to whole pixels.
        /// </summary>
        public System.Drawing.Size MediaboxSize => new System.Drawing.Size((int)Math.Round(PageSizeInPixels.Width), (int)Math.Round(PageSizeInPixels.Height));

        /// <summary>
        /// Gets the size of the cropbox in points, in the default rotation.
        /// </summary>
        public SizeX CropBoxSizeInPoints { get; private set; }

        /// <summary>
        /// Sets the size of the cropbox in points.
        /// </summary>
        internal void SetCropBoxSizeInPoints(SizeX size)
        {
            CropBoxSizeInPoints = size;
        }


        /// <summary>
        /// Gets the size of the crop box in points, in a rotation free manner. this means that the crop box rectangle of a page might have a 1000/700 width/height ratio, but the page as a whole might be rotated, thus the crop box here having essentially flipped width/height.
        /// useful for finding out witch physical dimenstion of a document has a given size.
        /// </summary>
        /// <returns></returns>
        public SizeX GetCropBoxSizeInPointsWithoutRotation()
        {
            // Applies the swap rule of GetSizeByRotation to the stored crop box size.
            return GetSizeByRotation(CropBoxSizeInPoints, PageRotationInDegrees);
        }
        
        /// <summary>
        /// Gets  the size of the page in points, in a rotation free manner. this means that the page rectangle of a page might have a 1000/700 width/height ratio, but the page as a whole might be rotated, thus the page here having essentially flipped width/height.
        /// useful for finding out witch physical dimenstion of a document has a given size.
        /// </summary>
        /// <returns></returns>
        public SizeX GetPageSizeInPointsWithoutRotation()
        {
            // Applies the same swap rule to the stored page size, so both rotation-free getters
            // agree for a given page.
            return GetSizeByRotation(PageSizeInPoints, PageRotationInDegrees);
        }
        
        private static SizeX GetSizeByRotation(SizeX inputSize, int rotationDegrees)
        {
            // Integer division counts whole quarter turns: 90 gives 1, 180 gives 2, 270 gives 3,
            // and 45 gives 0.
            var degreeOffset = rotationDegrees / 90;
            // Odd counts swap the axes: 90 and 270 turn a 612x792 size into 792x612, while 0 and
            // 180 keep it. A negative angle such as -90 gives -1 % 2 == -1 and is not swapped.
            var needsSwitch = degreeOffset % 2 == 1;
            SizeX result;
            if (needsSwitch == false)
            {
                result = inputSize;
            }
            else
            {
                // Returns a new SizeX with width and height exchanged.
                result = new SizeX(inputSize.Height, inputSize.Width);
            }

            return result;
        }
    }
    
    /// <summary>
    /// Represents an ordered pair of x- positive and negative, and  y-coordinates that defines a point in a two-dimensional plane.(doubles).
    /// </summary>
    public struct PointX
    {
        /// <summary>
        /// Empty variable for comparison purposes.
        /// </summary>
        public static readonly PointX Empty = new PointX(0, 0);

        /// <summary>
        /// Gets a value indicating whether is empty.
        /// </summary>
        public bool IsEmpty => this.X == 0 && this.Y == 0;

        /// <summary>
        /// Gets or sets top position.
        /// </summary>
        public double X { readonly get; set; }

        /// <summary>
        /// Gets or sets left position.
        /// </summary>
        public double Y { readonly get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="PointX"/> struct.
        /// </summary>
        /// <param name="x">The top position.</param>
        /// <param name="y">The left position.</param>
        public PointX(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        public override bool Equals(object obj)
        {
            // Any object that is not a PointX, including null, compares unequal.
            if (!(obj is PointX))
            {
                return false;
            }

            PointX comp = (PointX)obj;
            // Coordinates are compared with exact double equality, so 0.1 + 0.2 and 0.3 count as
            // different points.
            return comp.X == this.X &&
                   comp.Y == this.Y &&
                   comp.GetType().Equals(this.GetType());
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
        /// </summary>
        /// <returns>A <see cref="string"/> that represents the current <see cref="object"/>.</returns>
        public override string ToString()
        {
            // Formats with the current culture, so the decimal separator follows the thread's
            // culture, as in "{X=1.5, Y=2}" or "{X=1,5, Y=2}". The doubled braces emit literal
            // braces.
            return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{{X={0}, Y={1}}}", X, Y);
        }
    }
}
