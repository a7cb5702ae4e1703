using Avalonia;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using EVVIVIO.Recorder.Mvvm.ViewModels.Scraper;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace EVVIVIO.Recorder.Desktop.Views.Scraper;

/// <summary>
/// A small window at the top of the screen while the user selects elements: what to select, and a stop button.
/// </summary>
public partial class SelectionWindow : ReactiveWindow<SelectionViewModel>
{
    // Gap between the top of the working area and the window, in device-independent pixels.
    private const double TopGap = 8;

    public SelectionWindow()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // True from the first mouse press anywhere on the screen (the global hook of the view model).
            var firstElementSelected = this.WhenAnyValue(v => v.ViewModel)
                .Select(vm => vm == null
                    ? Observable.Return(false)
                    : vm.MouseDownHookObservable.Take(1).Select(_ => true).StartWith(false))
                .Switch()
                .ObserveOn(RxApp.MainThreadScheduler);

            this.WhenAnyValue(v => v.ViewModel!.ShowSelectColumnToolTip, v => v.ViewModel!.ShowSelectNextElemetToolTip)
                .CombineLatest(firstElementSelected, (flags, first) => GetHint(flags.Item1, flags.Item2, first))
                .BindTo(this, v => v.hintTextBlock.Text)
                .DisposeWith(d);

            this.BindCommand(ViewModel, vm => vm.CancelSelection, v => v.stopSelectionButton).DisposeWith(d);
        });
    }

    /// <summary>Puts the window at the top centre of the working area of the screen (the primary one when null).</summary>
    public void SetPositionOnScreen(Screen? screen)
    {
        screen ??= Screens.Primary;
        if (screen == null)
            return;

        var area = screen.WorkingArea;
        var size = PixelSize.FromSize(FrameSize ?? ClientSize, screen.Scaling);
        Position = new PixelPoint(
            area.X + Math.Max(0, (area.Width - size.Width) / 2),
            area.Y + (int)(TopGap * screen.Scaling));
    }

    private static string GetHint(bool selectColumn, bool selectNextElement, bool firstElementSelected)
    {
        if (selectNextElement)
            return Localization.UI.ScrapingResult_SelectXPath_ToolTip;

        if (selectColumn)
            return firstElementSelected
                ? Localization.UI.SelectionTooltip_SelectSecondElement_TextBlock
                : Localization.UI.SelectionTooltip_SelectTwoElement_TextBlock;

        return string.Empty;
    }
}
