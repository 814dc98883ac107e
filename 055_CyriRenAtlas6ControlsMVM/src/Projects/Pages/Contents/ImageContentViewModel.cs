/*
 * Wraps one image's bytes for display and editing. The constructor or the public Load decodes the
 * bytes into a frozen BitmapImage, or records an error message when decoding fails, and keeps the
 * raw bytes as well. FromModel builds the view model from a stored ImageContent and turns its text
 * layout settings back into WPF enums. ToModel does the reverse and writes the picture out as PNG.
 * Stretch and the two alignments travel with the image as enum names.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents
{
    public class ImageContentViewModel : ContentViewModelBase
    {
        /// <summary>
        /// Non-empty only after a failed decode; HasError is derived from it.
        /// </summary>
        private string _errorMessage;
        private string _sourceFileName;
        private BitmapImage _imageSource;
        /// <summary>
        /// Raw bytes from the last Load, kept so ToModel can fall back to them when re-encoding the
        /// decoded image fails.
        /// </summary>
        private byte[] _imageData;

        public BitmapImage ImageSource
        {
            get { return _imageSource; }
            set { Set(() => ImageSource, ref _imageSource, value); }
        }

        /// <summary>
        /// These defaults match the fallbacks FromModel uses when a stored name cannot be parsed.
        /// </summary>
        private Stretch _stretch = Stretch.Uniform;
        private HorizontalAlignment _horizontalAlignment = HorizontalAlignment.Stretch;
        private VerticalAlignment _verticalAlignment = VerticalAlignment.Stretch;

        public ImageContentViewModel(byte[] data)
        {
            Load(data);
        }

        private void Load(byte[] data)
        {
            // Stored before decoding so the bytes survive even when decoding fails.
            _imageData = data;
            try
            {
                // Cleared first so that a successful reload drops an error left by an earlier
                // failed one.
                ErrorMessage = string.Empty;
                var image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(data);
                image.EndInit();
                // Freezing makes the bitmap read-only, so WPF lets it be used from other threads
                // and skips change tracking for it.
                image.Freeze();
                
                ImageSource = image;
            }
            catch (Exception)
            {
                // Any failure, including null data (MemoryStream rejects null) or bytes no decoder
                // accepts, leaves no image and a message that makes HasError true.
                ImageSource = null;
                ErrorMessage = "Failed to load image";
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                Set(() => ErrorMessage, ref _errorMessage, value);
                // HasError is computed from ErrorMessage, so its change has to be announced here
                // by hand.
                RaisePropertyChanged(() => HasError);
            }
        }

        public bool HasError
        {
            get { return !(string.IsNullOrEmpty(ErrorMessage)); }
        }

        public string SourceFileName
        {
            get { return _sourceFileName; }
            set { Set(() => SourceFileName, ref _sourceFileName, value); }
        }

        public void Load(string file, byte[] data)
        {
            // The name is set after decoding and is kept even when decoding failed.
            Load(data);
            SourceFileName = file;
        }

        public static ImageContentViewModel FromModel(ImageContent content)
        {
            var data = content.ImageData;
            Stretch stretch;
            // Enum.TryParse is case-sensitive here. For example "UniformToFill" parses, while
            // "uniformtofill", null or "Bogus" fall back to Uniform.
            if (!Enum.TryParse(content.Stretch, out stretch))
            {
                stretch = Stretch.Uniform;
            }

            HorizontalAlignment horizontalAlignment;
            if (!Enum.TryParse(content.HorizontalAlignment, out horizontalAlignment))
            {
                horizontalAlignment = HorizontalAlignment.Stretch;
            }

            VerticalAlignment verticalAlignment;
            if (!Enum.TryParse(content.VerticalAlignment, out verticalAlignment))
            {
                verticalAlignment = VerticalAlignment.Stretch;
            }

            // The initializer runs after the constructor has already decoded the data, so these
            // settings are applied to a loaded view model.
            return new ImageContentViewModel(data) {Stretch = stretch, SourceFileName = content.SourceFileName, HorizontalAlignment = horizontalAlignment, VerticalAlignment = verticalAlignment };
        }

        public void GotFocused()
        {
            // A layout's Handle answers this message by selecting the container whose
            // DisplayedContent is this object.
            Handle(new ContentSelectionChangedMessage(this));
        }

        public ImageContent ToModel()
        {
            byte[] data;
            try
            {
                // The bitmap is re-encoded, so the stored bytes become PNG whatever format was
                // originally loaded.
                var encoder = new PngBitmapEncoder();
                var frame = BitmapFrame.Create(ImageSource);
                encoder.Frames.Add(frame);

                var stream = new MemoryStream();
                encoder.Save(stream);
                data = stream.ToArray();
            }
            catch
            {
                // Reached, for example, when ImageSource is null after a failed load, because
                // BitmapFrame.Create rejects null. The original bytes are then saved unchanged.
                data = _imageData;
            }

            // The enum names written here are the ones FromModel parses back, so a save and reload
            // keeps the layout settings.
            return new ImageContent
            {
                ImageData = data,
                Stretch = Stretch.ToString(),
                SourceFileName = this.SourceFileName,
                HorizontalAlignment = HorizontalAlignment.ToString(), 
                VerticalAlignment = VerticalAlignment.ToString()
            };
        }

        public Stretch Stretch
        {
            get { return _stretch; }
            set { Set(() => Stretch, ref _stretch, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set { Set(() => HorizontalAlignment, ref _horizontalAlignment, value); }
        }

        public VerticalAlignment VerticalAlignment
        {
            get { return _verticalAlignment; }
            set { Set(() => VerticalAlignment, ref _verticalAlignment, value); }
        }
    }
}
