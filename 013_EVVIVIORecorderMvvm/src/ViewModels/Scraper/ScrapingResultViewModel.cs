/*
 * Holds the state behind a scrape result. A list of XPath settings is turned into a columns XML
 * string and handed to the element picker's scrape call, and the returned DataTable is shown with
 * one ColumnSettingsViewModel per column. The table, the XpathSettings list and ColumnSettings are
 * kept aligned by index, and a new DataTable or a new XpathSettings reference rebuilds the column
 * view models. The first-row-as-header option moves the table's first row into the column names
 * and back, keeping the replaced names and values in two fields. Editing an XPath opens a picker
 * view model through an interaction and writes the confirmed result back in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using BR.Recorder;
using BR.XPath;
using DynamicData;
using DynamicData.Binding;
using EVVIVIO.Recorder.Mvvm.Localization;
using EVVIVIO.Recorder.Picker;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
namespace EVVIVIO.Recorder.Mvvm.ViewModels.Scraper;

public partial class ScrapingResultViewModel : ReactiveObject
{
    private const string DefaultColumnName = "Column";

    /// <summary>
    /// Column names the table had when the header option was switched on. They are written back, by
    /// column index, when it is switched off.
    /// </summary>
    private string[] _userColumnNames = Array.Empty<string>();

    /// <summary>
    /// Text of the first row taken out of the table to become the header. It is reinserted as row 0
    /// when the option is switched off.
    /// </summary>
    private IEnumerable<string?> _originalFirstRowValues = Array.Empty<string?>();

    private readonly IAbstractFactory<PickerViewModel> _pickerViewModelFactory;

    private readonly CompositeDisposable _columnSettingsSubscriptions = new CompositeDisposable();

    /// <summary>
    /// Replaced at the start of each scrape, so a cancel only reaches the scrape running at that
    /// moment.
    /// </summary>
    private CancellationTokenSource _scrapingCancelationToken = new CancellationTokenSource();

    [Reactive]
    public partial bool IsLoading { get; set; }

    [Reactive]
    public partial bool IsBusyIndicatorVisible { get; set; }

    public ReactiveCommand<Unit, Unit> CloseCommand { get; }

    public ReactiveCommand<Unit, string> CompleteCommand { get; }

    public ReactiveCommand<Unit, Unit> RestartSelectionCommand { get; }

    public ReactiveCommand<Unit, Unit> SelectNextPageElementCommand { get; }

    public ReactiveCommand<Unit, Unit> EditNextPageElementCommand { get; }

    public ReactiveCommand<XPathSettings, Unit> EditXPathSettingsCommand { get; }

    public ReactiveCommand<Unit, Unit> ShowDataTableCommand { get; }

    public ReactiveCommand<Unit, Unit> ScrapDataCommand { get; }

    public ReactiveCommand<Unit, Unit> ClearNextPageXPath { get; }

    public ReactiveCommand<Unit, Unit> DeleteColumnCommand { get; }

    public ReactiveCommand<Unit, Unit> SelectColumnCommand { get; }

    [Reactive]
    public partial IElementPicker? ElementPicker { get; set; }

    [Reactive]
    public partial DataTable? DataTable { get; set; }

    [Reactive]
    public partial bool UseFirstRowAsHeader { get; set; }

    [Reactive]
    public partial (string Title, string Message)? ErrorMessage { get; set; }

    [Reactive]
    public partial ColumnSettingsViewModel? SelectedItem { get; set; }

    [Reactive]
    public partial RecorderOrPickerMode CurrentPickerMode { get; set; }

    [Reactive]
    public partial XPathSettings? NextPageElementXPathSettings { get; set; }

    [Reactive]
    public partial bool UseHorizontalScroll { get; set; }

    [Reactive]
    public partial bool UseVerticalScroll { get; set; }

    [Reactive]
    public partial int ColumnsCount { get; set; }

    public ObservableCollection<ColumnSettingsViewModel> ColumnSettings { get; }

    [Reactive]
    public partial ObservableCollection<XPathSettings>? XpathSettings { get; set; }

    public Interaction<DataTable, Unit> ShowDataTableInteraction { get; } = new Interaction<DataTable, Unit>();

    public Interaction<Unit, IDisposable> ShowSelectionWindowInteraction { get; } = new Interaction<Unit, IDisposable>();

    public Interaction<PickerViewModel, Unit> ShowPickerWindowInteraction { get; } = new Interaction<PickerViewModel, Unit>();

    public ScrapingResultViewModel(IAbstractFactory<PickerViewModel> pickerViewModelFactory)
    {
        _pickerViewModelFactory = pickerViewModelFactory;
        // Set before any binding exists. The binding to ScrapDataCommand.IsExecuting below
        // overwrites it whenever that observable reports.
        IsLoading = true;
        CloseCommand = ReactiveCommand.Create(delegate
        {
        });
        CompleteCommand = ReactiveCommand.Create(CreateXmlString);
        RestartSelectionCommand = ReactiveCommand.CreateFromTask((Func<Task>)CancelScraping, (IObservable<bool>?)null);
        SelectColumnCommand = ReactiveCommand.Create(delegate { });
        SelectNextPageElementCommand = ReactiveCommand.Create(delegate { });
        // Enabled only while a next-page XPath exists, so the null-forgiving read inside always
        // has a value when the command runs.
        EditNextPageElementCommand = ReactiveCommand.CreateFromTask(delegate (CancellationToken _)
        {
            return CommandEditElementXPathAsync(NextPageElementXPathSettings!);
        }, from x in this.WhenAnyValue((ScrapingResultViewModel x) => x.NextPageElementXPathSettings)
            select x != null);
        EditXPathSettingsCommand = ReactiveCommand.CreateFromTask<XPathSettings>(CommandEditElementXPathAsync);
        ScrapDataCommand = ReactiveCommand.CreateFromTask((Func<Task>)ScrapDataHandle, (IObservable<bool>?)null);
        ShowDataTableCommand = ReactiveCommand.CreateFromTask(ShowDataTableHandle, (IObservable<bool>?)null);
        ClearNextPageXPath = ReactiveCommand.Create(delegate
        {
            NextPageElementXPathSettings = null;
        });
        DeleteColumnCommand = ReactiveCommand.Create(Delete);
        ColumnSettings = new ObservableCollection<ColumnSettingsViewModel>();
        // For each column view model in the list, forwards its edit command to
        // EditXPathSettingsCommand (only when it has XPath settings) and its delete command to
        // DeleteColumnCommand. SubscribeMany disposes these forwardings when the item leaves the
        // list.
        ColumnSettings.ToObservableChangeSet().ObserveOn(RxApp.TaskpoolScheduler).SubscribeMany(delegate (ColumnSettingsViewModel vm)
        {
            return vm.EditCommand!.Where((Unit _) => vm.XPathSettings != null).Select((Unit _) => vm.XPathSettings).InvokeCommand(EditXPathSettingsCommand);
        }).SubscribeMany(delegate (ColumnSettingsViewModel vm)
        {
            return vm.DeleteCommand.Select((Unit _) => Unit.Default).InvokeCommand(DeleteColumnCommand);
        }).Subscribe();
        // IsLoading mirrors whether a scrape is running.
        this.WhenAnyObservable((ScrapingResultViewModel x) => x.ScrapDataCommand.IsExecuting).BindTo(this, (ScrapingResultViewModel x) => x.IsLoading);
        (from _ in this.WhenAnyValue((ScrapingResultViewModel x) => x.DataTable)
            select _).Subscribe(delegate
        {
            // Runs once at subscription with the current value, and again on each new table.
            UpdateColumnSettings();
        });
        (from _ in this.WhenAnyValue((ScrapingResultViewModel x) => x.XpathSettings)
            select _).Subscribe(delegate
        {
            // Only a new collection reference comes through here. Adding, removing or replacing
            // items inside the current collection does not.
            UpdateColumnSettings();
        });
        (from x in this.WhenAnyValue((ScrapingResultViewModel x) => x.IsLoading)
            select x).Subscribe(delegate (bool isLoading)
        {
            if (isLoading)
            {
                // The timer reads IsLoading when it fires, 20 seconds later, so the busy indicator
                // appears only if loading is still going on then. A shorter scrape never shows it.
                Observable.Timer(TimeSpan.FromSeconds(20.0)).ObserveOn(RxApp.MainThreadScheduler).Subscribe(delegate
                {
                    IsBusyIndicatorVisible = IsLoading;
                });
            }
            else
            {
                // Hides the indicator at once when loading ends.
                IsBusyIndicatorVisible = isLoading;
            }
        });
        (from x in this.WhenAnyValue((ScrapingResultViewModel x) => x.UseFirstRowAsHeader)
            select x).Subscribe(delegate
        {
            // Moves the first row into or out of the header each time the option flips. The call
            // at subscription returns early because no table exists yet.
            ChangeColumnsName();
        });
        (from x in this.WhenAnyValue((ScrapingResultViewModel x) => x.ColumnSettings.Count)
            select x).BindTo(this, (ScrapingResultViewModel x) => x.ColumnsCount);
    }

    public async Task CancelScraping()
    {
        // IsExecuting yields its current state first, so Take(1) reads whether a scrape runs right
        // now. If none runs, nothing is cancelled.
        if (await ScrapDataCommand.IsExecuting.Take(1))
        {
            _scrapingCancelationToken.Cancel();
        }
    }

    private async Task ScrapDataHandle()
    {
        _scrapingCancelationToken = new CancellationTokenSource();
        // Copied to a local so the callback and the catch filter check this run's source, even if
        // a later run replaces the field.
        CancellationToken token = _scrapingCancelationToken.Token;
        string xPathString = CreateXmlString();
        try
        {
            // The callback throws once cancellation is requested, which ends the scrape through
            // the first catch. int.MaxValue is passed as the last argument.
            DataTable dataTable = await ElementPicker!.ScrapeStructElementsAsync(xPathString, token, delegate
            {
                token.ThrowIfCancellationRequested();
            }, int.MaxValue);
            if (UseFirstRowAsHeader)
            {
                // A new set of columns has no saved names yet; a scrape that adds a column keeps
                // the names saved when the option was switched on.
                if (DataTable == null)
                {
                    _userColumnNames = (from x in dataTable.Columns.Cast<DataColumn>()
                        select x.ColumnName).ToArray();
                }
                // Requires at least one row. With none, the indexing throws and the general catch
                // below reports it.
                _originalFirstRowValues = (from x in dataTable.Rows[0].ItemArray
                    select x?.ToString()).ToArray();
                ChangeFirstColumnToFirstRow(dataTable);
            }
            // Assigning the table triggers UpdateColumnSettings through the constructor's
            // subscription.
            DataTable = dataTable;
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception ex2)
        {
            // Any other failure is shown through ErrorMessage and the XPath list is emptied. A
            // cancel that was requested ends silently in the catch above.
            ErrorMessage = (Resources.Scraper_ScrapData_ErrorMessage, ex2.Message);
            XpathSettings!.Clear();
        }
    }

    /// <summary>
    /// Builds pointpath/columns with one column element per XPath setting, in list order, each read
    /// as innerText. Names come from the table's columns by index, and settings past the last table
    /// column get generated names.
    /// </summary>
    private string CreateXmlString()
    {
        if (XpathSettings == null)
        {
            // With no XPath list, CompleteCommand returns this empty string too.
            return string.Empty;
        }
        XDocument xDocument = new XDocument(new XElement(XName.Get("pointpath"), new XElement(XName.Get("columns"))));
        string[] columnNames = new string[XpathSettings.Count];
        if (DataTable != null)
        {
            if (DataTable.Columns.Count >= XpathSettings.Count)
            {
                for (int i = 0; i < XpathSettings.Count; i++)
                {
                    columnNames[i] = DataTable.Columns[i].ColumnName;
                }
            }
            else
            {
                for (int j = 0; j < DataTable.Columns.Count; j++)
                {
                    columnNames[j] = DataTable.Columns[j].ColumnName;
                }
                for (int k = DataTable.Columns.Count; k < XpathSettings.Count; k++)
                {
                    // With k as the start, the name is Column plus the first free number from k.
                    // With table names A and B and three settings, slot 2 becomes Column2. Slots
                    // not yet filled are null and match nothing.
                    columnNames[k] = CreateColumnName(columnNames, null, k);
                }
            }
        }
        else
        {
            for (int l = 0; l < XpathSettings.Count; l++)
            {
                // Without a table, the names are Column0, Column1 and so on.
                columnNames[l] = "Column" + l.ToString();
            }
        }
        for (int m = 0; m < XpathSettings.Count; m++)
        {
            AddToXMLDocument(xDocument, columnNames[m], "innerText", XpathSettings[m].XPath);
        }
        return xDocument.ToString();
    }

    private void AddToXMLDocument(XDocument xDoc, string columnName, string attrName, string xPath)
    {
        // Appends under the first columns element. The document built in CreateXmlString has
        // exactly one.
        XElement xElement = xDoc.Descendants(XName.Get("columns")).First();
        xElement.Add(new XElement(XName.Get("column"), new XAttribute(XName.Get("name"), columnName), new XAttribute(XName.Get("attrname"), attrName), new XAttribute(XName.Get("xpath"), xPath)));
    }

    private void UpdateColumnSettings()
    {
        // Disposes the CanChangeName bindings of the old view models before dropping them.
        _columnSettingsSubscriptions.Clear();
        ColumnSettings.Clear();
        if (DataTable == null || XpathSettings == null)
        {
            return;
        }
        // Column i of the table is paired with XPath setting i. Only indexes present in both are
        // paired.
        for (int i = 0; i < Math.Min(XpathSettings.Count, DataTable.Columns.Count); i++)
        {
            DataColumn dataColumn = DataTable.Columns[i];
            XPathSettings xPathSettings = XpathSettings[i];
            // Names can be edited only while the header option is off, because otherwise they come
            // from the first row.
            ColumnSettingsViewModel columnSettingsViewModel = new ColumnSettingsViewModel(dataColumn, xPathSettings);
            (from x in this.WhenAnyValue((ScrapingResultViewModel x) => x.UseFirstRowAsHeader)
                select !x).BindTo(columnSettingsViewModel, (ColumnSettingsViewModel x) => x.CanChangeName).DisposeWith(_columnSettingsSubscriptions);
            ColumnSettings.Add(columnSettingsViewModel);
        }
    }

    private void Delete()
    {
        // Needs a selected item. Removing it from the table, the settings and the view model list
        // keeps the three aligned by index. The names and first row saved for the header option
        // lose the deleted column too.
        int index = DataTable!.Columns.IndexOf(SelectedItem!.DataColumn);
        if (UseFirstRowAsHeader)
        {
            _userColumnNames = _userColumnNames.Where((_, i) => i != index).ToArray();
            _originalFirstRowValues = _originalFirstRowValues.Where((_, i) => i != index).ToArray();
        }
        // Removing items does not replace the XpathSettings reference, so no rebuild is triggered.
        // The view model is therefore removed here directly.
        DataTable.Columns.Remove(SelectedItem.DataColumn);
        XpathSettings!.Remove(SelectedItem.XPathSettings);
        ColumnSettings.Remove(SelectedItem);
    }

    private async Task ShowDataTableHandle(CancellationToken cancellationToken)
    {
        if (DataTable != null)
        {
            // The interaction handler displays the table. Nothing happens without one.
            await ShowDataTableInteraction.Handle(DataTable);
        }
    }

    /// <summary>
    /// Adapts a column collection to the overload that takes a list of names.
    /// </summary>
    private string CreateColumnName(DataColumnCollection columns, object? value, int? startValue = null)
    {
        IEnumerable<string> names = columns.Cast<DataColumn>().Select((DataColumn c) => c.ColumnName);
        return CreateColumnName(names, value, startValue);
    }

    private string CreateColumnName(IEnumerable<string?> names, object? value, int? startValue = null)
    {
        string str = string.Empty;
        // The base is the value's text, or Column when the value is null or blank.
        str = ((value == null || string.IsNullOrWhiteSpace(value.ToString())) ? "Column" : value.ToString()!);
        // Without a start number, a base that is not taken is used as is. For example, Price among
        // Name and Qty stays Price.
        if (!startValue.HasValue && !names.Contains(str))
        {
            return str;
        }
        int i;
        // Otherwise the first free suffix from startValue (or 1) is appended. For example, Price
        // among Price and Price1 becomes Price2.
        for (i = startValue ?? 1; names.Contains(str + i); i++)
        {
        }
        return str + i;
    }

    private async Task CommandEditElementXPathAsync(XPathSettings xPathSettings)
    {
        // Each edit gets a new picker view model, seeded with the setting and the current picker
        // mode.
        PickerViewModel pickerVm = _pickerViewModelFactory.Create();
        pickerVm.ElementInformationViewModel = new ElementInformationViewModel
        {
            XPathSettings = xPathSettings
        };
        pickerVm.PickerMode = CurrentPickerMode;
        // Waits until the interaction handler returns, then reads the outcome from the same view
        // model.
        await ShowPickerWindowInteraction.Handle(pickerVm);
        // The picked XPath takes the place of the edited one: the next page's, or the column's.
        var edited = pickerVm.ElementInformationViewModel?.XPathSettings;
        if (pickerVm.IsConfirmed && edited != null)
        {
            // Compared by reference, so only the exact next-page instance takes this branch.
            if (ReferenceEquals(xPathSettings, NextPageElementXPathSettings))
            {
                NextPageElementXPathSettings = edited;
            }
            else if (XpathSettings?.IndexOf(xPathSettings) is >= 0 and var index)
            {
                // Reached only when the edited setting is still in the list. Otherwise the picked
                // result is dropped.
                XpathSettings[index] = edited;
            }
        }
    }

    private void ChangeColumnsName()
    {
        if (DataTable == null || DataTable.Rows.Count == 0)
        {
            return;
        }
        if (UseFirstRowAsHeader)
        {
            // Header on: the current names and the first row are saved before the first row
            // becomes the header.
            _userColumnNames = (from x in DataTable.Columns.Cast<DataColumn>()
                select x.ColumnName).ToArray();
            _originalFirstRowValues = from x in DataTable.Rows[0].ItemArray
                select x?.ToString();
            ChangeFirstColumnToFirstRow(DataTable);
        }
        else
        {
            IEnumerable<string> columnNames = DataTable.Columns.Cast<DataColumn>().Select((DataColumn x) => x.ColumnName);
            // Header off: the saved first-row values are put back as a new row 0, one per column
            // by index.
            DataRow dataRow = DataTable.NewRow();
            for (int i = 0; i < columnNames.Count(); i++)
            {
                dataRow[i] = _originalFirstRowValues.ElementAt(i);
            }
            DataTable.Rows.InsertAt(dataRow, 0);
            // Then the saved names are restored, and columns past them get Column-based names. For
            // example, saved Name and Price with three columns gives Name, Price, Column.
            if (_userColumnNames.Length >= DataTable.Columns.Count)
            {
                SetUserColumnsToDataTable(DataTable);
            }
            else
            {
                SetUserColumnsToDataTable(DataTable);
                for (int j = _userColumnNames.Length; j < DataTable.Columns.Count; j++)
                {
                    // These columns still carry GUID names, so the generated name only has to
                    // avoid the names already restored.
                    DataTable!.Columns[j].ColumnName = CreateColumnName(DataTable.Columns, null);
                }
            }
        }
        // The DataTable reference did not change, so its subscription does not fire. The column
        // view models are rebuilt here.
        UpdateColumnSettings();
    }

    private void SetColumnNameGuid(DataTable dataTable)
    {
        for (int i = 0; i < dataTable.Columns.Count; i++)
        {
            // Gives every column a unique throwaway name, so the renaming that follows cannot
            // clash with a name still held by another column. DataColumnCollection rejects
            // duplicate names.
            dataTable.Columns[i].ColumnName = Guid.NewGuid().ToString();
        }
    }

    private void SetUserColumnsToDataTable(DataTable dataTable)
    {
        SetColumnNameGuid(dataTable);
        for (int i = 0; i < Math.Min(_userColumnNames.Length, dataTable.Columns.Count); i++)
        {
            dataTable.Columns[i]!.ColumnName = _userColumnNames[i];
        }
    }

    private void ChangeFirstColumnToFirstRow(DataTable? table)
    {
        // Requires at least one row. Each column is renamed from the first row's value in the same
        // position, skipping names already in use. A row of Name, blank, Name on columns Column0
        // to Column2 gives Name, Column, Name1.
        object[] itemArray = table!.Rows[0].ItemArray;
        for (int i = 0; i < table!.Columns.Count; i++)
        {
            string text = CreateColumnName(table!.Columns, itemArray[i]);
            table!.Columns[i]!.ColumnName = text;
        }
        // The row is then removed so its values are not shown both as header and as data.
        table!.Rows.RemoveAt(0);
    }
}
