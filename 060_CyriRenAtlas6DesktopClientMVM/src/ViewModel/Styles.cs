/*
 * Backs an image style inspector: it exposes the image's Stretch setting as selectable
 * StretchViewModel items, plus a command that replaces the image from a file. StretchViewModel
 * holds one shared instance per Stretch value, built in its static constructor. GetItem maps the
 * image's enum value back to that instance, so the inspector's selection and Values refer to the
 * same objects.
 */
using System;
using System.Windows;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Layouts;
using CyriRen.Atlas6.DesktopClient.MVM.ViewModel.Tabs;

namespace CyriRen.Atlas6.DesktopClient.MVM.ViewModel
{
    public class ImageStyleInspectorViewModel : ViewModelBase, IStyleInspector
    {
        public ImageContentViewModel Image { get; set; }

        /// <summary>
        /// Nothing is stored here: the getter reads Image.Stretch each time, and the setter writes
        /// through to the image, treating a null selection as Uniform.
        /// </summary>
        public StretchViewModel Stretch
        {
            get { return StretchViewModel.GetItem(Image.Stretch); }
            set
            {
                var selectedItem = value ?? StretchViewModel.Uniform;
                Image.Stretch = selectedItem.Value;
                RaisePropertyChanged(()=>Stretch);
            }
        }

        private AtlasController Atlas { get; set; }
        public ImageStyleInspectorViewModel(ImageContentViewModel image, AtlasController atlas)
        {
            Image = image;
            Atlas = atlas;
        }

        public string Title
        {
            get { return "Image Options"; }
        }

        /// <summary>
        /// Creates a new command on each read. If no file is chosen in the dialog, nothing happens.
        /// An error from the dialog, the file read or Image.Load is shown to the user instead of
        /// propagating.
        /// </summary>
        public RelayCommand ChangeImageCommand
        {
            get
            {
                return new RelayCommand(() =>
                    {
                        try
                        {
                            var file = Atlas.View.ShowOpenDialog("Select image", "Image Files (*.jpg;*.jpeg;*.png)|*.jpg;*.jpeg;*.png");
                            if (file != null)
                            {
                                // The whole file is read into memory and passed along with its
                                // path.
                                Image.Load(file.FullName, System.IO.File.ReadAllBytes(file.FullName));
                            }
                        }
                        catch (Exception ex)
                        {
                            Atlas.View.ShowErrorMessage("Failed to change image", ex);
                        }
                    });
            }
        }
    }

    public class StretchViewModel
    {
        public Stretch Value { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }

        public static StretchViewModel None;
        public static StretchViewModel Fill;
        public static StretchViewModel UniformToFill;
        public static StretchViewModel Uniform;

        /// <summary>
        /// Values is filled here in the order None, Fill, Uniform, UniformToFill, and that is the
        /// order it exposes.
        /// </summary>
        static StretchViewModel()
        {
            None = new StretchViewModel(Stretch.None, "None", "The image preserves its original size");
            Fill = new StretchViewModel(Stretch.Fill, "Fill", "The image is resized to fill the container. The aspect ratio is not preserved.");
            Uniform = new StretchViewModel(Stretch.Uniform, "Uniform", "The image is resized to fit while preserving its native aspect ratio");
            UniformToFill = new StretchViewModel(Stretch.UniformToFill, "Uniform To Fill", "The image is resized to fill while preserving its native aspect ratio.");
            Values = new[]{None, Fill, Uniform, UniformToFill};
        }

        public StretchViewModel(Stretch value, string label, string description)
        {
            Value = value;
            Label = label;
            Description = description;
        }

        public static StretchViewModel[] Values { get; set; }

        /// <summary>
        /// Returns the shared instance, never a new one. A Stretch value outside the four handled
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static StretchViewModel GetItem(Stretch stretch)
        {
            switch (stretch)
            {
                case Stretch.None:
                    return None;
                case Stretch.Fill:
                    return Fill;
                case Stretch.Uniform:
                    return Uniform;
                case Stretch.UniformToFill:
                    return UniformToFill;
            }

            throw new ArgumentOutOfRangeException("stretch", stretch, null);
        }
    }
    
}
