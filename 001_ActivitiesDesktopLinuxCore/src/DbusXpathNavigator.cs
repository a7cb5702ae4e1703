/*
 * Exposes an application's accessibility tree to the .NET XPath engine, so XPath queries can find
 * elements over D-Bus. The position is held as the current accessible plus an attribute index.
 * Each move asks the bus for parents or children and blocks on the async call. Each element has
 * three attributes: Name, AccessibleId and Index. Its local name is its role with underscores, the
 * same form AccessibleXpathBuilder writes. A child or parent entry with the AT-SPI null object
 * path means there is no element there, and moves toward it fail.
 */
using System.Runtime.Versioning;
using System.Xml;
using System.Xml.XPath;

namespace Activities.Desktop.Linux.Core;

[SupportedOSPlatform("linux")]
internal class DbusXpathNavigator : XPathNavigator
{
    /// <summary>
    /// Declaration order fixes attribute indexes, and Enum.GetNames returns them sorted by value: 0
    /// is "Name", 1 "AccessibleId", 2 "Index".
    /// </summary>
    private enum ElementAttributes { Name = 0, AccessibleId, Index }
    private static readonly string[] _elementAttributeNames = Enum.GetNames<ElementAttributes>();
    private const string NullObjectPath = "/org/a11y/atspi/null";
    /// <summary>
    /// Sentinel attribute index meaning the navigator stands on an element rather than on one of
    /// its attributes.
    /// </summary>
    private const int NoAttributeValue = -1;

    private readonly IAccessible _rootElement;
    private readonly LinuxApplication _application;
    private IAccessible _currentElement;
    private int _attributeIndex = NoAttributeValue;

    public DbusXpathNavigator(LinuxApplication application)
    {
        _rootElement = application.RootAccessible;
        _application = application;
        _currentElement = _rootElement;
    }

    public override string Name => LocalName;
    public override string NamespaceURI => string.Empty;
    public override XmlNameTable NameTable => throw new NotSupportedException();
    public override string? Prefix => string.Empty;
    public override object? UnderlyingObject => _currentElement;

    public override bool HasAttributes => !IsInAttribute;
    public override string? BaseURI => string.Empty;
    public override bool IsEmptyElement => false;

    /// <summary>
    /// An element's XPath value is its accessible name, so text() and string() comparisons match
    /// that name.
    /// </summary>
    public override string? Value => IsInAttribute ? GetAttributeValue().GetAwaiter().GetResult() : _currentElement.GetNameAsync().GetAwaiter().GetResult();

    /// <summary>
    /// Spaces become underscores so the role is a valid XPath name, e.g. "push button" becomes
    /// "push_button".
    /// </summary>
    public override string? LocalName => IsInAttribute ? GetAttributeName() : _currentElement.GetRoleNameAsync().GetAwaiter().GetResult().Replace(' ', '_');
    public override XPathNodeType NodeType
    {
        get
        {
            if (IsInAttribute)
                return XPathNodeType.Attribute;

            // Reporting the application's root accessible as Root lets a leading "/" in an
            // expression start from it.
            if (_currentElement.Equals(_rootElement))
                return XPathNodeType.Root;

            return XPathNodeType.Element;
        }
    }

    private bool IsInAttribute => _attributeIndex != NoAttributeValue;

    /// <summary>
    /// The clone starts at the same root and then copies the position, so moving either navigator
    /// leaves the other in place.
    /// </summary>
    public override XPathNavigator Clone()
        => new DbusXpathNavigator(_application) { _currentElement = _currentElement, _attributeIndex = _attributeIndex };

    /// <summary>
    /// Runs on the thread pool because every navigation step blocks on a D-Bus call.
    /// </summary>
    public async Task<XPathNavigator?> SelectSingleNodeAsync(string xpath)
        => await Task.Run(() => SelectSingleNode(xpath));

    // The nodes are read on the thread pool too, as the iterator navigates only while it is enumerated.
    public async Task<List<XPathNavigator>> SelectAsync(string xpath)
        => await Task.Run(() => Select(xpath).Cast<XPathNavigator>().ToList());

    public override bool IsSamePosition(XPathNavigator? other)
    {
        if (other is not DbusXpathNavigator otherNavigator)
            return false;

        return _rootElement.Equals(otherNavigator._rootElement)
            && _currentElement.Equals(otherNavigator._currentElement)
            && _attributeIndex == otherNavigator._attributeIndex;
    }

    /// <summary>
    /// A navigator over another root is refused, and this navigator's position stays unchanged.
    /// </summary>
    public override bool MoveTo(XPathNavigator? other)
    {
        if (other is not DbusXpathNavigator otherNavigator || !_rootElement.Equals(otherNavigator._rootElement))
            return false;

        _currentElement = otherNavigator._currentElement;
        _attributeIndex = otherNavigator._attributeIndex;
        return true;
    }

    /// <summary>
    /// Every element has the three fixed attributes, so moving to the first one succeeds from any
    /// element.
    /// </summary>
    public override bool MoveToFirstAttribute()
    {
        if (IsInAttribute)
            return false;

        _attributeIndex = 0;
        return true;
    }

    /// <summary>
    /// Names match case-insensitively, so "name" and "Name" both read the accessible name, and an
    /// unknown name gives the empty string.
    /// </summary>
    public override string GetAttribute(string localName, string namespaceURI)
    {
        if (IsInAttribute)
            return string.Empty;

        var attributeIndex = GetAttributeIndexFromName(localName);

        if (attributeIndex != NoAttributeValue)
            return GetAttributeValue(attributeIndex).GetAwaiter().GetResult();

        return string.Empty;
    }

    public override bool MoveToAttribute(string localName, string namespaceUri)
    {
        if (IsInAttribute)
            return false;

        var attributeIndex = GetAttributeIndexFromName(localName);

        if (attributeIndex == NoAttributeValue)
            return false;

        _attributeIndex = attributeIndex;
        return true;
    }

    public override bool MoveToFirstChild()
    {
        if (IsInAttribute)
            return false;

        var children = _currentElement.GetChildrenAsync().GetAwaiter().GetResult();
        // Only the first entry of the child list is checked, and a null object path there counts
        // as no child.
        if (children.Length == 0 || children[0].Item2 == NullObjectPath)
            return false;

        _currentElement = _currentElement.Service.CreateAccessible(children[0].Item2);
        return true;
    }

    public override bool MoveToId(string id)
        => false; // Id of element is it's path so moving to id makes no sense

    public override bool MoveToPrevious()
    {
        if (IsInAttribute)
            return false;

        // The root stops sibling moves, so navigation stays inside this application even if the
        // accessible has siblings on the bus.
        var parent = GetParent();
        if (parent.Path.ToString() == NullObjectPath || _currentElement.Equals(_rootElement))
            return false;

        var parentChildren = parent.GetChildrenAsync().GetAwaiter().GetResult().ToList();
        var currentElementIndex = parentChildren.FindIndex(c => (string)c.Item2 == (string)_currentElement.Path);

        // The sibling is found by locating the current path in the parent's child list, e.g. with
        // children [A, B, C] and current B, index 1 yields A.
        if (currentElementIndex is -1 or 0)
            return false; // this element is not a child of it's parent, or this is first child

        var previous = parentChildren[currentElementIndex - 1];
        if (previous.Item2 == NullObjectPath)
            return false;

        _currentElement = _currentElement.Service.CreateAccessible(previous.Item2);
        return true;
    }

    public override bool MoveToNext()
    {
        if (IsInAttribute)
            return false;

        var parent = GetParent();
        if (parent.Path.ToString() == NullObjectPath || _currentElement.Equals(_rootElement))
            return false;

        var parentChildren = parent.GetChildrenAsync().GetAwaiter().GetResult().ToList();
        var currentElementIndex = parentChildren.FindIndex(c => (string)c.Item2 == (string)_currentElement.Path);

        // With children [A, B, C], B at index 1 moves to C, and C at index 2 fails since 3 >= 3.
        if (currentElementIndex == -1 || currentElementIndex + 1 >= parentChildren.Count)
            return false; // this element is not a child of it's parent, or this is last child

        var next = parentChildren[currentElementIndex + 1];
        if (next.Item2 == NullObjectPath)
            return false;

        _currentElement = _currentElement.Service.CreateAccessible(next.Item2);
        return true;
    }

    public override bool MoveToNextAttribute()
    {
        // On an element the index is -1 and this fails, and from Index (2) it fails because 2 >=
        // 2, so the walk is Name, AccessibleId, Index.
        if (_attributeIndex >= _elementAttributeNames.Length - 1 || !IsInAttribute)
            return false;

        _attributeIndex++;
        return true;
    }

    public override bool MoveToFirstNamespace(XPathNamespaceScope namespaceScope)
        => throw new NotSupportedException();

    public override bool MoveToNextNamespace(XPathNamespaceScope namespaceScope)
        => throw new NotSupportedException();

    public override void MoveToRoot()
    {
        // Clearing the attribute index matters, or the navigator would stay in attribute mode on
        // the root.
        _attributeIndex = NoAttributeValue;
        _currentElement = _rootElement;
    }

    public override bool MoveToParent()
    {
        // An attribute's parent is its owning element, so leaving attribute mode is the whole
        // move.
        if (IsInAttribute)
        {
            _attributeIndex = NoAttributeValue;
            return true;
        }

        // The root is treated as the top of the tree, even though the accessible itself may still
        // report a parent.
        if (_currentElement.Equals(_rootElement) || (string)_currentElement.Path == NullObjectPath)
            return false;

        _currentElement = GetParent();
        return true;
    }

    /// <summary>
    /// The returned accessible may carry the null object path, and callers check the path before
    /// using it.
    /// </summary>
    private IAccessible GetParent()
    {
        var parent = _currentElement.GetParentAsync().GetAwaiter().GetResult();
        return _currentElement.Service.CreateAccessible(parent.Item2);
    }

    private string GetAttributeName()
    {
        var name = _elementAttributeNames[_attributeIndex];
        if (name == null)
        {
            throw new InvalidOperationException(nameof(_attributeIndex));
        }

        return name;
    }

    private int GetAttributeIndexFromName(string attributeName)
    {
        if (Enum.TryParse<ElementAttributes>(attributeName, true, out var attribute))
        {
            return (int)attribute;
        }

        return NoAttributeValue;
    }

    /// <summary>
    /// An explicit index lets GetAttribute read a value without moving, and Index is written as a
    /// decimal string such as "2".
    /// </summary>
    private async Task<string> GetAttributeValue(int? attributeIndex = null)
    {
        var currentAttributeIndex = (ElementAttributes)(attributeIndex ?? _attributeIndex);

        return currentAttributeIndex switch
        {
            ElementAttributes.Name => await _currentElement.GetNameAsync().ConfigureAwait(false),
            ElementAttributes.AccessibleId => await _currentElement.GetAccessibleIdAsync().ConfigureAwait(false),
            ElementAttributes.Index => (await _currentElement.GetIndexInParentAsync().ConfigureAwait(false)).ToString(),
            _ => throw new InvalidOperationException()
        };
    }
}
