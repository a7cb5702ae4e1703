using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.LogicalTree;

namespace UI.Controls
{
    /// <summary>
    /// Shows <see cref="ContentControl.Content"/>, or <see cref="SecondaryContent"/> while
    /// <see cref="IsSecondaryContentActive"/> is set. The control's data templates apply to both contents.
    /// </summary>
    public class ToggleableContentControl : ContentControl
    {
        public static readonly StyledProperty<object?> SecondaryContentProperty =
            AvaloniaProperty.Register<ToggleableContentControl, object?>(nameof(SecondaryContent));

        public static readonly StyledProperty<bool> IsSecondaryContentActiveProperty =
            AvaloniaProperty.Register<ToggleableContentControl, bool>(nameof(IsSecondaryContentActive));

        static ToggleableContentControl()
        {
            TemplateProperty.OverrideDefaultValue<ToggleableContentControl>(
                new FuncControlTemplate<ToggleableContentControl>((c, _) => new Panel
                {
                    Children =
                    {
                        new ContentPresenter
                        {
                            Name = "PART_ContentPresenter",
                            [!ContentPresenter.ContentProperty] = c[!ContentProperty],
                            [!ContentPresenter.ContentTemplateProperty] = c[!ContentTemplateProperty],
                            [!IsVisibleProperty] = c.GetObservable(IsSecondaryContentActiveProperty, active => !active).ToBinding()
                        },
                        new ContentPresenter
                        {
                            [!ContentPresenter.ContentProperty] = c[!SecondaryContentProperty],
                            [!IsVisibleProperty] = c[!IsSecondaryContentActiveProperty]
                        }
                    }
                }));
        }

        /// <summary>The content shown while <see cref="IsSecondaryContentActive"/> is set.</summary>
        public object? SecondaryContent
        {
            get => GetValue(SecondaryContentProperty);
            set => SetValue(SecondaryContentProperty, value);
        }

        /// <summary>Whether <see cref="SecondaryContent"/> is shown instead of the content.</summary>
        public bool IsSecondaryContentActive
        {
            get => GetValue(IsSecondaryContentActiveProperty);
            set => SetValue(IsSecondaryContentActiveProperty, value);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            // The secondary content joins the logical tree like the content, so it finds this
            // control's data templates and resources.
            if (change.Property == SecondaryContentProperty)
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
