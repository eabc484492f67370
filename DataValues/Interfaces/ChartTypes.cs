using System.Windows.Media;
using DataValues.Observables;

namespace DataValues.Interfaces;

/// <summary>
/// Stored as the byte Status of a results source; 0 means no status known.
/// </summary>
public enum ControlStatus : byte { Unknown, Ok, Action, Control }

/// <summary>
/// One stored result of an equipment, as the chart reads it.
/// </summary>
public class ResultsSourceData
{
    public Guid Id { get; init; }
    public Guid EquipmentID { get; init; }
    public ControlStatus ControlStatus { get; init; }
    public Guid DataID { get; init; }
    public DateTime Date { get; init; }
    public bool Hidden { get; init; }
    public ParameterData Parameters { get; init; } = new();
    public Guid ControlStripID { get; init; }
    public Guid ResultSourceId { get; init; }
    public string ControlStripName { get; init; } = string.Empty;
    public string EquipmentName { get; init; } = string.Empty;
    public string NPR { get; init; } = string.Empty;
    public string? SiteName { get; init; }
}

public class EquipmentChartInfo
{
    public Dictionary<int, ResultsSourceData> Records { get; init; } = new();
    public Guid EquipmentID { get; init; }
    public string? EquipmentName { get; init; }
}

/// <summary>
/// Readings by step, in the order they are added.
/// </summary>
public class StepReadings : List<DensityReading>
{
    public void Add(short step, DensityReading reading)
    {
        reading.Step = step;
        Add(reading);
    }
}

/// <summary>
/// One chart panel: a step's readings and limits as stored, and the values the chart draws.
/// </summary>
public class ParameterData
{
    public int Error { get; set; }
    public StepReadings Results { get; } = new();
    public StepReadings Calculations { get; } = new();
    public Limits DataLimits { get; set; } = new();
    public List<DataValue> Datavalues { get; set; } = new();
    public int DecimalPlaces { get; set; }
    public string ParameterName { get; set; } = string.Empty;
    public Aims? DataAims { get; set; }
}

/// <summary>
/// Action and control limits of a chart panel; null or 0 draws no line.
/// </summary>
public class Limits
{
    public double? LowerAction { get; set; }
    public double? UpperAction { get; set; }
    public double? LowerControl { get; set; }
    public double? UpperControl { get; set; }
}

/// <summary>
/// One point on the chart's time axis, with a value per channel.
/// </summary>
public class DataValue
{
    public DateTime ChartDateTime { get; set; }
    public string Code { get; set; } = string.Empty;
    public string? Comment { get; set; }
    public bool Hidden { get; set; }
    public Guid ResultsId { get; set; }
    public List<PlotData> PlotDatas { get; set; } = new();
}

/// <summary>
/// One channel's value; its Name (Red, Green, Blue or Density) gives the colour it is drawn in.
/// </summary>
public class PlotData
{
    public string Name { get; set; } = string.Empty;
    public double Value { get; set; }
    public Brush PlotBrush => Name switch
    {
        "Red" => Brushes.Red,
        "Green" => Brushes.Green,
        "Blue" => Brushes.Blue,
        _ => Brushes.Black
    };
}

public class Aims
{
    public List<PlotData> AimValue { get; set; } = new();
}
