using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Media;

namespace UI.Controls
{
    /// <summary>
    /// While <see cref="IsLoading"/> is set, hides the content behind a plain grey block of the same size.
    /// </summary>
    public class SkeletonLoaderControl : ContentControl
    {
        public static readonly StyledProperty<bool> IsLoadingProperty =
            AvaloniaProperty.Register<SkeletonLoaderControl, bool>(nameof(IsLoading));

        static SkeletonLoaderControl()
        {
            TemplateProperty.OverrideDefaultValue<SkeletonLoaderControl>(
                new FuncControlTemplate<SkeletonLoaderControl>((c, _) => new Panel
                {
                    Children =
                    {
                        // The content keeps its place in the layout, but is neither drawn nor hit while loading.
                        new ContentPresenter
                        {
                            Name = "PART_ContentPresenter",
                            [!ContentPresenter.ContentProperty] = c[!ContentProperty],
                            [!ContentPresenter.ContentTemplateProperty] = c[!ContentTemplateProperty],
                            [!OpacityProperty] = c.GetObservable(IsLoadingProperty, loading => loading ? 0d : 1d).ToBinding(),
                            [!IsHitTestVisibleProperty] = c.GetObservable(IsLoadingProperty, loading => !loading).ToBinding()
                        },
                        new Border
                        {
                            Background = Brushes.LightGray,
                            CornerRadius = new CornerRadius(8),
                            [!IsVisibleProperty] = c[!IsLoadingProperty]
                        }
                    }
                }));
        }

        /// <summary>Whether the placeholder covers the content.</summary>
        public bool IsLoading
        {
            get => GetValue(IsLoadingProperty);
            set => SetValue(IsLoadingProperty, value);
        }
    }
}
