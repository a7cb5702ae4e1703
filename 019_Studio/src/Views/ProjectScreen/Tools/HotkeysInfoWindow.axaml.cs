/*
 * Shows a window whose image is a bitmap decoded from the localized HotKeys byte resource through
 * an in-memory stream.
 */
using System.IO;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Studio.Localization;

namespace Studio.Views.ProjectScreen.Tools
{
    public partial class HotkeysInfoWindow : Window
    {
        public HotkeysInfoWindow()
        {
            InitializeComponent();
            
            var bytes = Localization.Images.HotKeys;
            var stream = new MemoryStream(bytes);
            HotKeysImage.Source = new Bitmap(stream);
        }
    }
}
