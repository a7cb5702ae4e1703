using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using System.Data;
using System.Linq;

namespace EVVIVIO.Recorder.Desktop.Views.Scraper.Result;

/// <summary>Shows the scraped table as it is now.</summary>
public partial class PreviewDataTableWindow : Window
{
    public PreviewDataTableWindow()
    {
        InitializeComponent();
        resizeGrip.PointerPressed += (_, e) =>
        {
            if (e.GetCurrentPoint(resizeGrip).Properties.IsLeftButtonPressed)
                BeginResizeDrag(WindowEdge.SouthEast, e);
        };
    }

    /// <summary>One text column per table column, each row as its values; null empties the grid.</summary>
    public void LoadData(DataTable? table)
    {
        dataGrid.ItemsSource = null;
        dataGrid.Columns.Clear();
        if (table == null)
            return;

        for (var i = 0; i < table.Columns.Count; i++)
        {
            dataGrid.Columns.Add(new DataGridTextColumn
            {
                Header = table.Columns[i].ColumnName,
                Binding = new Binding($"[{i}]")
            });
        }

        dataGrid.ItemsSource = table.Rows.Cast<DataRow>().Select(row => row.ItemArray).ToArray();
    }
}
