using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;

namespace UI.Controls
{
    /// <summary>
    /// While <see cref="IsBusy"/> is set, disables the content and shows <see cref="BusyContent"/> and a
    /// progress bar over it.
    /// </summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly StyledProperty<bool> IsBusyProperty =
            AvaloniaProperty.Register<BusyIndicator, bool>(nameof(IsBusy));

        public static readonly StyledProperty<object?> BusyContentProperty =
            AvaloniaProperty.Register<BusyIndicator, object?>(nameof(BusyContent));

        public static readonly StyledProperty<ControlTheme?> ProgressBarThemeProperty =
            AvaloniaProperty.Register<BusyIndicator, ControlTheme?>(nameof(ProgressBarTheme));

        static BusyIndicator()
        {
            TemplateProperty.OverrideDefaultValue<BusyIndicator>(
                new FuncControlTemplate<BusyIndicator>((c, _) => new Panel
                {
                    Children =
                    {
                        new ContentPresenter
                        {
                            Name = "PART_ContentPresenter",
                            [!ContentPresenter.ContentProperty] = c[!ContentProperty],
                            [!ContentPresenter.ContentTemplateProperty] = c[!ContentTemplateProperty],
                            [!IsEnabledProperty] = c.GetObservable(IsBusyProperty, busy => !busy).ToBinding()
                        },
                        new Border
                        {
                            Background = new SolidColorBrush(Colors.White, 0.7),
                            [!IsVisibleProperty] = c[!IsBusyProperty],
                            Child = new StackPanel
                            {
                                HorizontalAlignment = HorizontalAlignment.Center,
                                VerticalAlignment = VerticalAlignment.Center,
                                Spacing = 8,
                                Children =
                                {
                                    new ContentPresenter { [!ContentPresenter.ContentProperty] = c[!BusyContentProperty] },
                                    new ProgressBar { IsIndeterminate = true, [!ThemeProperty] = c[!ProgressBarThemeProperty] }
                                }
                            }
                        }
                    }
                }));
        }

        /// <summary>Whether the content is disabled and covered by the busy content.</summary>
        public bool IsBusy
        {
            get => GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        /// <summary>What is shown over the content while busy, such as a spinner and a text.</summary>
        public object? BusyContent
        {
            get => GetValue(BusyContentProperty);
            set => SetValue(BusyContentProperty, value);
        }

        /// <summary>The theme of the progress bar shown while busy; null keeps the default one.</summary>
        public ControlTheme? ProgressBarTheme
        {
            get => GetValue(ProgressBarThemeProperty);
            set => SetValue(ProgressBarThemeProperty, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            // The busy content joins the logical tree like the content, so it finds resources and data templates.
            if (change.Property == BusyContentProperty)
            {
                if (change.OldValue is ILogical oldChild)
                {
                    LogicalChildren.Remove(oldChild);
                }

                if (change.NewValue is ILogical newChild)
                {
                    LogicalChildren.Add(newChild);
                }
            }

            base.OnPropertyChanged(change);
        }
    }
}
