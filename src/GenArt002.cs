/*
 * Loads a JPEG portrait into a 24-bit BGR byte array and samples its red channel on a 40-pixel
 * grid inside a margin. For each sample it draws a square, light gray when red is above 128 and
 * black otherwise, on a canvas zoom times the image size. The MainWindow constructor runs the
 * whole pipeline in order: load the image, size the canvas from it, draw the squares, add the
 * signature, then render and save to the working directory before closing.
 */
using System;
using System.Windows;
using System.IO;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GenArt002
{
    /// interaction logic for App.xaml
    public partial class App
    {
    }

    /// interaction logic for MainWindow.xaml
    public partial class MainWindow
    {
        // Set the art title, the input image file name, and your name here.
        // Don't touch the other settings.
        static string title = "Nadia 40 Black Gray";
        static string inputFile = "NadiaPortrait1.jpg";
        static string artist = "J. Doe";
        double margin = 50;
        int zoom = 3;
        Brush backgroundColor = Brushes.White;
        string format = ".png";

        string currentDirectory = Environment.CurrentDirectory + @"\";
        /// <summary>
        /// Built at field initialization from the static title, the current year and the artist.
        /// </summary>
        string signature = string.Format("{0} - {1} {2}", title, DateTime.Today.Year, artist);

        public MainWindow()
        {
            InitializeComponent();
            
            InputImage InputImage = new InputImage(currentDirectory + inputFile);
            // Canvas size is image pixels times zoom, so a 400x600 image at zoom 3 gives a
            // 1200x1800 canvas.
            GenArtCanvas genArtCanvas = new GenArtCanvas(InputImage.Width * zoom, InputImage.Height * zoom, backgroundColor);

            genArtCanvas.Generate(zoom, InputImage, margin);
            genArtCanvas.Sign(zoom, signature, margin);
            genArtCanvas.Save(currentDirectory + title + format);
            
            Close();
        }
    }

    /// <summary>
    /// A canvas sized at construction; Save renders only the children added before it is called, so
    /// Generate and Sign must run first.
    /// </summary>
    public class GenArtCanvas : Canvas
    {
        public GenArtCanvas(double Width, double Height, Brush BackgroundColor)
        {
            this.Width = Width;
            this.Height = Height;
            this.Background = BackgroundColor;
        }

        
        public void Generate(int Zoom, InputImage InputImage, double Margin)
        {
            Generator.ImageBaseShapes(this, InputImage, Zoom, Margin);
        }

        public void Sign(int Zoom, string Signature, double Margin)
        {
            // Description of this work
            Label signatureLabel = new Label() { Content = Signature, FontSize = (int)(this.Height * 1 / 100), Foreground = Brushes.Black };
            signatureLabel.Measure(new Size(Double.MaxValue, Double.MaxValue));
            this.Children.Add(signatureLabel);
            // Left works out to Width - (Margin - 11) * Zoom - label width, so margin 50 at zoom 3
            // ends the label 117 units from the right edge; the top offset uses Margin unzoomed.
            Canvas.SetLeft(signatureLabel, this.Width + 11 * Zoom - Margin * Zoom - signatureLabel.DesiredSize.Width); Canvas.SetTop(signatureLabel, this.Height - Margin - signatureLabel.DesiredSize.Height);
        }

        public void Save(string OutputFileName)
        {
            BitmapEncoder OutputImage = null;
            Size imageSize = new Size(Width, Height);
            // The canvas is never shown, so layout is run here to give it a size before rendering.
            Measure(imageSize);
            Arrange(new Rect(imageSize));
            // At 96 DPI one layout unit is one pixel, so the bitmap matches Width and Height
            // truncated to integers.
            RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)imageSize.Width, (int)imageSize.Height, 96, 96, PixelFormats.Pbgra32);
            renderTargetBitmap.Render(this);
            using (FileStream outputFileStream = new FileStream(OutputFileName, FileMode.Create))
            {
                // The extension match ignores case; any extension not listed, such as ".tif",
                // falls back to BMP.
                if (OutputFileName.ToUpper().EndsWith(".PNG")) OutputImage = new PngBitmapEncoder();
                if (OutputFileName.ToUpper().EndsWith(".JPG") || OutputFileName.ToUpper().EndsWith(".JPEG")) OutputImage = new JpegBitmapEncoder();
                if (OutputFileName.ToUpper().EndsWith(".TIFF")) OutputImage = new TiffBitmapEncoder();
                if (OutputImage == null) OutputImage = new BmpBitmapEncoder();
                OutputImage.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
                OutputImage.Save(outputFileStream);
            }
        }
    }

        public class Generator
    {
        public static void ImageBaseShapes(Canvas Canvas, InputImage InputImage, int Zoom, double Margin)
        {
            // Loops run in source-pixel coordinates, inclusive at the far margin: width 400 with
            // margin 50 samples X = 50, 90, ..., 330.
            for (double Y = Margin; Y <= InputImage.Height - Margin; Y += 40)
                for (double X = Margin; X <= InputImage.Width - Margin; X += 40)
                {
                    // At zoom 3 each square is 66 units wide, centred on the zoomed sample point,
                    // leaving 54-unit gaps on a 120-unit grid. A red value of exactly 128 gives
                    // black.
                    Rectangle rectangle = new Rectangle() { Width = Zoom * 22, Height = Zoom * 22, Fill = InputImage.RedValue(new Point(X, Y)) > 128 ? Brushes.LightGray : Brushes.Black };
                    Canvas.Children.Add(rectangle);
                    Canvas.SetLeft(rectangle, X * Zoom - rectangle.Width / 2); Canvas.SetTop(rectangle, Y * Zoom - rectangle.Height / 2);
                }
        }
    }

    /// <summary>
    /// Decodes its file once in the constructor and exposes the raw pixels with their dimensions as
    /// public fields.
    /// </summary>
    public class InputImage
    {
        public byte[] Pixels;
        public int Width;
        public int Height;

        public InputImage(string InputFileName)
        {
            Open(InputFileName);
        }

        void Open(string InputFileName)
        {
            using (FileStream inputFileStream = new FileStream(InputFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                // Only JPEG input can be decoded here, and only the first frame is used. It is
                // converted to 24-bit BGR, so grayscale and CMYK input read the same way as colour.
                BitmapSource inputImage = new FormatConvertedBitmap(new JpegBitmapDecoder(inputFileStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default).Frames[0], PixelFormats.Bgr24, null, 0);
                Width = inputImage.PixelWidth; Height = inputImage.PixelHeight;
                // For Bgr24, (24 + 7) / 8 gives 3 bytes per pixel, so rows are packed with no
                // padding and Pixels holds Width * Height * 3 bytes.
                int stride = Width * ((inputImage.Format.BitsPerPixel + 7) / 8);
                Pixels = new byte[Height * stride];
                inputImage.CopyPixels(Pixels, stride, 0);
            }
        }

        public byte RedValue(Point Point)
        {
            // Offset 2 selects red because the bytes are stored blue, green, red.
            return Pixels[PixelPos(Point, 2)];
        }

        public byte GreenValue(Point Point)
        {
            return Pixels[PixelPos(Point, 1)];
        }

        public byte BlueValue(Point Point)
        {
            return Pixels[PixelPos(Point, 0)];
        }

        // return the position in Pixels of Red, Green, or Blue for this Point
        int PixelPos(Point Point, int RgbDelta = 0)
        {
            // Coordinates are truncated to integers, so (10.7, 2) in a 100-wide image gives 3 *
            // (200 + 10) = 630 before the channel offset.
            return 3 * ((int)Point.Y * Width + (int)Point.X) + RgbDelta;
        }

        public Color PixelColor(Point Point)
        {
            // Points outside the image return white instead of indexing into Pixels.
            if (Point.X >= Width || Point.Y >= Height || Point.X < 0 || Point.Y < 0) return Colors.White;
            return Color.FromRgb(RedValue(Point), GreenValue(Point), BlueValue(Point));
        }
    }
}
