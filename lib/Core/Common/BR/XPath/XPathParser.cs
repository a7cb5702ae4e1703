namespace BR.XPath
{
    /// <summary>
    /// Reads the XPath form that <see cref="XPathSettings.XPath"/> writes: <c>/name</c> steps, each
    /// optionally followed by <c>[@a = 'v' and @b = "w"]</c>, with or without spaces around
    /// <c>=</c>. An empty <c>[]</c> counts as no condition. Web pages' forms are read too: <c>//</c>
    /// is a step with no name, and a position such as <c>li[2]</c> stays in the step's name.
    /// </summary>
    public static class XPathParser
    {
        /// <summary>
        /// A null or blank text gives settings with no steps. Text of another form throws
        /// <see cref="FormatException"/>.
        /// </summary>
        public static XPathSettings ParseXpathToSettings(string? xpath)
        {
            if (string.IsNullOrWhiteSpace(xpath))
                return new XPathSettings();

            return TryParse(xpath, out var message) ?? throw new FormatException(message);
        }

        internal static XPathSettings? TryParse(string xpath, out string message)
        {
            ArgumentNullException.ThrowIfNull(xpath);

            var reader = new Reader(xpath);
            var settings = new XPathSettings();
            try
            {
                reader.SkipSpaces();
                if (reader.AtEnd)
                    throw reader.Error("A step");

                while (!reader.AtEnd)
                {
                    settings.Nodes.Add(reader.ReadStep());
                    reader.SkipSpaces();
                }
            }
            catch (FormatException e)
            {
                message = e.Message;
                return null;
            }

            message = string.Empty;
            return settings;
        }

        private sealed class Reader(string text)
        {
            private const string NameStopChars = "/[]=@'\"";
            private int _position;

            public bool AtEnd => _position >= text.Length;

            public XPathNode ReadStep()
            {
                Expect('/');
                SkipSpaces();
                // "//" (any depth), as web pages' XPaths start: a step with no name.
                if (!AtEnd && text[_position] == '/')
                    return new XPathNode();

                var node = new XPathNode { Name = ReadName("A step name") + ReadPositions() };
                SkipSpaces();
                if (!TryTake('['))
                    return node;

                SkipSpaces();
                if (TryTake(']'))
                    return node;

                do
                {
                    SkipSpaces();
                    Expect('@');
                    var name = ReadName("An attribute name");
                    SkipSpaces();
                    Expect('=');
                    SkipSpaces();
                    node.Attributes.Add(new XPathAttribute { Name = name, Value = ReadLiteral() });
                    SkipSpaces();
                }
                while (TryTakeAnd());

                Expect(']');
                return node;
            }

            // A position such as [2] stays part of the step's name: "li[2]".
            private string ReadPositions()
            {
                var start = _position;
                while (_position + 2 < text.Length && text[_position] == '[' && char.IsAsciiDigit(text[_position + 1]))
                {
                    var end = text.IndexOf(']', _position);
                    if (end < 0 || !text[(_position + 1)..end].All(char.IsAsciiDigit))
                        break;

                    _position = end + 1;
                }

                return text[start.._position];
            }

            public void SkipSpaces()
            {
                while (!AtEnd && char.IsWhiteSpace(text[_position]))
                    _position++;
            }

            public FormatException Error(string expected) =>
                new($"{expected} expected at position {_position + 1} of the XPath '{text}'.");

            private string ReadName(string what)
            {
                var start = _position;
                while (!AtEnd && !char.IsWhiteSpace(text[_position]) && !NameStopChars.Contains(text[_position]))
                    _position++;

                return _position > start ? text[start.._position] : throw Error(what);
            }

            // XPath 1.0 literals have no escapes: the value runs to the next quote of the same kind.
            private string ReadLiteral()
            {
                if (AtEnd || text[_position] is not ('\'' or '"'))
                    throw Error("A quoted value");

                var quote = text[_position];
                var end = text.IndexOf(quote, _position + 1);
                if (end < 0)
                    throw Error("A closing quote for the value");

                var value = text[(_position + 1)..end];
                _position = end + 1;
                return value;
            }

            private bool TryTakeAnd()
            {
                if (string.CompareOrdinal(text, _position, "and", 0, 3) != 0
                    || _position + 3 >= text.Length
                    || !(char.IsWhiteSpace(text[_position + 3]) || text[_position + 3] == '@'))
                    return false;

                _position += 3;
                return true;
            }

            private bool TryTake(char c)
            {
                if (AtEnd || text[_position] != c)
                    return false;

                _position++;
                return true;
            }

            private void Expect(char c)
            {
                if (!TryTake(c))
                    throw Error($"'{c}'");
            }
        }
    }
}
