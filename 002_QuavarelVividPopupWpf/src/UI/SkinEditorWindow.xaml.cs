/*
 * Builds a skin from a chosen PNG and the editor's text fields, lets the user preview it on the
 * popup window, and exports it as a folder. Preview swaps App.NotifyWindow.CurrentSkin to EditSkin
 * and keeps the earlier skin in BackupSkin; closing the editor puts the backup back only if the
 * preview is still showing. Export writes Config.xml and a copy of the image into a folder named
 * after the skin's display name. Preview and export both call UpdateEditSkin first so EditSkin
 * reflects the current text boxes.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Xml;
using Quavarel.VividPopup.Wpf.Core;
using Microsoft.Win32;
using Path = System.IO.Path;
using TextBox = System.Windows.Controls.TextBox;

namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class SkinEditorWindow
    {
        public Skin EditSkin { get; set; }
        /// <summary>
        /// The popup window's skin from before the preview, put back when the editor closes.
        /// </summary>
        public Skin BackupSkin { get; set; }
        /// <summary>
        /// Set in OpenImageButtonOnClick together with ImageFile; the preview needs this bitmap,
        /// and export needs the file.
        /// </summary>
        public BitmapImage EditBitmapImage { get; set; }
        public FileInfo ImageFile { get; set; }
        private App App { get; }

        public SkinEditorWindow(App app)
        {
            App = app;
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            EditSkin = new Skin(null);
            OpenImageButton.Click += OpenImageButtonOnClick;
            SizingMarginTextBox.TextChanged += SizingMarginTextBoxOnTextChanged;
            PreviewButton.Click += PreviewButtonOnClick;
            Closed += OnClosed;
            SkinOutputButton.Click += SkinOutputButtonOnClick;
            SkinBackgroundImage.SourceUpdated += SkinBackgroundImageOnSourceUpdated;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Runs the same sizing as a source update once the window has loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            SkinBackgroundImageOnSourceUpdated(this, null);
        }

        /// <summary>
        /// Sizes the image control to the bitmap's pixel size; with no image chosen it does
        /// nothing.
        /// </summary>
        private void SkinBackgroundImageOnSourceUpdated(object sender, DataTransferEventArgs e)
        {
            if (EditBitmapImage == null) return;
            SkinBackgroundImage.Height = EditBitmapImage.PixelHeight;
            SkinBackgroundImage.Width = EditBitmapImage.PixelWidth;
        }

        private void SkinOutputButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateEditSkin();
            // Export needs a chosen image, because Config.xml names the image file and the file is
            // copied next to it.
            if (ImageFile == null) return;
            var folder = new System.Windows.Forms.FolderBrowserDialog
            {
                ShowNewFolderButton = true,
            };
            folder.ShowDialog();
            // Stops here if no folder was chosen.
            if (string.IsNullOrWhiteSpace(folder.SelectedPath)) return;
            var newSkinDir = Path.Combine(folder.SelectedPath, EditSkin.DisplayName);
            // CreateDirectory does nothing if the folder already exists, and CopyTo overwrites, so
            // exporting the same name again replaces the earlier output.
            Directory.CreateDirectory(newSkinDir);
            CreatSkinXml().Save(Path.Combine(newSkinDir, "Config.xml"));
            ImageFile.CopyTo(Path.Combine(newSkinDir, ImageFile.Name), true);
            MessageBox.Show("导出成功");
        }

        /// <summary>
        /// Produces a Skin element with DisplayName and Author attributes, holding one PopupWindow
        /// element with BackgroundImage, SizingMargin and ContentMargin. Values come straight from
        /// the text boxes; the margin text is written exactly as typed, and BackgroundImage holds
        /// only the file name, relative to Config.xml. ImageFile must be set. The website field is
        /// not written.
        /// </summary>
        public XmlDocument CreatSkinXml()
        {
            var doc = new XmlDocument();
            var skin = doc.CreateElement("Skin");
            var displayName = doc.CreateAttribute("DisplayName");
            displayName.Value = SkinNameTextBox.Text;
            var author = doc.CreateAttribute("Author");
            author.Value = SkinAuthorTextBox.Text;
            skin.Attributes.Append(displayName);
            skin.Attributes.Append(author);
            var popupWindow = doc.CreateElement("PopupWindow");
            var image = doc.CreateAttribute("BackgroundImage");
            image.Value = ImageFile.Name;
            popupWindow.Attributes.Append(image);
            var sizingMargin = doc.CreateAttribute("SizingMargin");
            sizingMargin.Value = SizingMarginTextBox.Text;
            popupWindow.Attributes.Append(sizingMargin);
            var contentMargin = doc.CreateAttribute("ContentMargin");
            contentMargin.Value = ContentMarginTextBox.Text;
            popupWindow.Attributes.Append(contentMargin);
            skin.AppendChild(popupWindow);
            doc.AppendChild(skin);

            return doc;
        }

        private void OnClosed(object sender, EventArgs eventArgs)
        {
            // Restores the old skin only if the popup still shows the preview; a skin applied
            // after the preview is left in place.
            if (BackupSkin != null && App.NotifyWindow.CurrentSkin == EditSkin) App.NotifyWindow.CurrentSkin = BackupSkin;
            App.SkinEditorWindow = null;
        }

        private void PreviewButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateEditSkin();
            // Preview needs an image; without one, the popup is left unchanged.
            if (EditBitmapImage == null) return;
            // Keeps the skin in use unless it is already this preview.
            if (App.NotifyWindow.CurrentSkin != EditSkin) BackupSkin = App.NotifyWindow.CurrentSkin;
            App.NotifyWindow.CurrentSkin = EditSkin;
        }

        /// <summary>
        /// Copies every editor field into EditSkin. The margin strings are parsed with
        /// GetThicknessFromString, and IsDefault is always false.
        /// </summary>
        private void UpdateEditSkin()
        {
            EditSkin.ContentMargin = ContentMarginTextBox.Text.GetThicknessFromString();
            EditSkin.SizingMargin = SizingMarginTextBox.Text.GetThicknessFromString();
            EditSkin.BackgroundImage = EditBitmapImage;
            EditSkin.IsDefault = false;
            EditSkin.DisplayName = SkinNameTextBox.Text;
            EditSkin.Author = SkinAuthorTextBox.Text;
            EditSkin.Website = SkinWebsiteTextBox.Text;
        }

        private void SizingMarginTextBoxOnTextChanged(object sender, TextChangedEventArgs textChangedEventArgs)
        {
        }

        private void OpenImageButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var file = new OpenFileDialog
            {
                Filter = "PNG图片|*.png",
                Multiselect = false,
            };

            file.ShowDialog();
            // If the dialog is cancelled, FileName stays empty and nothing changes.
            if (string.IsNullOrWhiteSpace(file.FileName)) return;

            ImageFile = new FileInfo(file.FileName);
            // Loads the PNG from its absolute path and sizes the preview control to the image's
            // pixel dimensions.
            EditBitmapImage = new BitmapImage(new Uri(file.FileName, UriKind.Absolute));
            SkinBackgroundImage.Source = EditBitmapImage;
            SkinBackgroundImage.Width = EditBitmapImage.PixelWidth;
            SkinBackgroundImage.Height = EditBitmapImage.PixelHeight;
        }
    }
}
