using Avalonia.Controls;

namespace EVVIVIO.Recorder.Desktop.Views.Scraper;

/// <summary>The tool tip that explains the next-page element of the scraper.</summary>
public partial class PaginationToolTipView : UserControl
{
    public PaginationToolTipView()
    {
        InitializeComponent();
    }
}
