/*
 * Turns WPF content into a GDI+ bitmap and prints bitmaps. GetUIImage renders an element at a
 * chosen scale into a System.Drawing bitmap. One PrintBitmap overload prints through the Windows
 * Forms dialog and a PrintDocument. The other prints through the WPF dialog by placing the image
 * on a Canvas the size of the page.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;

using System.Windows.Controls;
using System.Printing;

namespace Dorvoza
{
    static public class PrintUtil
    {
        /// <summary>
        /// The pixel size is RenderSize times scale, truncated. For example, a 200.6x100 element at
        /// scale 2 gives a 401x200 bitmap.
        /// </summary>
        static public Bitmap GetUIImage(this System.Windows.UIElement source, double scale, int quality)
        {
            double actualHeight = source.RenderSize.Height;
            double actualWidth = source.RenderSize.Width;

            double renderHeight = actualHeight * scale;
            double renderWidth = actualWidth * scale;

            var renderTarget = new System.Windows.Media.Imaging.RenderTargetBitmap((int)renderWidth, (int)renderHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            var sourceBrush = new System.Windows.Media.VisualBrush(source);

            var drawingVisual = new System.Windows.Media.DrawingVisual();
            using (System.Windows.Media.DrawingContext drawingContext = drawingVisual.RenderOpen())
            {
                // The scale transform enlarges the unscaled rectangle painted with the element's
                // brush so it fills the scaled target.
                drawingContext.PushTransform(new System.Windows.Media.ScaleTransform(scale, scale));
                drawingContext.DrawRectangle(sourceBrush, null, new System.Windows.Rect(new System.Windows.Point(0, 0), new System.Windows.Point(actualWidth, actualHeight)));
            }
            renderTarget.Render(drawingVisual);

            // The WPF rendering reaches System.Drawing by being encoded as BMP into memory and
            // decoded back.
            var bitmapEncoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();
            bitmapEncoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(renderTarget));

            var stream = new System.IO.MemoryStream();

            bitmapEncoder.Save(stream);
            // Save leaves the position at the end, so the stream is rewound before FromStream
            // reads it.
            stream.Position = 0;

            // The stream is left open because a GDI+ image created from a stream keeps reading
            // from it.
            return System.Drawing.Image.FromStream(stream, true) as System.Drawing.Bitmap;
        }
        
        static public void PrintBitmap(Bitmap bitmap)
        {
            PrintDocument doc = new PrintDocument();
            System.Windows.Forms.PrintDialog dlg = new System.Windows.Forms.PrintDialog();
            dlg.Document = doc;

            System.Windows.Forms.DialogResult result = dlg.ShowDialog();
            if (result != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }
            // The handler is attached only after OK. Setting HasMorePages to false makes Print
            // emit a single page.
            doc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler((o, e) =>
            {
                Rectangle Area = e.MarginBounds;
                int w = Area.Width;
                int h = Area.Height;
                int pw = bitmap.Width;
                int ph = bitmap.Height;
                // Only the width is compared, and the image is never enlarged. For example, a
                // 650-wide margin and a 1300x800 bitmap give scale 0.5 and a 650x400 area at the
                // margin's top-left.
                double scale = (w < pw) ? (double)w / pw : 1.0f;
                Area.Width = (int)(pw * scale);
                Area.Height = (int)(ph * scale);

                e.Graphics.DrawImage(bitmap, Area);
                e.HasMorePages = false;
            });
            doc.Print();
        }

        static public void PrintBitmap(Bitmap bitmap, string caption, System.Windows.Point offset)
        {
            System.Windows.Controls.PrintDialog pd = new System.Windows.Controls.PrintDialog();
            bool? dlgResult = pd.ShowDialog();
            // Only an explicit false stops here; a null result still prints.
            if (dlgResult == false)
            {
                return;
            }

            PageImageableArea area = pd.PrintQueue.GetPrintCapabilities().PageImageableArea;

            //印刷の準備
            Canvas canvas = new Canvas();
            // With capabilities known, the canvas spans from the page corner to the far edge of
            // the imageable area, so canvas coordinates match the page. Otherwise it takes the
            // printable area size.
            if (area != null)
            {
                //印刷可能かつ印刷用紙全体のサイズ
                canvas.Width = area.OriginWidth + area.ExtentWidth;
                canvas.Height = area.OriginHeight + area.ExtentHeight;
            }
            else
            {
                //印刷可能なサイズ
                canvas.Width = pd.PrintableAreaWidth;
                canvas.Height = pd.PrintableAreaHeight;
            }
            
            try
            {                
                // The GDI+ bitmap reaches WPF as a BitmapImage decoded from an in-memory BMP.
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                bitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                ms.Position = 0;

                System.Windows.Media.Imaging.BitmapImage bitmapImage;
                bitmapImage = new System.Windows.Media.Imaging.BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = ms;
                bitmapImage.EndInit();

                System.Windows.Controls.Image image = new System.Windows.Controls.Image();
                image.Source = bitmapImage;
                canvas.Children.Add(image);

                // The offset places the image relative to the canvas's top-left corner.
                image.Margin = new System.Windows.Thickness(offset.X, offset.Y, 0, 0);

                // A canvas that is not shown gets no layout, so it is measured and arranged here.
                canvas.Measure(new System.Windows.Size(canvas.Width, canvas.Height));
                canvas.Arrange(new System.Windows.Rect(0, 0, canvas.Width, canvas.Height));
                pd.PrintVisual(canvas, caption);
            }
            catch (Exception ex)
            {
                // Errors while building or printing are shown in a message box instead of being
                // thrown.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

    }
}
