// Stands in for AvaloniaEdit.TextMate (served only for Avalonia 12): TextMate.Installation with the
// members the Studio's code editor calls. The grammar is matched to AvaloniaEdit's own highlighting
// of the same language, and the theme gives the editor its background and foreground.
using Avalonia.Media;
using AvaloniaEdit.Highlighting;
using TextMateSharp.Registry;
using Registry = TextMateSharp.Registry.Registry;
using TextMateSharp.Themes;

namespace AvaloniaEdit.TextMate;

public static class TextMate
{
    /// <summary>Highlights the editor's text until it is disposed.</summary>
    public static Installation InstallTextMate(this TextEditor editor, IRegistryOptions registryOptions, bool initCurrentDocument = true)
        => new(editor, registryOptions);

    public sealed class Installation : IDisposable
    {
        // TextMate scopes of the grammars whose language AvaloniaEdit highlights itself.
        private static readonly Dictionary<string, string> HighlightingNames = new()
        {
            ["source.cs"] = "C#",
            ["source.js"] = "JavaScript",
            ["text.html.basic"] = "HTML",
            ["text.xml"] = "XML",
            ["source.python"] = "Python",
            ["source.json"] = "Json",
            ["source.css"] = "CSS",
        };

        private readonly TextEditor _editor;
        private readonly IHighlightingDefinition? _highlightingBefore;
        private readonly IBrush? _backgroundBefore;
        private readonly IBrush? _foregroundBefore;

        internal Installation(TextEditor editor, IRegistryOptions registryOptions)
        {
            _editor = editor;
            RegistryOptions = registryOptions;
            _highlightingBefore = editor.SyntaxHighlighting;
            _backgroundBefore = editor.Background;
            _foregroundBefore = editor.Foreground;
        }

        public IRegistryOptions RegistryOptions { get; }

        /// <summary>Highlights the language of the scope; a scope with no such language leaves the text plain.</summary>
        public void SetGrammar(string scopeName)
            => _editor.SyntaxHighlighting = scopeName is not null && HighlightingNames.TryGetValue(scopeName, out var name)
                ? HighlightingManager.Instance.GetDefinition(name)
                : null;

        /// <summary>Takes the editor's background and foreground from the theme's colours.</summary>
        public void SetTheme(IRawTheme theme)
        {
            // The registry merges the theme with the themes it includes (LightPlus takes its colours from light_vs).
            var registry = new Registry(RegistryOptions);
            registry.SetTheme(theme);
            var colors = registry.GetTheme().GetGuiColorDictionary();
            if (colors.TryGetValue("editor.background", out var background) && Color.TryParse(background, out var back))
            {
                _editor.Background = new SolidColorBrush(back);
            }

            if (colors.TryGetValue("editor.foreground", out var foreground) && Color.TryParse(foreground, out var fore))
            {
                _editor.Foreground = new SolidColorBrush(fore);
            }
        }

        /// <summary>Gives the editor back the highlighting and colours it had.</summary>
        public void Dispose()
        {
            _editor.SyntaxHighlighting = _highlightingBefore;
            _editor.Background = _backgroundBefore;
            _editor.Foreground = _foregroundBefore;
        }
    }
}
