using Avalonia.Controls;
using Avalonia.Input;

namespace EVVIVIO.Recorder.Desktop.Views.Scraper;

/// <summary>The title bar of a frameless window: dragging it moves the window, its button closes it.</summary>
public partial class TitleBar : UserControl
{
    public TitleBar()
    {
        InitializeComponent();
        closeButton.Click += (_, _) => (TopLevel.GetTopLevel(this) as Window)?.Close();
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        // The close button handles its own presses, so only presses on the bar itself get here.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && TopLevel.GetTopLevel(this) is Window window)
        {
            window.BeginMoveDrag(e);
        }
    }
}
