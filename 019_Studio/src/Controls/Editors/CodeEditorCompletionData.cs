using Avalonia.Media;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.Document;
using AvaloniaEdit.Editing;
using BR.Engine;

namespace Studio.Controls;

/// <summary>One name offered by the code editor's completion list, from <see cref="Coder.GetComplitionList"/>.</summary>
public class CodeEditorCompletionData : ICompletionData
{
    public CodeEditorCompletionData(CompletionSuggestion suggestion)
    {
        Suggestion = suggestion;
    }

    public CompletionSuggestion Suggestion { get; }

    public IImage? Image => null;

    public string Text => Suggestion.Text;

    /// <summary>The name, with what it is (variable, method, ...).</summary>
    public object Content => $"{Suggestion.Text}  ({Suggestion.Kind})";

    public object Description => Suggestion.Description;

    /// <summary>The context's variables come first among equal matches.</summary>
    public double Priority => Suggestion.Kind == CompletionKind.Variable ? 1d : 0d;

    /// <summary>Replaces what was typed of the name with the whole name.</summary>
    public void Complete(TextArea textArea, ISegment completionSegment, EventArgs insertionRequestEventArgs)
        => textArea.Document.Replace(completionSegment, Text);
}
