/*
 * Builds in code the data templates the settings screen uses: a language icon selector filled from
 * named resources, a language list item that shows an icon next to a caption, and templates that
 * map extension view models to their views. The item template resolves its icon template by
 * resource key each time it builds an item.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using PluginInstaller.ViewModels;
using Studio.ViewModels.SettingsScreen;

namespace Studio.Views.SettingsScreen
{
    public partial class SettingsScreenView : ReactiveUserControl<SettingsScreenViewModel>
    {
        private LanguageIconTemplateSelector CreateLanguageIconTemplateSelector()
        {
            // Each icon template is looked up by key; if a resource is missing or is not an
            // IDataTemplate, the as cast leaves that property null.
            return new LanguageIconTemplateSelector
            {
                BrazilIconTemplate = this.FindResource("IconData.BrazilIconTemplate") as IDataTemplate,
                RussiaIconTemplate = this.FindResource("IconData.RussiaIconTemplate") as IDataTemplate,
                SpainIconTemplate = this.FindResource("IconData.SpainIconTemplate") as IDataTemplate,
                UnitedKingdomIconTemplate = this.FindResource("IconData.UnitedKingdomIconTemplate") as IDataTemplate
            };
        }

        private IDataTemplate CreateLanguageItemTemplate()
        {
            return new FuncDataTemplate<object>((item, nameScope) =>
            {
                var panel = new StackPanel
                {
                    Orientation = Orientation.Horizontal
                };

                var iconPresenter = new ContentControl
                {
                    Name = "IconPresenter",
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // Registering the presenter lets code find it by name inside the generated item;
                // nameScope may be null, hence the conditional call.
                nameScope?.Register("IconPresenter", iconPresenter);
                // A path-less Binding binds Content to the item itself, so the icon selector
                // receives the same item the caption shows.
                iconPresenter.Bind(ContentControl.ContentProperty, new Binding());
                iconPresenter.ContentTemplate = this.FindResource("LanguageIconTemplateSelector") as IDataTemplate;
                panel.Children.Add(iconPresenter);

                var caption = new TextBlock
                {
                    Margin = new Avalonia.Thickness(4, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center
                };
                // The same path-less binding makes the caption the item itself shown as text.
                caption.Bind(TextBlock.TextProperty, new Binding());
                panel.Children.Add(caption);

                return panel;
            });
        }

        private static IDataTemplate CreateExtensionTemplate()
        {
            // The item argument is ignored; the new view gets the item as its DataContext from the
            // hosting presenter.
            return new FuncDataTemplate<ExtensionViewModel>((_, _) => new ExtensionView());
        }

        private static IDataTemplate CreateSeleniumExtensionProviderTemplate()
        {
            return new FuncDataTemplate<SeleniumExtensionProviderViewModel>((_, _) => new SeleniumExtensionView());
        }
    }
}
