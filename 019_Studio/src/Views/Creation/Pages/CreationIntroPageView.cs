/*
 * Builds the wizard's opening page in code: a centered header above two side-by-side cards, each
 * with a title, a wrapped description and an accent button. The buttons are fields, so the
 * activation block can bind them to the view model's CreateScript and CreateProject commands.
 * Those bindings are disposed when the view deactivates.
 */
using System.Reactive.Disposables;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.ReactiveUI;
using ReactiveUI;
using Studio.Localization;
using Studio.ViewModels.Creation;

namespace Studio.Views.Creation;

/// <summary>The wizard's first page, built in code: a card for a new script and one for a new project.</summary>
public class CreationIntroPageView : ReactiveUserControl<CreationIntroPageViewModel>
{
    /// <summary>
    /// These are fields rather than being built inside Card, because the activation block must
    /// reach them to bind their commands.
    /// </summary>
    private readonly Button _createScript = new() { Content = UIElements.CreateNewPage_CreateScript_Action };
    private readonly Button _createProject = new() { Content = UIElements.CreateNewPage_CreateProject_Action };

    public CreationIntroPageView()
    {
        var cards = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 24d, HorizontalAlignment = HorizontalAlignment.Center };
        cards.Children.Add(Card(UIElements.CreateNewPage_CreateScript_Title, UIElements.CreateNewPage_CreateScript_Description, _createScript));
        cards.Children.Add(Card(UIElements.CreateNewPage_CreateProject_Title, UIElements.CreateNewPage_CreateProject_Description, _createProject));
        var page = new StackPanel { Spacing = 24d, Margin = new Avalonia.Thickness(32d), VerticalAlignment = VerticalAlignment.Center };
        page.Children.Add(new TextBlock { Text = UIElements.CreateNewPage_Header, FontSize = 22d, HorizontalAlignment = HorizontalAlignment.Center });
        page.Children.Add(cards);
        Content = page;

        this.WhenActivated(d =>
        {
            this.BindCommand(ViewModel, vm => vm.CreateScript, v => v._createScript).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CreateProject, v => v._createProject).DisposeWith(d);
        });
    }

    private static Control Card(string title, string description, Button action)
    {
        // Card changes the button it is given by adding the accent class, so each button should
        // pass through Card once.
        action.Classes.Add("accent");
        var card = new StackPanel { Spacing = 8d, Width = 260d };
        card.Children.Add(new TextBlock { Text = title, FontSize = 18d });
        card.Children.Add(new TextBlock { Text = description, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
        card.Children.Add(action);
        // The border brush is bound through the indexer to a dynamic resource rather than read
        // once, so it follows resource and theme changes.
        return new Border
        {
            Child = card,
            Padding = new Avalonia.Thickness(16d),
            BorderThickness = new Avalonia.Thickness(1d),
            CornerRadius = new Avalonia.CornerRadius(6d),
            [!Border.BorderBrushProperty] = new Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension("SystemControlForegroundBaseLowBrush")
        };
    }
}
