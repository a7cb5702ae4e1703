namespace BR.XPath.Errors
{
    /// <summary>
    /// A problem found in one attribute of an XPath, such as a C# expression that does not compile.
    /// </summary>
    public sealed record XPathAttributeError(XPathAttribute Attribute, string Message);
}
