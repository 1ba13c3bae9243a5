// Stand-in for the mapping application that hosts this chat. The real host hands in its
// IAppController through AppControllerHolder.Instance; this plain stand-in, compiled into the app
// by src/AI.csproj, registers itself there at load and routes each AppAction to its method marked
// [ActionHandler]. It keeps an AppState that follows the actions and answers from its input: files
// must exist, the gridding module reads a delimited text file (first line = column names), matches
// and imports the X/Y/Z columns, and grids the points by inverse-distance weighting.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using AI.Models.SpecialMessages;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AI.AgentIntegration;

public sealed class HostAppController : IAppController
{
    private static readonly string[] RequiredColumns = ["X", "Y", "Z"];

    [ModuleInitializer]
    internal static void Register() => AppControllerHolder.Instance ??= new HostAppController();

    private readonly AppState _state = new();
    private readonly Dictionary<AppActionType, MethodInfo> _handlers;
    private readonly Dictionary<string, string> _tabPaths = new();
    private readonly Stack<string> _forward = new();
    private readonly List<string> _mapElements = new();
    private readonly Stack<string> _redo = new();

    private List<string> _columns = new();
    private List<string[]> _rows = new();
    private Dictionary<string, string> _mapping = new();
    private List<(double X, double Y, double Z)> _points = new();
    private readonly JObject _parameters = JObject.Parse("""
        {
          "成图算法": { "value": "反距离加权", "description": "插值方法", "type": "choice", "options": ["反距离加权", "最近点"] },
          "网格列数": { "value": 20, "description": "X 方向的网格节点数", "type": "number" },
          "网格行数": { "value": 20, "description": "Y 方向的网格节点数", "type": "number" },
          "幂指数": { "value": 2, "description": "反距离加权的距离幂", "type": "number" }
        }
        """);

    public HostAppController()
    {
        _handlers = GetType().GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
            .Where(m => m.GetCustomAttribute<ActionHandlerAttribute>() != null)
            .ToDictionary(m => m.GetCustomAttribute<ActionHandlerAttribute>()!.ActionType);
    }

    public event EventHandler<AppState>? StateChanged;

    public AppState GetCurrentState() => _state;

    public Task<AppActionResult> ExecuteAsync(AppAction action)
    {
        if (!_handlers.TryGetValue(action.Action, out var handler))
            return Task.FromResult(AppActionResult.Fail($"宿主程序不支持该操作：{action.Action}"));

        AppActionResult result;
        try
        {
            result = (AppActionResult)handler.Invoke(this, [action.Parameters])!;
        }
        catch (TargetInvocationException ex) when (ex.InnerException is IOException or FormatException or JsonException)
        {
            result = AppActionResult.Fail(ex.InnerException.Message);
        }
        _state.Agent.LastCommand = action.Action.ToString();
        _state.Agent.LastResult = result.Message ?? string.Empty;
        _state.System.LastActionTimeUtc = DateTime.UtcNow;
        StateChanged?.Invoke(this, _state);
        return Task.FromResult(result);
    }

    private static string Text(Dictionary<string, object?> parameters, string name)
        => parameters.TryGetValue(name, out var value) ? Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty : string.Empty;

    private void Activate(string tab)
    {
        _state.UI.ActiveTab = tab;
        _state.File.ActiveFilePath = tab.Length == 0 ? string.Empty : _tabPaths[tab];
        _state.File.FileType = Path.GetExtension(_state.File.ActiveFilePath).TrimStart('.');
    }

    [ActionHandler(AppActionType.OpenFile)]
    private AppActionResult OpenFile(Dictionary<string, object?> parameters)
    {
        var path = Text(parameters, "path");
        if (!File.Exists(path)) return AppActionResult.Fail($"文件不存在：{path}");
        var tab = Path.GetFileName(path);
        _tabPaths[tab] = Path.GetFullPath(path);
        if (!_state.UI.OpenTabs.Contains(tab)) _state.UI.OpenTabs.Add(tab);
        Activate(tab);
        return AppActionResult.Sucess($"已打开 {tab}");
    }

    [ActionHandler(AppActionType.CloseFile)]
    private AppActionResult CloseFile(Dictionary<string, object?> parameters)
    {
        var tab = _state.UI.ActiveTab;
        if (tab.Length == 0) return AppActionResult.Fail("没有打开的文件");
        _state.UI.OpenTabs.Remove(tab);
        _tabPaths.Remove(tab);
        Activate(_state.UI.OpenTabs.LastOrDefault() ?? string.Empty);
        return AppActionResult.Sucess($"已关闭 {tab}");
    }

    [ActionHandler(AppActionType.CloseAllFiles)]
    private AppActionResult CloseAllFiles(Dictionary<string, object?> parameters)
    {
        var count = _state.UI.OpenTabs.Count;
        _state.UI.OpenTabs.Clear();
        _tabPaths.Clear();
        Activate(string.Empty);
        return AppActionResult.Sucess($"已关闭 {count} 个文件");
    }

    [ActionHandler(AppActionType.SaveFile)]
    private AppActionResult SaveFile(Dictionary<string, object?> parameters)
    {
        if (_state.UI.ActiveTab.Length == 0) return AppActionResult.Fail("没有打开的文件");
        _state.File.HasUnsavedChanges = false;
        return AppActionResult.Sucess($"已保存 {_state.UI.ActiveTab}");
    }

    [ActionHandler(AppActionType.SaveAll)]
    private AppActionResult SaveAll(Dictionary<string, object?> parameters)
    {
        _state.File.HasUnsavedChanges = false;
        return AppActionResult.Sucess($"已保存 {_state.UI.OpenTabs.Count} 个文件");
    }

    [ActionHandler(AppActionType.ReloadFile)]
    private AppActionResult ReloadFile(Dictionary<string, object?> parameters)
    {
        if (_state.UI.ActiveTab.Length == 0) return AppActionResult.Fail("没有打开的文件");
        return OpenFile(new() { ["path"] = _state.File.ActiveFilePath });
    }

    [ActionHandler(AppActionType.SwitchTab)]
    private AppActionResult SwitchTab(Dictionary<string, object?> parameters)
    {
        var tab = Text(parameters, "tab");
        if (!_state.UI.OpenTabs.Contains(tab)) return AppActionResult.Fail($"没有名为 {tab} 的标签页");
        Activate(tab);
        return AppActionResult.Sucess($"已切换到 {tab}");
    }

    [ActionHandler(AppActionType.Navigate)]
    private AppActionResult Navigate(Dictionary<string, object?> parameters)
    {
        var view = Text(parameters, "view");
        if (view.Length == 0) return AppActionResult.Fail("未指定视图");
        _state.Navigation.NavigationStack.Add(_state.Navigation.CurrentView);
        _state.Navigation.CurrentView = view;
        _forward.Clear();
        return AppActionResult.Sucess($"当前视图：{view}");
    }

    [ActionHandler(AppActionType.NavigateBack)]
    private AppActionResult NavigateBack(Dictionary<string, object?> parameters)
    {
        var stack = _state.Navigation.NavigationStack;
        if (stack.Count == 0) return AppActionResult.Fail("无法后退");
        _forward.Push(_state.Navigation.CurrentView);
        _state.Navigation.CurrentView = stack[^1];
        stack.RemoveAt(stack.Count - 1);
        return AppActionResult.Sucess($"当前视图：{_state.Navigation.CurrentView}");
    }

    [ActionHandler(AppActionType.NavigateForward)]
    private AppActionResult NavigateForward(Dictionary<string, object?> parameters)
    {
        if (_forward.Count == 0) return AppActionResult.Fail("无法前进");
        _state.Navigation.NavigationStack.Add(_state.Navigation.CurrentView);
        _state.Navigation.CurrentView = _forward.Pop();
        return AppActionResult.Sucess($"当前视图：{_state.Navigation.CurrentView}");
    }

    [ActionHandler(AppActionType.SetBusy)]
    private AppActionResult SetBusy(Dictionary<string, object?> parameters)
    {
        _state.System.IsBusy = Convert.ToBoolean(parameters.GetValueOrDefault("isBusy"), CultureInfo.InvariantCulture);
        return AppActionResult.Sucess(_state.System.IsBusy ? "应用忙碌" : "应用空闲");
    }

    [ActionHandler(AppActionType.Refresh)]
    private AppActionResult Refresh(Dictionary<string, object?> parameters)
        => AppActionResult.Sucess($"已刷新 {_state.Navigation.CurrentView}");

    private AppActionResult AddMapElement(string element)
    {
        _mapElements.Add(element);
        _redo.Clear();
        _state.File.HasUnsavedChanges = true;
        return AppActionResult.Sucess($"已添加{element}");
    }

    [ActionHandler(AppActionType.AddScaleBar)]
    private AppActionResult AddScaleBar(Dictionary<string, object?> parameters) => AddMapElement("比例尺");

    [ActionHandler(AppActionType.AddLegend)]
    private AppActionResult AddLegend(Dictionary<string, object?> parameters) => AddMapElement("图例");

    [ActionHandler(AppActionType.Undo)]
    private AppActionResult Undo(Dictionary<string, object?> parameters)
    {
        if (_mapElements.Count == 0) return AppActionResult.Fail("没有可撤销的操作");
        _redo.Push(_mapElements[^1]);
        _mapElements.RemoveAt(_mapElements.Count - 1);
        _state.File.HasUnsavedChanges = true;
        return AppActionResult.Sucess($"已撤销添加{_redo.Peek()}");
    }

    [ActionHandler(AppActionType.Redo)]
    private AppActionResult Redo(Dictionary<string, object?> parameters)
    {
        if (_redo.Count == 0) return AppActionResult.Fail("没有可重做的操作");
        _mapElements.Add(_redo.Pop());
        _state.File.HasUnsavedChanges = true;
        return AppActionResult.Sucess($"已重做添加{_mapElements[^1]}");
    }

    /// <summary>
    /// Reads a delimited text file: the first line names the columns, each other line is a row.
    /// </summary>
    private static (List<string> Columns, List<string[]> Rows) ReadTable(string path)
    {
        if (!File.Exists(path)) throw new IOException($"文件不存在：{path}");
        var lines = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).ToList();
        if (lines.Count == 0) throw new IOException($"文件为空：{path}");
        char[] separators = lines[0].Contains(',') ? [','] : lines[0].Contains('\t') ? ['\t'] : [' ', ';'];
        string[] Split(string line) => line.Split(separators, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return (Split(lines[0]).ToList(), lines.Skip(1).Select(Split).ToList());
    }

    private static TableDataMessage Preview(List<string> columns, List<string[]> rows)
    {
        var table = new TableDataMessage();
        table.SetData(columns, rows.Take(table.MaxPreviewRows), rows.Count);
        return table;
    }

    [ActionHandler(AppActionType.GriddingModuleLoadXyz)]
    private AppActionResult LoadXyz(Dictionary<string, object?> parameters)
    {
        (_columns, _rows) = ReadTable(Text(parameters, "path"));
        _mapping = new();
        _points = new();
        return AppActionResult.Sucess($"已加载 {_rows.Count} 行，列：{string.Join(", ", _columns)}");
    }

    [ActionHandler(AppActionType.GriddingModuleGetColumns)]
    private AppActionResult GetColumns(Dictionary<string, object?> parameters)
    {
        if (_columns.Count == 0) return AppActionResult.Fail("尚未加载散点文件");
        return AppActionResult.Sucess(JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            ["可用列"] = _columns,
            ["必须列"] = RequiredColumns
        }));
    }

    [ActionHandler(AppActionType.GriddingModuleMatchColumns)]
    private AppActionResult MatchColumns(Dictionary<string, object?> parameters)
    {
        if (_columns.Count == 0) return AppActionResult.Fail("尚未加载散点文件");
        var mapping = new Dictionary<string, string>();
        foreach (var required in RequiredColumns)
        {
            var column = Text(parameters, required);
            if (column.Length == 0) return AppActionResult.Fail($"必须列 {required} 没有匹配");
            if (!_columns.Contains(column)) return AppActionResult.Fail($"可用列中没有 {column}");
            mapping[required] = column;
        }
        _mapping = mapping;
        return AppActionResult.Sucess(string.Join(", ", mapping.Select(kv => $"{kv.Key}={kv.Value}")));
    }

    [ActionHandler(AppActionType.GriddingModuleImport)]
    private AppActionResult Import(Dictionary<string, object?> parameters)
    {
        if (_mapping.Count == 0) return AppActionResult.Fail("尚未匹配列头");
        var index = RequiredColumns.Select(c => _columns.IndexOf(_mapping[c])).ToArray();
        _points = new();
        foreach (var row in _rows)
        {
            var values = index.Select(i => i < row.Length && double.TryParse(row[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();
            if (!values.Any(double.IsNaN)) _points.Add((values[0], values[1], values[2]));
        }
        if (_points.Count == 0) return AppActionResult.Fail("没有可导入的数值点");
        return AppActionResult.Sucess($"已导入 {_points.Count} 个点（跳过 {_rows.Count - _points.Count} 行）");
    }

    [ActionHandler(AppActionType.GriddingModulePreviewData)]
    private AppActionResult PreviewData(Dictionary<string, object?> parameters)
    {
        if (_columns.Count == 0) return AppActionResult.Fail("尚未加载散点文件");
        var table = Preview(_columns, _rows);
        return AppActionResult.Sucess(table.SummaryText, table);
    }

    [ActionHandler(AppActionType.GriddingModuleGetParameters)]
    private AppActionResult GetParameters(Dictionary<string, object?> parameters)
        => AppActionResult.Sucess(_parameters.ToString(Formatting.Indented));

    /// <summary>
    /// Takes {"name": value} or {"name": {"value": value}}; every name must be known, numbers must
    /// be numbers and choices one of their options. Nothing changes unless all are valid.
    /// </summary>
    [ActionHandler(AppActionType.GriddingModuleSetParameters)]
    private AppActionResult SetParameters(Dictionary<string, object?> parameters)
    {
        var values = new Dictionary<string, JToken>();
        foreach (var (name, token) in JObject.Parse(Text(parameters, "parameters")))
        {
            if (_parameters[name] is not JObject definition) return AppActionResult.Fail($"未知参数：{name}");
            var value = token is JObject nested ? nested["value"] : token;
            var text = value?.ToString() ?? string.Empty;
            switch ((string?)definition["type"])
            {
                case "number" when !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) || number <= 0:
                    return AppActionResult.Fail($"参数 {name} 必须是正数");
                case "number":
                    values[name] = double.Parse(text, CultureInfo.InvariantCulture);
                    break;
                case "choice" when !definition["options"]!.Values<string>().Contains(text):
                    return AppActionResult.Fail($"参数 {name} 只能是：{string.Join("、", definition["options"]!.Values<string>())}");
                default:
                    values[name] = text;
                    break;
            }
        }
        foreach (var (name, value) in values) _parameters[name]!["value"] = value;
        return AppActionResult.Sucess($"已更新参数：{string.Join("、", values.Keys)}");
    }

    /// <summary>
    /// Grids the imported points over their bounding box, each node the inverse-distance weighted
    /// mean of all points (or the nearest point's Z).
    /// </summary>
    [ActionHandler(AppActionType.GriddingModuleRun)]
    private AppActionResult Run(Dictionary<string, object?> parameters)
    {
        if (_points.Count == 0) return AppActionResult.Fail("没有已导入的数据点，请先导入数据");
        var columns = Math.Max(2, (int)(double)_parameters["网格列数"]!["value"]!);
        var rows = Math.Max(2, (int)(double)_parameters["网格行数"]!["value"]!);
        var power = (double)_parameters["幂指数"]!["value"]!;
        var nearest = (string?)_parameters["成图算法"]!["value"] == "最近点";
        var (minX, maxX) = (_points.Min(p => p.X), _points.Max(p => p.X));
        var (minY, maxY) = (_points.Min(p => p.Y), _points.Max(p => p.Y));

        var grid = new double[rows, columns];
        for (var r = 0; r < rows; r++)
        {
            for (var c = 0; c < columns; c++)
            {
                var x = minX + (maxX - minX) * c / (columns - 1);
                var y = minY + (maxY - minY) * r / (rows - 1);
                var distances = _points.Select(p => (p.Z, D: Math.Sqrt((p.X - x) * (p.X - x) + (p.Y - y) * (p.Y - y)))).ToList();
                var closest = distances.MinBy(d => d.D);
                grid[r, c] = nearest || closest.D == 0
                    ? closest.Z
                    : distances.Sum(d => d.Z / Math.Pow(d.D, power)) / distances.Sum(d => 1 / Math.Pow(d.D, power));
            }
        }
        var values = grid.Cast<double>().ToList();
        return AppActionResult.Sucess(
            $"网格化完成：{columns}×{rows} 网格，Z 范围 {values.Min().ToString("0.###", CultureInfo.InvariantCulture)} ~ {values.Max().ToString("0.###", CultureInfo.InvariantCulture)}",
            grid);
    }

    private AppActionResult ImportWells(Dictionary<string, object?> parameters, string kind)
    {
        var path = Text(parameters, "path");
        var (columns, rows) = ReadTable(path);
        return AppActionResult.Sucess($"已导入 {rows.Count} 条{kind}记录（{Path.GetFileName(path)}，列：{string.Join(", ", columns)}）", Preview(columns, rows));
    }

    [ActionHandler(AppActionType.ImportWellPoints)]
    private AppActionResult ImportWellPoints(Dictionary<string, object?> parameters) => ImportWells(parameters, "井点");

    [ActionHandler(AppActionType.ImportWellCurves)]
    private AppActionResult ImportWellCurves(Dictionary<string, object?> parameters) => ImportWells(parameters, "井曲线");
}
