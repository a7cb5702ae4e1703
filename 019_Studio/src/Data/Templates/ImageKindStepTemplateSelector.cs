using Avalonia.Controls;
using Avalonia.Controls.Templates;
using BR.Enums;
using BR.Logic;

namespace Studio.Data.Templates;

/// <summary>
/// The icon of a step in the script document: the SVG or the bitmap template, as its activity's
/// image is; steps without an image get no control.
/// </summary>
internal class ImageKindStepTemplateSelector : IDataTemplate
{
    public IDataTemplate? SvgImageTemplate { get; set; }
    public IDataTemplate? BitmapImageTemplate { get; set; }

    public Control? Build(object? param) => param switch
    {
        ExecutableStep { ImageKind: ImageKind.Bitmap } => BitmapImageTemplate?.Build(param),
        ExecutableStep { ImageKind: ImageKind.Svg } => SvgImageTemplate?.Build(param),
        _ => null,
    };

    public bool Match(object? data) => data is AbstractStep;
}
