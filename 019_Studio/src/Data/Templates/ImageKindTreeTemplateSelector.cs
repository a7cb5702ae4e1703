/*
 * Chooses the template for an activity tree item from its image kind, passing the item to the
 * bitmap or SVG template set on this selector.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using BR.Enums;
using Studio.ViewModels.ProjectScreen.Panels.Activities;

namespace Studio.Data.Templates;

internal class ImageKindTreeTemplateSelector : IDataTemplate
{
    public IDataTemplate? SvgImageTemplate { get; set; }
    public IDataTemplate? BitmapImageTemplate { get; set; }

    public Control? Build(object? param)
    {
        // Other item types, or a null ImageKind, build no control; so do an unset template and an
        // unlisted kind.
        if (param is not ActivityTreeItemViewModel { ImageKind: { } imageKind })
            return null;

        return imageKind switch
        {
            ImageKind.Bitmap => BitmapImageTemplate?.Build(param),
            ImageKind.Svg    => SvgImageTemplate?.Build(param),
            _                => null,
        };
    }

    public bool Match(object? data) => data is ActivityTreeItemViewModel;
}
