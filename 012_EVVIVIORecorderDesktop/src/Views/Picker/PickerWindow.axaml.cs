using Avalonia.Media.Imaging;
using Avalonia.ReactiveUI;
using BR.Enums;
using BR.Recorder;
using BR.XPath;
using DynamicData.Binding;
using EVVIVIO.Recorder.Mvvm.ViewModels;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace EVVIVIO.Recorder.Desktop.Views.Picker;

/// <summary>
/// Picks an element and lets the user edit, check and reduce its XPath; closes once saved or cancelled.
/// </summary>
public partial class PickerWindow : ReactiveWindow<PickerViewModel>
{
    public PickerWindow()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // The settings of the picked element; null while nothing is picked.
            var xPathSettings = this.WhenAnyValue(v => v.ViewModel!.ElementInformationViewModel)
                .Select(info => info == null
                    ? Observable.Return<XPathSettings?>(null)
                    : info.WhenAnyValue(x => x.XPathSettings).Select(x => (XPathSettings?)x))
                .Switch()
                .Replay(1)
                .RefCount();

            this.WhenAnyObservable(v => v.ViewModel!.ReduceXPathCommand.IsExecuting)
                .Select(executing => executing ? Localization.UI.PickerWindow_ReduceExecuting_HelpDescription : Localization.UI.PickerWindow_HelpDescription)
                .BindTo(this, v => v.helpTextBlock.Text)
                .DisposeWith(d);

            // The combo box holds display strings; the items are set before the selection is bound.
            // Set directly rather than bound, because a ReactiveUI binding of ItemsSource would give the
            // strings the view-model template (as in RecorderWindow).
            this.WhenAnyValue(v => v.ViewModel!.PickerModes)
                .Select(modes => modes.Select(EnumHelper.GetDisplayValue).ToArray())
                .Subscribe(modes => pickerModeComboBox.ItemsSource = modes)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.PickerMode, v => v.pickerModeComboBox.SelectedItem,
                    mode => mode.GetDisplayValue(),
                    item => item is string text ? text.ConvertFromDisplayValue<RecorderOrPickerMode>() : ViewModel!.PickerMode)
                .DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.ElementInformationViewModel, v => v.elementInformationView.ViewModel)
                .DisposeWith(d);
            this.Bind(ViewModel, vm => vm.ReverseXPathNodes, v => v.reverseXPathNodesCheckBox.IsChecked)
                .DisposeWith(d);

            xPathSettings.CombineLatest(this.WhenAnyValue(v => v.ViewModel!.ReverseXPathNodes), GetNodes)
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.xPathNodesItemsControl.ItemsSource)
                .DisposeWith(d);

            // The XPath text follows every change of the steps.
            xPathSettings.Select(settings => settings == null
                    ? Observable.Return(string.Empty)
                    : settings.WhenAnyPropertyChanged().StartWith(settings).Select(_ => settings.XPath))
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler)
                .BindTo(this, v => v.xPathTextBox.Text)
                .DisposeWith(d);

            var screenshot = xPathSettings.Select(settings => settings == null
                    ? Observable.Return<string?>(null)
                    : settings.WhenValueChanged(x => x.ScreenShotBase64))
                .Switch()
                .DistinctUntilChanged()
                .Select(ToBitmap)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Publish()
                .RefCount();
            screenshot.BindTo(this, v => v.screenshotImage.Source).DisposeWith(d);
            screenshot.Select(bitmap => bitmap != null).BindTo(this, v => v.screenshotPanel.IsVisible).DisposeWith(d);

            this.OneWayBind(ViewModel, vm => vm.MatchingElementsText, v => v.matchingElementsTextBlock.Text)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ErrorText, v => v.errorTextBlock.Text)
                .DisposeWith(d);
            this.OneWayBind(ViewModel, vm => vm.ErrorText, v => v.errorTextBlock.IsVisible, text => text != null)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.PickElementCommand, v => v.pickElementButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CheckXPathCommand, v => v.checkXPathButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.ReduceXPathCommand, v => v.reduceButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CompleteCommand, v => v.saveAndCloseButton).DisposeWith(d);
            this.BindCommand(ViewModel, vm => vm.CancelCommand, v => v.cancelAndCloseButton).DisposeWith(d);

            // Saving or cancelling ends by closing the window (a failed save does not emit).
            this.WhenAnyObservable(v => v.ViewModel!.CompleteCommand, v => v.ViewModel!.CancelCommand)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => Close())
                .DisposeWith(d);
        });
    }

    /// <summary>The steps in their order, or last first; a reversed copy is rebuilt when the steps change.</summary>
    private static IObservable<IEnumerable<XPathNode>?> GetNodes(XPathSettings? settings, bool reverse)
    {
        if (settings == null)
            return Observable.Return<IEnumerable<XPathNode>?>(null);

        if (!reverse)
            return Observable.Return<IEnumerable<XPathNode>?>(settings.Nodes);

        return settings.Nodes.ObserveCollectionChanges()
            .Select(_ => Unit.Default)
            .StartWith(Unit.Default)
            .Select(_ => (IEnumerable<XPathNode>?)Enumerable.Reverse(settings.Nodes).ToArray());
    }

    /// <summary>The screenshot is a PNG in base64; an unreadable one shows nothing.</summary>
    private static Bitmap? ToBitmap(string? base64)
    {
        if (string.IsNullOrEmpty(base64))
            return null;

        try
        {
            using var stream = new MemoryStream(Convert.FromBase64String(base64));
            return new Bitmap(stream);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
