/*
 * Encodes a string as a QR code, shows it in a borderless, maximized, topmost modal window, and
 * keeps a snapshot of the QR panel for printing. Callers construct the dialog and then call
 * ShowQRCode. That method encodes the text and turns the GDI+ bitmap into a WPF BitmapImage
 * through a PNG memory stream. It assigns the result to the QRCode image and then blocks in
 * ShowDialog until OkButton_Click closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop; 
using System.Threading;                     //thread用で必要
using System.Diagnostics;
using System.Reflection;
using System.Drawing;
using Logging;

namespace Dorvoza
{
    /// <summary>
    /// Interaction logic for QRCodeDialog.xaml
    /// </summary>
    public partial class QRCodeDialog : System.Windows.Window {
        public Bitmap HardCopy {
            get; set;
        }

        public QRCodeDialog() {
            InitializeComponent();
            this.WindowStyle = System.Windows.WindowStyle.None;
            this.WindowState = System.Windows.WindowState.Maximized;
            this.Topmost = true;
            this.Title = string.Format("QRコード - {0}", System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
            this.DataContext = this;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Width and height are the requested image size and margin is the encoder's quiet-zone
        /// setting; OK is returned however the window was closed.
        /// </summary>
        public MessageDialog.Result ShowQRCode(string qr_text, int width = 300, int height = 300, int margin = 1) {
            var writer = new ZXing.QrCode.QRCodeWriter();
            var qr_writer = new ZXing.BarcodeWriter {
                Format = ZXing.BarcodeFormat.QR_CODE,
                // UTF-8, because ZXing's default byte encoding (ISO-8859-1) drops Japanese text.
                Options = new ZXing.QrCode.QrCodeEncodingOptions {
                    Height = height,
                    Width = width,
                    Margin = margin,
                    CharacterSet = "UTF-8"
                }
            };
            var qr_image = qr_writer.Write(qr_text);
            // qr_image can be disposed at the end of this block because Save has already copied
            // its pixels into the stream.
            using (qr_image)
            using (var imageStream = new System.IO.MemoryStream()) {
                qr_image.Save(imageStream, System.Drawing.Imaging.ImageFormat.Png);
                var _imageSource = new System.Windows.Media.Imaging.BitmapImage();
                _imageSource.BeginInit();
                // Save leaves the stream position at the end, so it must be rewound or the decoder
                // reads no data.
                imageStream.Seek(0, System.IO.SeekOrigin.Begin);
                _imageSource.StreamSource = imageStream;
                // OnLoad decodes the whole stream during EndInit, so the image stays valid after
                // the using block disposes the stream.
                _imageSource.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                _imageSource.EndInit();
                this.QRCode.Source = _imageSource;
                Log.Debug("{0}x{1} image created", _imageSource.Width, _imageSource.Height);
            }
            Log.Debug("open");
            // Window_Loaded runs inside this call.
            this.ShowDialog();
            Log.Debug("close");
            return MessageDialog.Result.OK;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Loaded fires after ShowQRCode has set the image source, so the snapshot already
            // contains the QR code.
            HardCopy = (Bitmap)PrintUtil.GetUIImage(this.QRCodePanel, 1.0, 100).Clone();
        }
    }
}
