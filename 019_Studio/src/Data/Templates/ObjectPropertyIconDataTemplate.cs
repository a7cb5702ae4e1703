/*
 * Builds the icon for an object property row by passing the item to the template set for its kind:
 * property, field or exception. Match accepts only ObjectPropertyViewModel, so Build throws
 * ArgumentException for any other item.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.Templates;
using Studio.ViewModels.ProjectScreen.Tools;

namespace Studio.Data.Templates;

[SuppressMessage("ReSharper", "ClassNeverInstantiated.Global", MessageId = "type: Studio.Data.Templates.ObjectPropertyIconDataTemplate")]
internal sealed class ObjectPropertyIconDataTemplate : IDataTemplate
{
    public DataTemplate? PropertyTemplate { get; set; }
    public DataTemplate? FieldTemplate { get; set; }
    public DataTemplate? ExceptionTemplate { get; set; }

    public Control? Build(object? param)
    {
        if (param is not ObjectPropertyViewModel property)
            throw new ArgumentException("Unsupported item type.", nameof(param));

        // If no template is set for a listed kind, the result is null, while an unlisted kind
        // throws ArgumentOutOfRangeException.
        return property.Kind switch
        {
            PropertyKind.Property  => PropertyTemplate?.Build(param),
            PropertyKind.Field     => FieldTemplate?.Build(param),
            PropertyKind.Exception => ExceptionTemplate?.Build(param),
            _                      => throw new ArgumentOutOfRangeException(nameof(param)),
        };
    }

    public bool Match(object? data) => data is ObjectPropertyViewModel;
}
