using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// Fills its area with an image cut into nine pieces: the corners keep their size, the edges
    /// stretch along their side and the centre stretches both ways.
    /// </summary>
    public class NineGridsBorder : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundImageProperty = DependencyProperty.Register(
            nameof(BackgroundImage), typeof(BitmapSource), typeof(NineGridsBorder),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender, OnPiecesChanged));

        public static readonly DependencyProperty SizingMarginsProperty = DependencyProperty.Register(
            nameof(SizingMargins), typeof(Thickness), typeof(NineGridsBorder),
            new FrameworkPropertyMetadata(default(Thickness), FrameworkPropertyMetadataOptions.AffectsRender, OnPiecesChanged));

        public static readonly DependencyProperty DpiScaleProperty = DependencyProperty.Register(
            nameof(DpiScale), typeof(double), typeof(NineGridsBorder),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public BitmapSource BackgroundImage
        {
            get => (BitmapSource)GetValue(BackgroundImageProperty);
            set => SetValue(BackgroundImageProperty, value);
        }

        /// <summary>
        /// Widths of the corner and edge pieces, in image pixels.
        /// </summary>
        public Thickness SizingMargins
        {
            get => (Thickness)GetValue(SizingMarginsProperty);
            set => SetValue(SizingMarginsProperty, value);
        }

        /// <summary>
        /// Image pixels per layout unit.
        /// </summary>
        public double DpiScale
        {
            get => (double)GetValue(DpiScaleProperty);
            set => SetValue(DpiScaleProperty, value);
        }

        /// <summary>
        /// The nine pieces by column and row, cut again after the image or margins change; null
        /// where a piece is empty.
        /// </summary>
        private CroppedBitmap[,] _pieces;

        private static void OnPiecesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
            => ((NineGridsBorder)d)._pieces = null;

        protected override void OnRender(DrawingContext drawingContext)
        {
            var image = BackgroundImage;
            if (image == null) return;
            var margins = SizingMargins;
            // Piece bounds in image pixels, and where they go in layout units.
            var srcX = new[] { 0, (int)margins.Left, image.PixelWidth - (int)margins.Right, image.PixelWidth };
            var srcY = new[] { 0, (int)margins.Top, image.PixelHeight - (int)margins.Bottom, image.PixelHeight };
            var dstX = new[] { 0, srcX[1] / DpiScale, RenderSize.Width - (srcX[3] - srcX[2]) / DpiScale, RenderSize.Width };
            var dstY = new[] { 0, srcY[1] / DpiScale, RenderSize.Height - (srcY[3] - srcY[2]) / DpiScale, RenderSize.Height };

            if (_pieces == null)
            {
                _pieces = new CroppedBitmap[3, 3];
                for (var i = 0; i < 3; i++)
                for (var j = 0; j < 3; j++)
                {
                    var width = srcX[i + 1] - srcX[i];
                    var height = srcY[j + 1] - srcY[j];
                    if (width > 0 && height > 0)
                        _pieces[i, j] = new CroppedBitmap(image, new Int32Rect(srcX[i], srcY[j], width, height));
                }
            }

            for (var i = 0; i < 3; i++)
            for (var j = 0; j < 3; j++)
            {
                var width = dstX[i + 1] - dstX[i];
                var height = dstY[j + 1] - dstY[j];
                if (_pieces[i, j] != null && width > 0 && height > 0)
                    drawingContext.DrawImage(_pieces[i, j], new Rect(dstX[i], dstY[j], width, height));
            }
        }
    }
}
