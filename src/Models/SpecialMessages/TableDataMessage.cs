/*
 * Models a table preview placed inside a message: a list of column names plus rows of string
 * cells. SetData replaces both collections wholesale and records a total row count that may exceed
 * the rows kept. HasMoreRows and SummaryText compare that total with Rows.Count, so the card can
 * show that only part of the data is listed. Both derived properties are re-announced whenever
 * TotalRowCount or MaxPreviewRows changes, and again after each SetData.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AI.Models.SpecialMessages;

/// <summary>
/// 表格数据行
/// </summary>
public class TableDataRow : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged(string? propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Cells are matched to columns by position; nothing ties their count to ColumnNames.
    /// </summary>
    public ObservableCollection<string> Cells { get; } = new();
}

/// <summary>
/// 表数据消息 — 表格预览展示（AI消息中插入表格数据）
/// </summary>
public class TableDataMessage : ISpecialMessage, INotifyPropertyChanged
{
    private string _title = "数据预览";
    private int _totalRowCount = 0;
    /// <summary>
    /// SetData does not read this value; it keeps every row exactly as passed.
    /// </summary>
    private int _maxPreviewRows = 50;

    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string TypeName => "Table";
    public bool IsLive => false;

    public string Title
    {
        get => _title;
        set => SetProperty(ref _title, value);
    }

    public ObservableCollection<string> ColumnNames { get; } = new();
    public ObservableCollection<TableDataRow> Rows { get; } = new();

    public int TotalRowCount
    {
        get => _totalRowCount;
        set => SetProperty(ref _totalRowCount, value);
    }

    public int MaxPreviewRows
    {
        get => _maxPreviewRows;
        set => SetProperty(ref _maxPreviewRows, value);
    }

    /// <summary>
    /// Example: TotalRowCount 120 with 50 rows gives true here and the summary "共 120 行，仅显示前 50 行".
    /// </summary>
    public bool HasMoreRows => TotalRowCount > Rows.Count;
    public string SummaryText => $"共 {TotalRowCount} 行，仅显示前 {Rows.Count} 行";

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        // The derived properties follow the two counts here. Changes to Rows alone never pass
        // through this method, which is why SetData announces them itself.
        if (propertyName is nameof(TotalRowCount) or nameof(MaxPreviewRows))
        {
            OnPropertyChanged(nameof(HasMoreRows));
            OnPropertyChanged(nameof(SummaryText));
        }
        return true;
    }

    /// <summary>
    /// Null column names and null cells become empty strings, and rows may have different cell
    /// counts.
    /// </summary>
    public void SetData(IEnumerable<string> columnNames, IEnumerable<IEnumerable<string>> rows, int? totalRowCount = null)
    {
        ColumnNames.Clear();
        foreach (var col in columnNames)
            ColumnNames.Add(col ?? string.Empty);

        Rows.Clear();
        foreach (var row in rows)
        {
            var tableRow = new TableDataRow();
            foreach (var cell in row)
                tableRow.Cells.Add(cell?.ToString() ?? string.Empty);
            Rows.Add(tableRow);
        }

        // Without totalRowCount, the total equals the rows kept, so HasMoreRows is false; for
        // example, 10 rows and a null total give TotalRowCount 10.
        TotalRowCount = totalRowCount ?? Rows.Count;
        // Raised again because TotalRowCount may be unchanged, so SetProperty stays silent, while
        // Rows.Count has changed.
        OnPropertyChanged(nameof(HasMoreRows));
        OnPropertyChanged(nameof(SummaryText));
    }
}
