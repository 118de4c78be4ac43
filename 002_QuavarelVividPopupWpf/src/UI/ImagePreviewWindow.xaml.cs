using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// Shows one picture of a post at a time, fitted to the screen, with stepping and saving.
    /// </summary>
    public partial class ImagePreviewWindow
    {
        private static readonly HttpClient Http = new HttpClient();

        private App App { get; }

        private PopupData.ImageInfos _infos;
        private int _pos;

        /// <summary>
        /// Bytes of the original picture on screen; null until it has loaded.
        /// </summary>
        private byte[] _originBytes;

        public ImagePreviewWindow(App app)
        {
            App = app;
            InitializeComponent();
            PrevButton.Click += (sender, args) => ShowImage(_pos - 1);
            NextButton.Click += (sender, args) => ShowImage(_pos + 1);
            SaveButton.Click += SaveButtonOnClick;
            CloseButton.Click += (sender, args) => Close();
            KeyDown += (sender, args) => { if (args.Key == Key.Escape) Close(); };
            MouseLeftButtonDown += (sender, args) => DragMove();
            // The window follows the picture's size, so it is centred again on every change.
            SizeChanged += (sender, args) =>
            {
                var area = SystemParameters.WorkArea;
                Left = area.Left + (area.Width - ActualWidth) / 2;
                Top = area.Top + (area.Height - ActualHeight) / 2;
            };
            Closed += (sender, args) => App.ImagePreviewWindow = null;
        }

        public void Init(PopupData.ImageInfos infos, int pos)
        {
            _infos = infos;
            ShowImage(pos);
        }

        private async void ShowImage(int pos)
        {
            var infos = _infos;
            var info = infos[pos];
            _pos = pos;
            _originBytes = null;
            PositionTextBlock.Text = $"{pos + 1}/{infos.Count}";
            PrevButton.IsEnabled = pos > 0;
            NextButton.IsEnabled = pos < infos.Count - 1;
            SaveButton.IsEnabled = false;
            PreviewImage.Source = null;
            StatusTextBlock.Text = "加载中…";
            StatusTextBlock.Visibility = Visibility.Visible;
            try
            {
                var origin = DownloadAsync(info.OriginUrl);
                if (!string.IsNullOrEmpty(info.ThumbUrl) && info.ThumbUrl != info.OriginUrl)
                {
                    // The thumbnail only fills the wait; if it fails or comes later it is skipped.
                    var thumb = DownloadAsync(info.ThumbUrl);
                    if (await Task.WhenAny(thumb, origin) == thumb && thumb.Status == TaskStatus.RanToCompletion && IsCurrent(infos, pos))
                        SetImage(thumb.Result.Image);
                }
                var (bytes, image) = await origin;
                // Another picture was chosen while this one loaded.
                if (!IsCurrent(infos, pos)) return;
                SetImage(image);
                _originBytes = bytes;
                SaveButton.IsEnabled = true;
                StatusTextBlock.Visibility = Visibility.Collapsed;
            }
            catch (Exception e)
            {
                Extend.Log("ImagePreviewWindow 图片加载失败", info.OriginUrl, e.Message);
                if (!IsCurrent(infos, pos)) return;
                StatusTextBlock.Text = "图片加载失败";
                StatusTextBlock.Visibility = Visibility.Visible;
            }
        }

        private bool IsCurrent(PopupData.ImageInfos infos, int pos) => infos == _infos && pos == _pos;

        /// <summary>
        /// Shows the picture at its pixel size, scaled down to fit the work area with the tool bar.
        /// </summary>
        private void SetImage(BitmapSource image)
        {
            var area = SystemParameters.WorkArea;
            var scale = Math.Min(1, Math.Min((area.Width - 16) / image.PixelWidth, (area.Height - 60) / image.PixelHeight));
            PreviewImage.Width = image.PixelWidth * scale;
            PreviewImage.Height = image.PixelHeight * scale;
            PreviewImage.Source = image;
            StatusTextBlock.Visibility = Visibility.Collapsed;
        }

        private static async Task<(byte[] Bytes, BitmapImage Image)> DownloadAsync(string url)
        {
            var bytes = await Http.GetByteArrayAsync(url);
            var image = await Task.Run(() =>
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(bytes);
                bitmap.EndInit();
                // Frozen so the bitmap built on the worker thread can be shown on the UI thread.
                bitmap.Freeze();
                return bitmap;
            });
            return (bytes, image);
        }

        private void SaveButtonOnClick(object sender, RoutedEventArgs e)
        {
            var bytes = _originBytes;
            var dialog = new SaveFileDialog { FileName = _infos[_pos].DownloadFileName };
            if (dialog.ShowDialog(this) != true) return;
            try
            {
                File.WriteAllBytes(dialog.FileName, bytes);
            }
            catch (Exception exception)
            {
                Extend.Log("ImagePreviewWindow 图片保存失败", exception.Message);
                MessageBox.Show(this, "图片保存失败：" + exception.Message);
            }
        }
    }
}
