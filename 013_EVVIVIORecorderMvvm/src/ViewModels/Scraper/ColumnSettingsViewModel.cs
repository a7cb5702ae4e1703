using BR.XPath;

using ReactiveUI;
using ReactiveUI.SourceGenerators;

using System.Data;
using System.Reactive;

namespace EVVIVIO.Recorder.Mvvm.ViewModels.Scraper
{
    /// <summary>One scraped column: its name (editable unless the first row names the columns), its XPath and first value.</summary>
    public partial class ColumnSettingsViewModel : ReactiveObject
    {
        [Reactive]
        public partial bool CanChangeName { get; set; }

        public DataColumn DataColumn { get; }

        public XPathSettings? XPathSettings { get; }

        /// <summary>A name that another column has already is refused.</summary>
        public string ColumnName
        {
            get => DataColumn.ColumnName;
            set
            {
                if (!string.IsNullOrWhiteSpace(value) && DataColumn.Table?.Columns[value] is null)
                {
                    DataColumn.ColumnName = value;
                }

                this.RaisePropertyChanged();
            }
        }

        /// <summary>The column's value in the first row.</summary>
        public string? PreviewValue => DataColumn.Table is { Rows.Count: > 0 } table ? table.Rows[0][DataColumn]?.ToString() : null;

        public ReactiveCommand<Unit, Unit>? EditCommand { get; }

        public ReactiveCommand<Unit, Unit> DeleteCommand { get; }

        public ColumnSettingsViewModel(DataColumn dataColumn, XPathSettings xPathSettings)
        {
            DataColumn = dataColumn;
            XPathSettings = xPathSettings;
            EditCommand = ReactiveCommand.Create(() => { });
            DeleteCommand = ReactiveCommand.Create(() => { });
        }
    }
}
