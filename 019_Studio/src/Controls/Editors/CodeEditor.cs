/*
 * Provides a C# script editor control built on AvaloniaEdit. It adds TextMate C# highlighting
 * whose theme follows the AppTheme property, and a completion popup filled by
 * Coder.GetComplitionList from the bound script context and namespaces. It also adds an overload
 * popup and a Ctrl+R rename flow that runs through a dialog and rewrites the whole text.
 * BindingText exposes the document text for two-way binding and tries to keep the caret in place.
 * Paste-as-string wraps clipboard text in a verbatim literal by swapping the clipboard contents
 * around a normal paste.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using AvaloniaEdit;
using AvaloniaEdit.CodeCompletion;
using AvaloniaEdit.TextMate;
using TextMateSharp.Grammars;
using BR.Engine;
using BR.Logic;
using CodeContractor.CodeAnalysis;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using ReactiveUI;
using Studio.Localization;
using Studio.Settings;
using Studio.Text;
using Studio.ViewModels.ProjectScreen;
using Studio.ViewModels.ProjectScreen.Tools;
using Studio.Views.ProjectScreen.Tools;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace Studio.Controls.Editors;

public class CodeEditor : TextEditor
{
    /// <summary>
    /// Passed to completion and to the rename view model; Ctrl+R does nothing when it is null.
    /// </summary>
    public static readonly DirectProperty<CodeEditor, Context> ScriptContextProperty = AvaloniaProperty.RegisterDirect<CodeEditor, Context>(nameof(ScriptContext), o => o.ScriptContext, (o, v) => o.ScriptContext = v);

    private Context _scriptContext;

    public Context ScriptContext
    {
        get => _scriptContext;
        set => SetAndRaise(ScriptContextProperty, ref _scriptContext, value);
    }

    /// <summary>
    /// When its Script is set, the script's AllNamespaces take precedence over Namespaces for
    /// completion; Ctrl+R also needs it to be non-null.
    /// </summary>
    public static readonly DirectProperty<CodeEditor, ScriptDocumentViewModel> ScriptDocumentProperty = AvaloniaProperty.RegisterDirect<CodeEditor, ScriptDocumentViewModel>(nameof(ScriptDocument), o => o.ScriptDocument, (o, v) => o.ScriptDocument = v);

    private ScriptDocumentViewModel _scriptDocument;

    public ScriptDocumentViewModel ScriptDocument
    {
        get => _scriptDocument;
        set => SetAndRaise(ScriptDocumentProperty, ref _scriptDocument, value);
    }

    /// <summary>
    /// Used by Ctrl+R; when null, the DataContext is tried as a StepPropertyValue instead.
    /// </summary>
    public static readonly DirectProperty<CodeEditor, StepPropertyValue> StepPropertyValueProperty = AvaloniaProperty.RegisterDirect<CodeEditor, StepPropertyValue>(nameof(StepPropertyValue), o => o.StepPropertyValue, (o, v) => o.StepPropertyValue = v);

    private StepPropertyValue _stepPropertyValue;

    public StepPropertyValue StepPropertyValue
    {
        get => _stepPropertyValue;
        set => SetAndRaise(StepPropertyValueProperty, ref _stepPropertyValue, value);
    }

    /// <summary>
    /// Changes reach UpdateAppTheme through OnPropertyChanged; only Light and Dark are mapped, and
    /// any other value throws there.
    /// </summary>
    public static readonly StyledProperty<AppTheme> AppThemeProperty = AvaloniaProperty.Register<CodeEditor, AppTheme>(nameof(AppTheme));

    public AppTheme AppTheme
    {
        get => GetValue(AppThemeProperty);
        set => SetValue(AppThemeProperty, value);
    }

    public static readonly DirectProperty<CodeEditor, IEnumerable<string>> NamespacesProperty = AvaloniaProperty.RegisterDirect<CodeEditor, IEnumerable<string>>(nameof(Namespaces), o => o.Namespaces, (o, v) => o.Namespaces = v);

    private const TextMateSharp.Grammars.ThemeName LightThemeName = TextMateSharp.Grammars.ThemeName.LightPlus;
    private const TextMateSharp.Grammars.ThemeName DarkThemeName = TextMateSharp.Grammars.ThemeName.DarkPlus;

    /// <summary>
    /// Cleared by its Closed handler, so a non-null value is how TextEntering and Ctrl+Space tell
    /// that a popup is open.
    /// </summary>
    private CompletionWindow _completionWindow;
    private OverloadInsightWindow _insightWindow;
    private IEnumerable<string> _namespaces;
    /// <summary>
    /// Created once in the constructor; it supplies the C# grammar and loads both the light and the
    /// dark theme.
    /// </summary>
    private readonly TextMateSharp.Grammars.RegistryOptions _registryOptions;
    /// <summary>
    /// Non-null only between OnLoaded and OnUnloaded, which is why UpdateAppTheme can be a no-op
    /// before load.
    /// </summary>
    private TextMate.Installation _textMateInstallation;

    public IEnumerable<string> Namespaces
    {
        get => _namespaces;
        set => SetAndRaise(NamespacesProperty, ref _namespaces, value);
    }

    /// <summary>
    /// The setter ignores null, so a null source value leaves the current text in place; the
    /// property binds two-way by default with an empty default.
    /// </summary>
    public static readonly DirectProperty<CodeEditor, string> BindingTextProperty = AvaloniaProperty.RegisterDirect<CodeEditor, string>(
        nameof(BindingText),
        editor => editor.BindingText,
        (editor, s) =>
        {
            if (s is not null)
            {
                editor.BindingText = s;
            }
        },
        string.Empty,
        BindingMode.TwoWay);

    public string BindingText
    {
        get => Document.Text;
        set
        {
            // Replacing Document.Text moves the caret, so the old offset is put back when the new
            // text is longer than it. For example, with the caret at 10, a 12-character text gets
            // the caret back at 10, while an 8-character text leaves it where the document placed
            // it.
            var caretOffset = CaretOffset;
            Document.Text = value;
            if (value.Length > caretOffset)
            {
                CaretOffset = caretOffset;
            }
        }
    }

    public CodeEditor()
    {
        ContextMenu = new ContextMenu();
        ContextMenu.Items.Add(new MenuItem { Header = UIElements.Command_Cut, InputGesture = new KeyGesture(Key.X, KeyModifiers.Control), Command = ReactiveCommand.Create(Cut) });
        ContextMenu.Items.Add(new MenuItem { Header = UIElements.Command_Copy, InputGesture = new KeyGesture(Key.C, KeyModifiers.Control), Command = ReactiveCommand.Create(Copy) });
        ContextMenu.Items.Add(new MenuItem { Header = UIElements.Command_Paste, InputGesture = new KeyGesture(Key.V, KeyModifiers.Control), Command = ReactiveCommand.Create(Paste) });
        // The same gesture object serves the menu item, which only displays it, and the key
        // binding, which actually handles the keystroke.
        var shieldingGesture = new KeyGesture(Key.V, KeyModifiers.Control | KeyModifiers.Shift);
        var shieldingPasteCommand = ReactiveCommand.CreateFromTask(PasteAsLiteralAsync);
        ContextMenu.Items.Add(new MenuItem() { Header = UIElements.PasteAsString_Header, InputGesture = shieldingGesture, Command = shieldingPasteCommand });
        KeyBindings.Add(new KeyBinding() { Gesture = shieldingGesture, Command = shieldingPasteCommand });

        // TextEntering runs before a character is inserted, so it can commit a completion first;
        // TextEntered runs after, so popups open with the caret past the typed '.' or '('.
        TextArea.TextEntering += TextEditor_TextArea_TextEntering;
        TextArea.TextEntered += TextEditor_TextArea_TextEntered;
        // Tunnel routing lets Ctrl+Space and Ctrl+R be seen here before the text area handles the
        // keys.
        AddHandler(InputElement.KeyDownEvent, Element_KeyDown, RoutingStrategies.Tunnel, false);

        _registryOptions = new TextMateSharp.Grammars.RegistryOptions(LightThemeName);
    }

    /// <summary>Takes the editor's theme (AvaloniaEdit styles TextEditor only).</summary>
    protected override Type StyleKeyOverride => typeof(TextEditor);

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);

        // Guards against a second installation if Loaded fires again without an Unloaded in
        // between.
        if (_textMateInstallation is null)
        {
            _textMateInstallation = this.InstallTextMate(_registryOptions);
            _textMateInstallation.SetGrammar(_registryOptions.GetScopeByExtension(".cs"));
        }

        // Reapplies the theme here because a change made before load returned early in
        // UpdateAppTheme.
        UpdateAppTheme(AppTheme);
    }

    protected override void OnUnloaded(RoutedEventArgs e)
    {
        base.OnUnloaded(e);

        if (_textMateInstallation is not null)
        {
            // Nulling the field after disposal lets a later OnLoaded install TextMate afresh.
            _textMateInstallation.Dispose();
            _textMateInstallation = null;
        }
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (change.Property == AppThemeProperty)
        {
            UpdateAppTheme(change.GetNewValue<AppTheme>());
        }
    }

    private void ShowCompletionWindow()
    {
        // A new window is created on every call and replaces the field.
        _completionWindow = new CompletionWindow(TextArea);
        _completionWindow.Closed += (c, d) => { _completionWindow = null; };
        var cwList = _completionWindow.CompletionList.CompletionData;

        var namespaces = GetScriptNamespaces();

        // Items are computed from the full text and the current caret offset, together with the
        // namespace list chosen by GetScriptNamespaces.
        var complitionItems = Coder.GetComplitionList(Text, CaretOffset, ScriptContext, namespaces);
        foreach (var ci in complitionItems)
        {
            cwList.Add(new CodeEditorCompletionData(ci));
        }

        _completionWindow.Show();
    }

    private void ShowOverloadWindow()
    {
        _insightWindow = new OverloadInsightWindow(TextArea);
        _insightWindow.Closed += (c, d) => { _insightWindow = null; };
        // Any loss of focus closes the popup, which in turn clears the field through Closed.
        _insightWindow.LostFocus += (c, d) => { _insightWindow.Close(); };

        _insightWindow.Provider = null;

        _insightWindow.Show();
    }

    private bool IsCharIdentifier(char c)
    {
        // Decides both whether a typed character keeps filtering the completion list and how far
        // Ctrl+Space scans back for the word prefix.
        return char.IsLetterOrDigit(c) || c == '_';
    }

    private void UpdateAppTheme(AppTheme appTheme)
    {
        if (_textMateInstallation is null)
        {
            return;
        }

        var registryTheme = appTheme switch
        {
            AppTheme.Light => LightThemeName,
            AppTheme.Dark => DarkThemeName,
            _ => throw new ArgumentOutOfRangeException(nameof(appTheme)),
        };

        _textMateInstallation.SetTheme(_registryOptions.LoadTheme(registryTheme));
    }

    private IEnumerable<string> GetScriptNamespaces()
    {
        var script = ScriptDocument?.Script;
        // The script's AllNamespaces are used when a Script exists, otherwise Namespaces. If the
        // chosen source is null, the result is Coder.DefaultNamespaces, even when Namespaces is
        // set but the script's list is null.
        return (script is null ? Namespaces : script.AllNamespaces) ?? Coder.DefaultNamespaces;
    }

    private void TextEditor_TextArea_TextEntering(object sender, Avalonia.Input.TextInputEventArgs e)
    {
        if (_completionWindow is not null)
        {
            // Typing a character such as ';' or ' ' while the popup is open inserts the selected
            // item before that character lands. Letters, digits and '_' keep filtering the list
            // instead.
            if (!string.IsNullOrEmpty(e.Text) && !IsCharIdentifier(e.Text[0]))
            {
                _completionWindow.CompletionList.RequestInsertion(e);
            }
        }
    }

    private void TextEditor_TextArea_TextEntered(object sender, Avalonia.Input.TextInputEventArgs e)
    {
        switch (e.Text)
        {
            case ".":
                ShowCompletionWindow();
                break;
            case "(":
                ShowOverloadWindow();
                break;
        }
    }

    private async void Element_KeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Space:
                // HasFlag with the combined value requires both Control and Shift, and other
                // modifiers may also be held. This branch is checked first because the Ctrl+Space
                // branch demands exactly Control.
                if (e.KeyModifiers.HasFlag(KeyModifiers.Control | KeyModifiers.Shift))
                {
                    if (_completionWindow?.IsVisible == true)
                    {
                        _completionWindow.Close();
                    }
                    ShowOverloadWindow();
                    e.Handled = true;
                }
                else if (e.KeyModifiers == KeyModifiers.Control)
                {
                    ShowCompletionWindow();
                    if (CaretOffset > 0)
                    {
                        var identifier = "";
                        // Walks left from the caret while characters are identifier characters.
                        // For example, with "foo.Bar" and the caret at 7, it collects 'r', 'a' and
                        // 'B' into "Bar" and stops at '.'.
                        for (var i = CaretOffset; i > 0 && IsCharIdentifier(Text[i - 1]); i--)
                        {
                            var c = Text[i - 1];
                            identifier = c + identifier;
                        }
                        if (!string.IsNullOrEmpty(identifier))
                        {
                            _completionWindow.CompletionList.SelectItem(identifier);
                            // Moving StartOffset back by the prefix length, 3 for "Bar", makes the
                            // chosen item replace the already typed prefix rather than append to
                            // it.
                            _completionWindow.StartOffset -= identifier.Length;
                        }
                    }

                    e.Handled = true;
                }
                break;
            case Key.R:
                {
                    if (e.KeyModifiers == KeyModifiers.Control)
                    {
                        var stepPropertyValue = StepPropertyValue ?? DataContext as StepPropertyValue;
                        if (ScriptContext is not null
                            && ScriptDocument is not null
                            && stepPropertyValue is not null)
                        {
                            var identifierName = string.Empty;
                            // Takes the first identifier whose span intersects the caret; a caret
                            // at either end of the name counts as touching it.
                            foreach (var identifierNameSyntax in CSharpCodeAnalyzer.FindIdentifierNames(Text))
                            {
                                var span = identifierNameSyntax.Span;
                                if (span.IntersectsWith(CaretOffset))
                                {
                                    var identifier = identifierNameSyntax.Identifier;
                                    identifierName = identifier.ValueText;
                                    break;
                                }
                            }

                            if (identifierName.Length > 0)
                            {
                                var textService = new VariableSearchService();
                                var vm = new RenameVariableViewModel(textService, ScriptDocument, ScriptContext, stepPropertyValue, identifierName);
                                // The dialog opens only when Find reports at least one match, and
                                // the text is rewritten only when the dialog returns true.
                                if ((await vm.Find.Execute()) > 0
                                    && await new Window()
                                    {
                                        WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                        Content = new RenameVariableView() { ViewModel = vm },
                                        ShowInTaskbar = false,
                                        MinWidth = 550,
                                        MinHeight = 200,
                                        Title = UIElements.RenameVariableView_Title,
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                    }.ShowDialog<bool>(this.GetWindow()))
                                {
                                    // Uses the names held by the view model after the dialog, not
                                    // identifierName, and replaces the whole text in one
                                    // assignment.
                                    Text = textService.ReplaceInText(Text, vm.NameOfEntityToRename!, vm.NewEntityName!);
                                }
                            }
                        }

                        // Marked handled whenever Ctrl+R is pressed, even if nothing was renamed,
                        // so the key never reaches the text area.
                        e.Handled = true;
                    }
                    break;
                }
        }
    }

    public async Task PasteAsLiteralAsync()
    {
        if (!CanPaste)
        {
            return;
        }

        // Without a top level or a clipboard, the paste is silently skipped.
        var window = TopLevel.GetTopLevel(this);
        if (window?.Clipboard is not { } clipboard)
        {
            return;
        }
        var clipboardText = await clipboard.GetTextAsync();
        if (string.IsNullOrEmpty(clipboardText))
        {
            return;
        }

        var modifiedText = ShieldingText(clipboardText);

        try
        {
            // Paste reads from the clipboard, so the literal is placed there first. The finally
            // block restores the user's original text even if the paste throws.
            await clipboard.SetTextAsync(modifiedText);
            await PasteAsync();
        }
        finally
        {
            await clipboard.SetTextAsync(clipboardText);
        }
    }

    private static string ShieldingText(string text)
    {
        // Doubles each quote and wraps the result in a verbatim literal, so the input a"b becomes
        // @"a""b".
        return "@\"" + text.Replace("\"", "\"\"") + "\"";
    }

    private Task PasteAsync()
    {
        // Completes on the first TextChanged after Paste. This lets PasteAsLiteralAsync wait until
        // the paste has read the clipboard before restoring it.
        var tcs = new TaskCompletionSource();

        void Handler(object? _, EventArgs __)
        {
            // Unsubscribes itself so that only the paste's own change completes the task, once.
            TextChanged -= Handler;
            tcs.SetResult();
        }

        TextChanged += Handler;

        Paste();

        return tcs.Task;
    }
}
