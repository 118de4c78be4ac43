/*
 * A WPF control that shows one remote image as a clickable tile. Init sizes the border, stores the
 * URL, wires the click and starts the download without awaiting it. LoadImageAsync fetches the
 * image over HTTP, decodes it on a worker thread and assigns the result to the image brush. A
 * click opens or reuses the preview window held by App, at this tile's position.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Quavarel.VividPopup.Wpf.Core;
using static Quavarel.VividPopup.Wpf.Core.PopupData;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// ImageButtonControl.xaml 的交互逻辑
    /// </summary>
    public partial class ImageButtonControl : UserControl
    {
        public App App { get; set; }

        public string ImageUrl { get; set; }

        public ImageButtonControl()
        {
            InitializeComponent();
        }

        public void Init(App app,double width,double height, string url,ImageInfos infos,int pos)
        {
            App = app;

            MainBorder.Width = width;

            MainBorder.Height = height;

            ImageUrl = url;

            // The lambda captures infos and pos, so each click previews the same list starting at
            // this tile's index.
            MainButton.Click += (sender, args) => PreviewImage(infos,  pos);

            // The task is not awaited, so Init returns before the image arrives; errors are logged
            // inside LoadImageAsync.
            LoadImageAsync();
        }

        public async Task LoadImageAsync()
        {
            var client = new HttpClient();

            try
            {
                var response = await client.GetAsync(ImageUrl);

                var stream = await response.Content.ReadAsStreamAsync();

                var image = await Task.Run(() =>
                {
                    try
                    {
                        // OnLoad makes EndInit read the whole stream, which is why it can be
                        // disposed right after.
                        var bitmap = new BitmapImage
                        {
                            CacheOption = BitmapCacheOption.OnLoad,

                            CreateOptions = BitmapCreateOptions.IgnoreImageCache
                        };

                        bitmap.BeginInit();

                        bitmap.StreamSource = stream;

                        bitmap.EndInit();

                        // Freezing lets a bitmap built on the worker thread be used by the brush
                        // outside that thread.
                        bitmap.Freeze();

                        stream.Dispose();

                        return bitmap;
                    }
                    catch (Exception e)
                    {
                        Extend.Log(e);
                        // Returning null leaves the brush unchanged.
                        return null;
                    }

                });

                if (image != null)
                    MainImageBrush.ImageSource = image;
            }
            catch (Exception ex)
            {
                Extend.Log(ex);
            }
        }

        public void PreviewImage(ImageInfos infos,int pos)
        {
            // A single preview window is shared through App: it is created and shown once, later
            // clicks reinitialize and activate it.
            if (App.ImagePreviewWindow is null)
            {
                App.ImagePreviewWindow = new ImagePreviewWindow(App);

                App.ImagePreviewWindow.Init(infos,  pos);

                App.ImagePreviewWindow.Show();
            }
            else
            {
                App.ImagePreviewWindow.Init(infos,  pos);

                App.ImagePreviewWindow.Activate();
            }
        }
    }
}
