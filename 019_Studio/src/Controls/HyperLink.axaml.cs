/*
 * A link control whose Url and Text styled properties are copied, when they change, into a private
 * URL field and into the inner TextBlock's text. A tunnelling pointer-press handler on that
 * TextBlock opens the stored URL through OpenLinkHelper.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Styling;
using Studio.Helpers;

namespace Studio.Controls
{
    public partial class HyperLink : UserControl
    {
        private string _url;

        public static readonly StyledProperty<string> UrlProperty = AvaloniaProperty.Register<HyperLink, string>(nameof(Url));

        public static readonly StyledProperty<string> TextProperty = AvaloniaProperty.Register<HyperLink, string>(nameof(Text));

        public HyperLink()
        {
            this.InitializeComponent();
            // Tunnel routing runs this handler while the press travels down to the TextBlock,
            // before bubbling handlers.
            hyperlinkTextBlock.AddHandler(PointerPressedEvent, PointerPressedEventImpl, RoutingStrategies.Tunnel);


        }


        public string Url
        {
            get => GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);

        }

        public string Text
        {
            get => GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == UrlProperty)
            {
                // Cached for the press handler; null or empty leaves clicks inert.
                _url = change.GetNewValue<string>();
            }
            else if (change.Property == TextProperty && hyperlinkTextBlock != null)
            {
                // A Text change arriving while hyperlinkTextBlock is still null is skipped and not
                // replayed later.
                hyperlinkTextBlock.Text = change.GetNewValue<string>();
            }
        }


        private void PointerPressedEventImpl(object sender, PointerPressedEventArgs e)
        {
            // Only a left-button press with a non-empty URL opens the link.
            if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && !string.IsNullOrEmpty(_url))
            {
                OpenLinkHelper.Open(_url);
            }
        }
    }
}
