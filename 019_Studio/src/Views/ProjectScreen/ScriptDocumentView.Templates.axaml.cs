/*
 * Builds in code the data templates, image views and step context menu used by the script document
 * view. Image steps go through a selector that holds one SVG and one bitmap template.
 * CreateDataTemplate wraps each builder so that every use of a template runs the builder again and
 * gets a new name scope. Converters are found by resource key starting from this control. Menu
 * items are registered by name in a name scope the caller supplies.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using Avalonia.Styling;
using BR.Logic;
using Studio.Data.Templates;
using Studio.Localization;
using Studio.ViewModels.ProjectScreen;

namespace Studio.Views.ProjectScreen
{
    public partial class ScriptDocumentView : ReactiveUserControl<ScriptDocumentViewModel>
    {
        private ImageKindStepTemplateSelector CreateImageKindStepTemplateSelector()
        {
            // DataType stays null here, so these two templates are not matched by type; the
            // selector picks between them.
            return new ImageKindStepTemplateSelector
            {
                SvgImageTemplate = CreateDataTemplate(null, CreateSvgImageView),
                BitmapImageTemplate = CreateDataTemplate(null, CreateBitmapImageView)
            };
        }

        private Control CreateSvgImageView()
        {
            var presenter = new ContentPresenter();
            // The raw ImageData goes through the SVG converter. If the key is not found,
            // FindConverter returns null and the binding uses no converter.
            presenter.Bind(ContentPresenter.ContentProperty, new Binding("ImageData")
            {
                Converter = FindConverter("SvgToVectorConverter")
            });

            // Stretch.Fill scales the vector to exactly 18 by 18, even when its aspect ratio is
            // different.
            return new Viewbox
            {
                Width = 18,
                Height = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Stretch = Stretch.Fill,
                Child = presenter
            };
        }

        private Control CreateBitmapImageView()
        {
            var panel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Spacing = 4
            };

            var image = new Image
            {
                Width = 18,
                Height = 18,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            panel.Children.Add(image);

            Grid.SetRow(image, 0);
            Grid.SetColumn(image, 0);
            // High-quality interpolation matters because bitmaps are drawn scaled into an 18-pixel
            // box.
            RenderOptions.SetBitmapInterpolationMode(image, BitmapInterpolationMode.HighQuality);
            // The byte data is turned into a bitmap by a resource converter, and only in one
            // direction.
            image.Bind(Image.SourceProperty, new Binding("ImageData")
            {
                Mode = BindingMode.OneWay,
                Converter = FindConverter("ByteToBitmapConverter")
            });
            // The local style dims the image to 40% opacity while it carries the :disabled
            // pseudo-class.
            image.Styles.Add(new Style(selector => selector.OfType<Image>().Class(":disabled"))
            {
                Setters = { new Setter(Visual.OpacityProperty, 0.4) }
            });

            return panel;
        }

        private MenuFlyout CreateStepsContextFlyout(INameScope nameScope)
        {
            var flyout = new MenuFlyout();
            // Gesture strings go through KeyGesture.Parse. Items created without a gesture get no
            // InputGesture.
            flyout.Items.Add(CreateMenuItem(nameScope, "toggleStepsEnabledMenuItem", UIElements.Command_SetEnableOrDisableStep, "Ctrl+D"));
            flyout.Items.Add(CreateMenuItem(nameScope, "toggleStepsBreakpointsMenuItem", UIElements.Command_SetBreakpoint, "F9"));
            flyout.Items.Add(CreateMenuItem(nameScope, "wrapInContainerMenuItem", UIElements.Command_WrapInContainer));
            flyout.Items.Add(CreateMenuItem(nameScope, "wrapInTryCatchMenuItem", UIElements.Command_WrapInTryCatch));
            flyout.Items.Add(CreateMenuItem(nameScope, "moveToNewScriptMenuItem", UIElements.Command_MoveToNewScript));
            flyout.Items.Add(CreateMenuItem(nameScope, "cutSelectedStepsMenuItem", UIElements.Command_Cut, "Ctrl+X"));
            flyout.Items.Add(CreateMenuItem(nameScope, "copySelectedStepsMenuItem", UIElements.Command_Copy, "Ctrl+C"));
            flyout.Items.Add(CreateMenuItem(nameScope, "copySelectedStepUIDMenuItem", UIElements.WizardWindow_Copy_UID));
            flyout.Items.Add(CreateMenuItem(nameScope, "pasteStepsMenuItem", UIElements.Command_Paste, "Ctrl+V"));
            flyout.Items.Add(CreateMenuItem(nameScope, "deleteSelectedStepsMenuItem", UIElements.Command_Delete, "Delete"));
            flyout.Items.Add(CreateMenuItem(nameScope, "goToKnowledgeBaseMenuItem", UIElements.Command_GoToKnowledgeBase));
            return flyout;
        }

        /// <summary>
        /// When nameScope is null the item is still built but is not registered, so nothing can
        /// find it by name.
        /// </summary>
        private static MenuItem CreateMenuItem(INameScope nameScope, string name, object header, string gesture = null)
        {
            var item = new MenuItem
            {
                Name = name
            };
            nameScope?.Register(name, item);
            item.Header = header;
            if (gesture != null)
                item.InputGesture = KeyGesture.Parse(gesture);
            return item;
        }

        private DataTemplate CreateCommentStepTemplate()
        {
            // The empty Binding passes the template's data item itself, the CommentStep, to the
            // view as its DataContext.
            return CreateDataTemplate(typeof(CommentStep), () =>
            {
                var view = new StringCommentStepView();
                view.Bind(DataContextProperty, new Binding());
                return view;
            });
        }

        private DataTemplate CreateUnresolvedStepTemplate()
        {
            return CreateDataTemplate(typeof(UnresolvedStep), CreateUnresolvedStepView);
        }

        /// <summary>
        /// This returns null when the key is not found or when the resource is not an
        /// IValueConverter.
        /// </summary>
        private IValueConverter FindConverter(string key)
        {
            return this.FindResource(key) as IValueConverter;
        }

        private static DataTemplate CreateDataTemplate(Type dataType, Func<Control> build)
        {
            // Content is a factory, so build runs once for each instantiation. This gives every
            // item its own control tree and a new NameScope, and no controls are shared between
            // items.
            return new DataTemplate
            {
                DataType = dataType,
                Content = (Func<IServiceProvider, object>)(_ => new TemplateResult<Control>(build(), new NameScope()))
            };
        }
    }
}
