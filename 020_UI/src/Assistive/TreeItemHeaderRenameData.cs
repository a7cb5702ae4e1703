/*
 * Holds an item and the new name asked for it, both fixed at construction.
 */
namespace UI.Assistive;
public sealed class TreeItemHeaderRenameData
{
    public TreeItemHeaderRenameData(object itemToRename, string itemNewName)
    {
        ItemToRename = itemToRename;
        ItemNewName = itemNewName;
    }

    public object ItemToRename { get; }

    public string ItemNewName { get; }
}
