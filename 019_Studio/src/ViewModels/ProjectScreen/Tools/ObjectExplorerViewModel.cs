using System.Reactive;
using System.Reflection;
using ReactiveUI;
using UI.Core;

namespace Studio.ViewModels.ProjectScreen.Tools;

// The object browser: a window on a value of a paused run, with its members in a grid and its
// text; a member's value opens a browser of its own.

/// <summary>The object browser on one value: its members and its text.</summary>
public class ObjectExplorerViewModel : ViewModelBase
{
    public ObjectExplorerViewModel(object value)
    {
        Value = value;
        PropertyBrowser = new ObjectPropertyBrowserViewModel(value);
        Representation = new ObjectRepresentationViewModel(value);
    }

    public object Value { get; }

    public ObjectPropertyBrowserViewModel PropertyBrowser { get; }

    public ObjectRepresentationViewModel Representation { get; }
}

/// <summary>What a row of the member grid is.</summary>
public enum PropertyKind
{
    Property,
    Field,

    /// <summary>A property whose getter threw; the value is the error.</summary>
    Exception
}

/// <summary>The public instance properties and fields of a value, read once.</summary>
public class ObjectPropertyBrowserViewModel : ViewModelBase
{
    public ObjectPropertyBrowserViewModel(object value)
    {
        var type = value.GetType();
        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                     .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                                     .OrderBy(p => p.Name))
        {
            try
            {
                Properties.Add(new ObjectPropertyViewModel(this, property.Name, property.PropertyType, property.GetValue(value), PropertyKind.Property));
            }
            catch (TargetInvocationException e)
            {
                var error = e.InnerException ?? e;
                Properties.Add(new ObjectPropertyViewModel(this, property.Name, error.GetType(), error, PropertyKind.Exception));
            }
        }

        foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.Name))
        {
            Properties.Add(new ObjectPropertyViewModel(this, field.Name, field.FieldType, field.GetValue(value), PropertyKind.Field));
        }
    }

    public List<ObjectPropertyViewModel> Properties { get; } = new();

    /// <summary>Asks the view to open a browser on a member's value.</summary>
    public Interaction<ObjectPropertyViewModel, Unit> ShowObjectBrowser { get; } = new();
}

/// <summary>A member of a browsed value.</summary>
public class ObjectPropertyViewModel : ReactiveObject
{
    public ObjectPropertyViewModel(ObjectPropertyBrowserViewModel browser, string name, Type type, object? value, PropertyKind kind)
    {
        Name = name;
        Type = type;
        Value = value;
        Kind = kind;
        OpenObjectBrowser = ReactiveCommand.CreateFromObservable(
            () => browser.ShowObjectBrowser.Handle(this),
            System.Reactive.Linq.Observable.Return(value is not null));
    }

    public string Name { get; }

    public Type Type { get; }

    public object? Value { get; }

    public PropertyKind Kind { get; }

    /// <summary>Opens a browser on the value; there is none to open for null.</summary>
    public ReactiveCommand<Unit, Unit> OpenObjectBrowser { get; }
}

/// <summary>A value shown as its text.</summary>
public class ObjectRepresentationViewModel : ViewModelBase
{
    private bool _enableWordWrap;

    public ObjectRepresentationViewModel(object? objectToRepresent)
    {
        ObjectToRepresent = objectToRepresent;
    }

    public object? ObjectToRepresent { get; }

    public bool EnableWordWrap
    {
        get => _enableWordWrap;
        set => this.RaiseAndSetIfChanged(ref _enableWordWrap, value);
    }
}
