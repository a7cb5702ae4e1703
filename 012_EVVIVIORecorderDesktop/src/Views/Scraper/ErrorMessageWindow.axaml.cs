using Avalonia.Controls;

namespace EVVIVIO.Recorder.Desktop.Views.Scraper;

/// <summary>An error of the scraper: a title and a description; the caller fills both.</summary>
public partial class ErrorMessageWindow : Window
{
    public ErrorMessageWindow()
    {
        InitializeComponent();
        okButton.Click += (_, _) => Close();
    }
}
