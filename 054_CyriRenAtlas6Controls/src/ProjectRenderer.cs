/*
 * Renders a project to a PNG thumbnail off screen. The project is wrapped in a ProjectViewModel
 * whose logical parent is this renderer and shown through a ProjectThumbnail control, which is
 * measured and arranged at its natural size. The control is hosted in an HwndSource so WPF can
 * render it, then drawn into a bitmap whose encoded bytes and pixel size are returned. As the view
 * model's logical parent, the renderer also answers GetIsLoadContentAsyncMessage queries through
 * Handle.
 */
using CyriRen.Atlas6.Common;
using CyriRen.Atlas6.Controls.MVM.Common;
using CyriRen.Atlas6.Controls.MVM.Projects;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using CyriRen.Atlas6.Controls.Projects;
using System.IO;
using CyriRen.Atlas6.Controls.MVM.Projects.Pages.Contents;
using CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects;

namespace CyriRen.Atlas6.Controls
{
    public class ProjectRenderer : INode
    {
        public CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Image Render(Project projectModel)
        {
            var projectViewModel = ToViewModel(projectModel);

            try
            {
                var projectThumbnail = new ProjectThumbnail
                {
                    DataContext = projectViewModel,
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1),
                    Margin = new Thickness(1)
                };

                var cc = new ContentControl();
                cc.Content = projectThumbnail;
                // Infinite space lets the thumbnail report its natural size, which then serves as
                // both the arrange rectangle and the bitmap size.
                cc.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                var desiredSize = cc.DesiredSize;

                cc.Arrange(new Rect(desiredSize));
                cc.ApplyTemplate();

                var visual = cc;
                const double dpi = 96;

                // The HwndSource gives the visual a presentation source, and the empty SystemIdle
                // invoke waits until work queued at higher priorities, such as layout and
                // rendering, has run.
                using (var source = new HwndSource(new HwndSourceParameters()))
                {
                    source.RootVisual = visual;

                    // Forces render
                    Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.SystemIdle, new Action(() => { }));

                    // At 96 dpi one device-independent unit is one pixel; sizes are truncated, so
                    // a width of 120.6 gives 120 pixels.
                    var bitmap = new RenderTargetBitmap((int)desiredSize.Width, (int)desiredSize.Height, dpi, dpi, PixelFormats.Default);
                    bitmap.Render(cc);
                    bitmap.Freeze();

                    var pe = new PngBitmapEncoder();
                    pe.Frames.Add(BitmapFrame.Create(bitmap));

                    using (var stream = new MemoryStream())
                    {
                        pe.Save(stream);

                        stream.Flush();
                        stream.Position = 0;

                        return new CyriRen.Atlas6.Common.PCL.PresentationLayer.Projects.Image(stream.ToArray(), (int)desiredSize.Width, (int)desiredSize.Height);

                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and reported to the caller as a null image.
                AtlasEventLog.Write($"Failed to render thumbnail for presentation '{projectViewModel.FileName}'", ex, EventLogEntryType.Error);
                return null;
            }

        }

        private ProjectViewModel ToViewModel(Project project)
        {
            var model = new ProjectViewModel(project);
            model.LogicalParent = this;

            return model;
        }

        #region INode
        public INode LogicalParent { get; set; }

        /// <summary>
        /// Marks a GetIsLoadContentAsyncMessage as handled with a false result; all other messages
        /// are ignored.
        /// </summary>
        public void Handle(INodeMessage message)
        {
            if (message is GetIsLoadContentAsyncMessage)
            {
                var m = (GetIsLoadContentAsyncMessage)message;
                m.Handled = true;
                m.Result = false;
            }
        }
        #endregion
    }
}
