using UI.Resources;

namespace UI.Assistive;

/// <summary>The last item of the type lists: choosing it opens the type browser instead of choosing a type.</summary>
internal sealed class NewItemPlaceholderTypeItem : TypeItem
{
    internal NewItemPlaceholderTypeItem()
        : base(typeof(void))
    {
    }

    public override string Representation => SimpleTypeNames.NewType;
}
