namespace QcChart6;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DataValues.Interfaces;
using Brush = System.Windows.Media.Brush;

public class QcChart
{
    // ReSharper disable InconsistentNaming
    private Rect _plotRect;
    /// <summary>
    /// _plotRect, _plotMax, _plotMin, _maxMinusMin and _plotYScale describe only the parameter
    /// currently being drawn. GetYAxisStructs sets them, and DrawChart, DrawLegend, DrawTitle,
    /// DrawAims and DrawHorizontalAxesText read them afterwards, so they must be recalculated for
    /// each parameter before any of those calls.
    /// </summary>
    private double _plotMax;
    private double _plotMin;
    private double _maxMinusMin;
    // ReSharper restore InconsistentNaming

    private const double Overlap = 1;

    private double _plotYScale;

    #region Interface

    /// <summary>
    /// One entry per visible legend, pairing its screen rectangle with the result and its comment.
    /// The list is only ever appended to, so repeated draws add more entries.
    /// </summary>
    public class PointMap
    {
        public Guid ResultsId { get; set; }
        public Rect MapRect;
        public string? Comment;
    }

    public readonly IList<PointMap> PointMaps = new List<PointMap>();

    /// <summary>
    ///     The vertical offsets of the parameter charts, mapped to the parameter index.
    /// </summary>
    public Dictionary<double, int> PointLocations = new();

    /// <summary>
    /// Static, so every QcChart instance shares one current value list. DrawParameter repoints it
    /// at each parameter's list in turn, and DrawValues, GetYAxisStructs and the comment bubble all
    /// read it.
    /// </summary>
    static List<DataValue> _dataValues = [];

    /// <summary>
    ///     Gets or sets the datavalues.
    /// </summary>
    /// <value>
    ///     The datavalues.
    /// </value>
    List<DataValue> DataValues
    {
        get => _dataValues;
        set => _dataValues = value;
    }

    #endregion

    /// <summary>
    ///     Initializes a new instance of the <see cref="QcChart" /> class.
    ///     The constructor for the control.
    /// </summary>
    /// <param name="chartData">The chartdata.</param>
    public QcChart(ChartData chartData)
    {
        this.Title = chartData.Title;
        this.CsName = chartData.CsName;

        this._dataValuesList = chartData.ParameterDatas;
    }

    private string Title { get; } = string.Empty;
    private string CsName { get; } = string.Empty;

    readonly IList<ParameterData> _dataValuesList;

    // Added for potentially nicer font sizes
    private struct ChartEmSize
    {
        public double AimsEm;
        public double MainTitleEm;
        public double AxesTitleEm;
        public double AxesLegendEm; 
        public double PointLegendEm;
    }

    private readonly Color _okColor = Color.FromArgb(255, 220, 255, 220);
    private readonly Color _actionColor = Color.FromArgb(255, 255, 255, 200);
    private readonly Color _controlColor = Color.FromArgb(255, 255, 200, 200);

    private double _chartLegendWidth = 100;
    private double _chartAimWidth = 30;

    /// <summary>
    ///     Draws all.
    /// </summary>
    /// <param name="chartWidth">Width of the chart.</param>
    /// <param name="chartHeight">Height of the chart.</param>
    /// <param name="legendHeight">Height of the legend.</param>
    /// <param name="parameter">The parameter.</param>
    /// <param name="drawComments">if set to <c>true</c> [draw comments].</param>
    /// <returns></returns>
    public DrawingVisual DrawAll(double chartWidth, double chartHeight, double legendHeight,
        int? parameter = null, bool drawComments=false)
    {
        // Configure em-size once.
        var chartEmSize = new ChartEmSize
        {
            MainTitleEm = 15,
            AimsEm = 11,
            AxesTitleEm = 12,
            AxesLegendEm = 10,
            PointLegendEm = 12
        };

        double topOfFirstParameter = 25;
        double gap = 4;

        var drawingVisual = new DrawingVisual();
        DrawBackground(drawingVisual, chartWidth, chartHeight);
        drawingVisual.Children.Add(DrawChartTitleText(Title, new Point(chartWidth / 2, 15),
            chartEmSize.MainTitleEm, TextAlignment.Center));
        drawingVisual.Children.Add(DrawChartText($"CS= {CsName}", new Point(5, chartHeight - 10), 10,
            TextAlignment.Left));

        PointLocations = new Dictionary<double, int>();

        if (parameter.HasValue)
        {
            // In single-parameter mode the only key is the full chart height. Every y within the
            // chart then resolves to that parameter.
            PointLocations.Add(chartHeight, parameter.Value);
            double individParameterHeight = chartHeight - topOfFirstParameter - legendHeight;
            DrawParameter(drawingVisual, parameter.Value, parameter.Value, chartWidth, individParameterHeight,
                topOfFirstParameter, chartEmSize);
        }
        else
        {
            // Example: chartHeight 600, legendHeight 60, 3 parameters gives (600 - 25 - 60 - 4) /
            // 3 ≈ 170.3 per panel.
            double individParameterHeight = ((chartHeight - topOfFirstParameter) - legendHeight - gap) 
                                            / _dataValuesList.Count;
            // This stops a negative height when the title and legend take more than the chart
            // height. A zero height still gets 60 in DrawChart.
            if (individParameterHeight < 0)
            {
                individParameterHeight = 0;
            }

            var last = _dataValuesList.Count - 1;
            double vOffSet = topOfFirstParameter;
            for (int i = 0; i < _dataValuesList.Count; i++)
            {
                vOffSet += DrawParameter(drawingVisual, i, last, chartWidth, individParameterHeight, vOffSet,
                    chartEmSize) + gap;
                // Each key is the y just past a parameter's panel, including the gap. A y lookup
                // can map to the first key larger than it.
                PointLocations.Add(vOffSet, i);
            }
        }

        // Add the comment bubble once at the end.
        if (drawComments)
        {
            // After the loop, _dataValues still holds the list of the parameter drawn last, so the
            // bubble shows the last value of that parameter. The list must not be empty here.
            int lastIndex = _dataValues.Count - 1;
            var dv = _dataValues[lastIndex];
            if (!string.IsNullOrEmpty(dv.Comment))
            {
                Point commentPoint =
                    new(chartWidth - 150, 20);
                drawingVisual.Children.Add(DrawComment(dv.Comment!, commentPoint));
            }
        }

        return drawingVisual;
    }

    /// <summary>
    ///     Draws the parameter.
    /// </summary>
    /// <param name="drawingVisual">The drawing visual.</param>
    /// <param name="index">The index.</param>
    /// <param name="last">if set to <c>true</c> [@last].</param>
    /// <param name="chartWidth">Width of the chart.</param>
    /// <param name="individHeight">Height of the individ.</param>
    /// <param name="voffset">The voffset.</param>
    /// <param name="chartEmSize">Collection of em-sizes to use.</param>
    /// <returns>
    ///     The indivual height of the chart
    /// </returns>
    double DrawParameter(DrawingVisual drawingVisual, int index, int last, double chartWidth,
        double individHeight, double voffset, ChartEmSize chartEmSize)
    {
        var parameterData = _dataValuesList[index];

        // This must be set before GetYAxisStructs and DrawChart. Both read the shared static list,
        // not parameterData.
        DataValues = parameterData.Datavalues;
        // A hidden first or last value is left out of the slot count, and the remaining slots are
        // shifted left by one slot width. The hidden first point then lands left of the plot,
        // where the clip hides it.
        int hideFirst = DataValues[0].Hidden ? 1 : 0;
        int hideLast = DataValues[^1].Hidden ? 1 : 0;
        // The out arguments overwrite _chartLegendWidth with 60 and _chartAimWidth with 35. The
        // field initialisers only apply until the first parameter is drawn.
        var xValues = CalculateXScale(DataValues, chartWidth, out _chartLegendWidth, out _chartAimWidth, 
            hideFirst, hideLast);
        var yAxisSteps = GetYAxisStructs(individHeight, parameterData.DecimalPlaces, parameterData.DataLimits, voffset);

        // Only the parameter whose index equals last gets point legends and PointMaps entries. In
        // single-parameter mode that is the chosen parameter.
        if (index == last)
        {
            // This is the last visible parameter chart, so need the legend visual as well
            var chartVisual = DrawChart(chartWidth, individHeight, parameterData.DataLimits, voffset, yAxisSteps, xValues);
            drawingVisual.Children.Add(chartVisual);
            int lastYear = 0;
            for (int i = 0; i < DataValues.Count; i++)
            {
                var chartDateTime = DataValues[i].ChartDateTime;

                if (DataValues[i].Hidden) continue;
                // The year is shown on the first visible value and again whenever the year rises.
                // A hidden value does not update lastYear.
                bool showYear = lastYear < chartDateTime.Year;
                lastYear = chartDateTime.Year;
                // Legend text grows with chart width. Example: width 800 gives 8 + 4 = 12.
                chartEmSize.PointLegendEm = 8 + chartWidth / 200;
                var visual = DrawLegend(DataValues[i], i, voffset, chartEmSize.PointLegendEm, showYear, xValues, out var rect);
                drawingVisual.Children.Add(visual);
                PointMaps.Add(new PointMap { MapRect = rect, ResultsId = DataValues[i].ResultsId, Comment = DataValues[i].Comment });
            }
        }
        else
        {
            var chartVisual = DrawChart(chartWidth, individHeight, parameterData.DataLimits, voffset, yAxisSteps, 
                xValues);
            drawingVisual.Children.Add(chartVisual);
        }

        drawingVisual.Children.Add(DrawHorizontalAxesText(yAxisSteps, chartEmSize.AxesLegendEm, parameterData.DecimalPlaces));
        drawingVisual.Children.Add(DrawTitle(parameterData.ParameterName, voffset, chartEmSize.AxesTitleEm));
        if (parameterData.DataAims is not null)
        {
            var visual = DrawAims(parameterData.DataAims, voffset, chartEmSize.AimsEm, parameterData.DecimalPlaces);
            drawingVisual.Children.Add(visual);
        }

        return individHeight;
    }

    /// <summary>
    /// Saves as a drawing visual to a png file of the given dimensions.
    /// </summary>
    /// <param name="filename">filename (including full path)</param>
    /// <param name="chartWidth">width of chart (pixels)</param>
    /// <param name="chartHeight">height of chart (pixels)</param>
    /// <param name="legendHeight">height of legend (pixels)</param>
    /// <returns>A Tuple of (bool success, string error message)</returns>
    public (bool success, string errorMessage) SaveFile(string filename, int chartWidth, int chartHeight, double legendHeight)
    {
        try
        {
            // This path always adds the comment bubble. GetPngStream never does.
            var drawingVisual = DrawAll(chartWidth, chartHeight, legendHeight, null, true);
            PngBitmap(filename, drawingVisual, chartWidth, chartHeight);
            return (true, string.Empty);
        }
        catch (IOException ex)
        {
            // Game over, can't save to local drive
            return (false, ex.Message);
        }
        catch (Exception)
        {
            return (false, "The chart could not be saved");
        }
    }

    /// <summary>
    ///     Pngs the bitmap.
    /// </summary>
    /// <param name="filename">The filename.</param>
    /// <param name="visual">The visual.</param>
    /// <param name="wid">The wid.</param>
    /// <param name="ht">The ht.</param>
    public static void PngBitmap(string filename, DrawingVisual visual, int wid, int ht)
    {
        // At 96 dpi, one device-independent unit equals one pixel, so wid and ht match the drawing
        // coordinates.
        RenderTargetBitmap targetBitmap = new RenderTargetBitmap(wid, ht, 96, 96, PixelFormats.Pbgra32);
        targetBitmap.Render(visual);
        var encoder = new PngBitmapEncoder();
        List<ColorContext> colourContext =
            [new ColorContext(PixelFormats.Bgra32)];
        encoder.Frames.Add(BitmapFrame.Create(targetBitmap, null, null, new System.Collections.ObjectModel.ReadOnlyCollection<ColorContext>(colourContext)));
        using var fileStream = new System.IO.FileStream(filename, System.IO.FileMode.Create);
        encoder.Save(fileStream);
    }

    /// <summary>
    /// Returns a MemoryStream of the drawn chart.
    /// </summary>
    /// <param name="chartWidth">width of chart (pixels)</param>
    /// <param name="chartHeight">height of chart (pixels)</param>
    /// <param name="legendHeight">height of legend (pixels)</param>
    /// <returns>A MemoryStream</returns>
    public MemoryStream GetPngStream(double chartWidth, double chartHeight, double legendHeight) 
    {
        // The sizes are truncated to whole pixels for the bitmap, while drawing uses the unrounded
        // values.
        return PngBitmapStream(DrawAll(chartWidth, chartHeight, legendHeight), (int)chartWidth, (int)chartHeight);
    }

    /// <summary>
    ///     Pngs the bitmap stream.
    /// </summary>
    /// <param name="visual">The visual.</param>
    /// <param name="wid">The wid.</param>
    /// <param name="ht">The ht.</param>
    /// <returns> a MemoryStream</returns>
    public static MemoryStream PngBitmapStream(DrawingVisual visual, int wid, int ht)
    {
        var targetBitmap = new RenderTargetBitmap(wid, ht, 96, 96, PixelFormats.Pbgra32);
        targetBitmap.Render(visual);
        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(targetBitmap));
        // Encoder.Save leaves the position at the end of the written data. A reader has to seek
        // back to 0 first.
        var imageStream = new MemoryStream();
        encoder.Save(imageStream);
        return imageStream;
    }

    List<YAxisStruct> GetYAxisStructs(double chartHeight, int decimalPlaces, Limits? datalimits, double voffset)
    {
        // Calculate the scale to use
        _maxMinusMin = CalculateScale(_dataValues, datalimits, decimalPlaces, out _plotMin, out _plotMax);
        _plotYScale = CalculateYScale(chartHeight, _maxMinusMin);
        return YAxisSteps(_maxMinusMin, _plotYScale, _plotMin, _plotMax, voffset);
    }

    // ReSharper disable once ClassNeverInstantiated.Local
    struct YAxisStruct
    {
        public double YAxisValue;
        public double Value;
    }

    // ReSharper disable once ClassNeverInstantiated.Local
    struct XValueStruct
    {
        public double Value;
        public bool NewAim;
    }

    DrawingVisual DrawChart(double chartWidth, double chartHeight, Limits? datalimits, double voffset,
        List<YAxisStruct> yAxisSteps, List<XValueStruct> xValues)
    {
        // the drawing visual for this chart (there could be more than one chart visuals including a legend visual)
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
      
        var width = chartWidth - _chartAimWidth - _chartLegendWidth;
        var height = chartHeight;

        // The plot is never narrower than the legend width and never shorter than 60. The y scale
        // still comes from the unclamped height.
        if (width < _chartLegendWidth)
        {
            width = _chartLegendWidth;
        }

        if (height < 60)
        {
            height = 60;
        }

        // ReSharper disable once InconsistentNaming
        _plotRect = new Rect(_chartLegendWidth, voffset, width, height);
        // The clip bounds the limit bands. Their rectangles run to y 0 or to plotRect.Bottom past
        // the plot, as well as the first point when it is hidden.
        Geometry clip = new RectangleGeometry(_plotRect);
        drawingContext.PushClip(clip);

        var background = new SolidColorBrush { Color = _okColor };
        drawingContext.DrawRectangle(background, new Pen(), _plotRect);
        DrawLimits(drawingContext, datalimits, _plotRect, _actionColor, _controlColor, _plotMax, _plotYScale, voffset);
        DrawVerticalAxes(drawingContext, xValues, _plotRect.Top, _plotRect.Height, voffset);
        DrawHorizontalAxes(drawingContext, yAxisSteps, _plotRect, voffset);
        Pen pen = new(Brushes.Gray, 1);
        // This gray line sits at YValue(0), because plotMax * scale + voffset equals vOffset +
        // (plotMax - 0) * scale.
        drawingContext.DrawLine(pen, new Point(_chartLegendWidth, _plotMax * _plotYScale + voffset), 
            new Point(chartWidth - _chartAimWidth, _plotMax * _plotYScale + voffset));
        DrawValues(drawingContext, xValues, _plotMax, _plotYScale, voffset);
        drawingContext.Close();
        return drawingVisual;
    }


    private static DrawingVisual DrawComment(string comment, Point origin)
    {
        // The box extends 6 pixels past the text on every side, and the text wraps at 120.
        const double offset = 6;

        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var formattedText = new FormattedText(comment, new CultureInfo("en-us"), FlowDirection.LeftToRight,
                    new Typeface(TitleFont), 12, Brushes.Black, new NumberSubstitution(), TextFormattingMode.Ideal, 1)
        { MaxTextWidth = 120 };
        var bgcol = Color.FromArgb(55, 255, 200, 0);
        drawingContext.DrawRectangle(new SolidColorBrush(bgcol), new Pen(Brushes.Gray, 1),
            new Rect(origin.X - offset, origin.Y - offset, 
                formattedText.Width + (offset * 2),
                formattedText.Height + (offset * 2)));
        drawingContext.DrawText(formattedText, origin);
        drawingContext.Close();
        return drawingVisual;
    }

    DrawingVisual DrawLegend(DataValue dataValue, int count, double voffset, double emSize, bool showYear, 
        List<XValueStruct> xValues, out Rect txtRect)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        // Legends hang from the plot bottom. (_maxMinusMin * _plotYScale) + voffset equals
        // YValue(plotMin).
        Point linepoint = new(xValues[count].Value, (_maxMinusMin * _plotYScale) + voffset);
        Point textPoint = new(linepoint.X - 30, linepoint.Y);
        // This 65 × 40 box, starting 30 left of the point, becomes the hit area stored in
        // PointMaps. It is a fixed size and is not measured from the text.
        txtRect = new Rect(textPoint, new Size(65, 40));
        string outStr;
        // Times at exactly midnight are treated as date-only, and the time is left out.
        if (dataValue.ChartDateTime.TimeOfDay.TotalSeconds == 0)
        {
            outStr = $"{dataValue.ChartDateTime:dd/MMM}{Environment.NewLine}{dataValue.Code}";
        }
        else
        {
            outStr = $"{dataValue.ChartDateTime:dd/MMM HH:mm}{Environment.NewLine}{dataValue.Code}";
        }

        if (showYear)
        {
            outStr += $"{Environment.NewLine}{dataValue.ChartDateTime:yyyy}";
        }

        // Values that carry a comment have their legend drawn in orange-red.
        Brush outCol = string.IsNullOrWhiteSpace(dataValue.Comment) ? Brushes.Black : Brushes.OrangeRed;
        DrawLegendText(drawingContext, outStr, linepoint, emSize, outCol);
        drawingContext.Close();
        return drawingVisual;
    }

    DrawingVisual DrawHorizontalAxesText(List<YAxisStruct> yAxisSteps, double emSize, int decimalPlaces)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        foreach (var axisValue in yAxisSteps)
        {
            Point point = new(_plotRect.Left, axisValue.YAxisValue);
            // The sign is always shown and zero prints as a plain "0". Any decimal setting other
            // than 1 to 3 prints whole numbers.
            string format = decimalPlaces switch
            {
                3 => "+0.000;-0.000;0",
                2 => "+0.00;-0.00;0",
                1 => "+0.0;-0.0;0",
                _ => "+#;-#;0"
            };
            DrawAxisText(drawingContext, axisValue.Value.ToString(format), point, emSize);
        }

        drawingContext.Close();
        return drawingVisual;
    }


    DrawingVisual DrawTitle(string title, double voffset, double emSize)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        // emSize * 96 / 144 is half the em height in pixels. The right-aligned title is centred
        // vertically on the zero line, ending 10 left of the plot.
        Point point = new Point(_plotRect.Left - 10, _plotMax * _plotYScale - (emSize * 96 / 144) + voffset);
        var formattedText = new FormattedText(title, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(TextFont), emSize, Brushes.Black, null, TextFormattingMode.Ideal, 1) { TextAlignment = TextAlignment.Right };
        drawingContext.DrawText(formattedText, point);
        drawingContext.Close();
        return drawingVisual;
    }

    /// <summary>
    /// Draws the chart text.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="point">The point.</param>
    /// <param name="emsize">The emsize.</param>
    /// <param name="textAlignment">The textAlignment.</param>
    static DrawingVisual DrawChartTitleText(string text, Point point, double emsize, TextAlignment textAlignment)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var formattedText = new FormattedText(text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(TitleFont), emsize, Brushes.Black, null, TextFormattingMode.Ideal, 1)
        { TextAlignment = textAlignment };
        // Moving up by em / 1.5 roughly centres the text on the given y instead of hanging it
        // below.
        point = new(point.X, point.Y - (emsize / 1.5));
        drawingContext.DrawText(formattedText, point);
        drawingContext.Close();
        return drawingVisual;
    }

    static DrawingVisual DrawChartText(string text, Point point, double emsize, TextAlignment textAlignment)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var formattedText = new FormattedText(text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(TextFont), emsize, Brushes.Black, null, TextFormattingMode.Display, 1) { TextAlignment = textAlignment };
        point = new(point.X, point.Y - (emsize / 1.5));
        drawingContext.DrawText(formattedText, point);
        drawingContext.Close();
        return drawingVisual;
    }

    DrawingVisual DrawAims(Aims aims, double voffset, double emSize, int decimalPlaces)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var count = aims.AimValue.Count;
        int i = 0;
        foreach (var plotValue in aims.AimValue)
        {
            // The aim labels are stacked one line apart and centred on the zero line. em * 96 / 72
            // converts points to pixels. Example: 3 aims at em 11 give 14.67 px lines and offsets
            // 22, 7.33 and -7.33.
            var individOffset = ((count / 2.0) - i) * (emSize * 96 / 72);
            i++;
            Point point = new(_plotRect.Right + 5, _plotMax * _plotYScale - individOffset + voffset);
            var format = string.Empty;
            // Only 2 decimal places gets a fixed format. Any other setting uses the default
            // ToString of the value.
            if (decimalPlaces == 2)
            {
                format = "#0.00";
            }

            DrawAim(drawingContext, emSize, plotValue.Value.ToString(format), point, plotValue.PlotBrush);
        }

        drawingContext.Close();
        return drawingVisual;
    }

    private static void DrawBackground(DrawingVisual drawingVisual, double wid, double ht)
    {
        var drawingContext = drawingVisual.RenderOpen();
        drawingContext.DrawRectangle(Brushes.White, new Pen(Brushes.Black, 1), new Rect(0, 0, wid, ht));
        drawingContext.Close();
    }

    /// <summary>
    /// Draws the legend text below the charts
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="text">The text.</param>
    /// <param name="point">The point.</param>
    /// <param name="emsize">The emsize.</param>
    /// <param name="txtColor">colour of the text</param>
    static void DrawLegendText(DrawingContext drawingContext, string text, Point point, double emsize, Brush txtColor)
    {
        var formattedText = new FormattedText(text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(TextFont), emsize, txtColor, null, TextFormattingMode.Display, 1) { TextAlignment = TextAlignment.Center };
        drawingContext.DrawText(formattedText, point);
    }

    #region Drawing graphics

    private static void DrawLimits(DrawingContext drawingContext, Limits? limits, Rect plotRect, Color actionColor,
        Color controlColor, double plotMax, double plotYScale, double voffset)
    {
        Pen dashedPen = new() { Thickness = 1, Brush = new SolidColorBrush(Colors.Gray), DashStyle = DashStyles.Dash };
        Pen solidPen = new() { Thickness = 1, Brush = new SolidColorBrush(Colors.Gray), DashStyle = DashStyles.Solid };

        if (limits is not null)
        {
            // Lower Action limit
            if (limits.LowerAction != null && limits.LowerAction != 0)
            {
                var lowerActionLimitLine = YValue(limits.LowerAction.Value, plotMax, plotYScale, voffset);
                // The height passed is plotRect.Bottom, not the distance to it, so the rectangle
                // overshoots downward. The clip trims it to the plot.
                Rect rect = new(plotRect.Left, lowerActionLimitLine, plotRect.Width, plotRect.Bottom);
                DrawLimit(drawingContext, rect, new SolidColorBrush(actionColor));
                drawingContext.DrawLine(dashedPen, new Point(plotRect.Left, lowerActionLimitLine), 
                    new Point(plotRect.Right, lowerActionLimitLine));
            }

            // Lower control limit
            if (limits.LowerControl != null && limits.LowerControl != 0)
            {
                var lowerLimitLine = YValue(limits.LowerControl.Value, plotMax, plotYScale, voffset);
                Rect rect = new(plotRect.Left, lowerLimitLine, plotRect.Width, plotRect.Bottom);
                DrawLimit(drawingContext, rect, new SolidColorBrush(controlColor));
                drawingContext.DrawLine(solidPen, new Point(plotRect.Left, lowerLimitLine), 
                    new Point(plotRect.Right, lowerLimitLine));
            }

            // Upper Action limit
            if (limits.UpperAction != null && limits.UpperAction != 0)
            {
                var upperActionLimitLine = YValue(limits.UpperAction.Value, plotMax, plotYScale, voffset);
                // Starting at y 0 fills everything above the line, and the clip cuts it to the
                // plot top.
                Rect rect = new(plotRect.Left, 0, plotRect.Width, upperActionLimitLine);
                DrawLimit(drawingContext, rect, new SolidColorBrush(actionColor));
                drawingContext.DrawLine(dashedPen, new Point(plotRect.Left, upperActionLimitLine), 
                    new Point(plotRect.Right, upperActionLimitLine));
            }

            // Upper control limit
            if (limits.UpperControl != null && limits.UpperControl != 0)
            {
                var upperLimitLine = YValue(limits.UpperControl.Value, plotMax, plotYScale, voffset);
                Rect rect = new(plotRect.Left, 0, plotRect.Width, upperLimitLine);
                DrawLimit(drawingContext, rect, new SolidColorBrush(controlColor));
                drawingContext.DrawLine(solidPen, new Point(plotRect.Left, upperLimitLine), 
                    new Point(plotRect.Right, upperLimitLine));
            }
        }
    }

    private static void DrawLimit(DrawingContext drawingContext, Rect rect, Brush brush)
    {
        drawingContext.DrawRectangle(brush, new Pen(), rect);
    }


    private static readonly Brush VerticalLine = Brushes.Gray;
    private static readonly Brush VerticalLineNewAim = Brushes.DarkOrange;

    private static void DrawVerticalAxes(DrawingContext drawingContext, List<XValueStruct> xValues, double top,
        double max, double voffset)
    {
        Pen pen = new(VerticalLine, 0.2);
        Pen newAimpen = new(VerticalLineNewAim, 1);

        for (int i = 0; i < xValues.Count; i++)
        {
            Point start = new(xValues[i].Value, top);
            if (xValues[i].NewAim)
            {
                // Only the dark orange line is thick enough to stand out. The regular slot lines
                // are 0.2 wide.
                drawingContext.DrawLine(newAimpen, start, new(xValues[i].Value, max + voffset));
            }
            else
            {
                drawingContext.DrawLine(pen, start, new(xValues[i].Value, max + voffset));
            }
        }
    }

    private static void DrawHorizontalAxes(DrawingContext drawingContext, List<YAxisStruct> yAxisSteps, Rect plotRect,
        double voffset)
    {
        Pen pen = new(Brushes.Gray, 0.2);
        // step on the axis increment calculcated earlier and 
        // draw horizontal lines at the calculated values

        foreach (var step in yAxisSteps)
        {
            Point start = new(plotRect.Left, step.YAxisValue);
            Point end = new(plotRect.Right, step.YAxisValue);
            drawingContext.DrawLine(pen, start, end);
        }
    }

    private static void DrawValues(DrawingContext drawingContext, List<XValueStruct> xValues, double plotMax, 
        double plotYScale, double voffset)
    {
        // Last point used to draw our zigzac trend line
        Dictionary<string, Point> ptList = [];
        // index runs over every value, hidden ones included, so it stays aligned with xValues from
        // CalculateXScale.
        int index = 0;

        foreach (var dataValue in _dataValues)
        {
            foreach (var plotData in dataValue.PlotDatas)
            {
                Pen pen = new(plotData.PlotBrush, 2);
                var yposition = YValue(plotData.Value, plotMax, plotYScale, voffset);
                Point newpoint = new(xValues[index].Value, yposition);

                // We have that data point and it is not the first value plotted
                if (ptList.ContainsKey(plotData.Name))
                {
                    // draw the point then a line from the last point used to create a trendline
                    DrawPoint(drawingContext, plotData.PlotBrush, pen, newpoint);
                    DrawLine(drawingContext, pen, ptList[plotData.Name], newpoint);
                }
                else
                {
                    DrawPoint(drawingContext, plotData.PlotBrush, pen, newpoint);
                }

                // This records the point even when no line was drawn, so the next value of this
                // series connects to it.
                ptList[plotData.Name] = newpoint;
            }

            index++;
        }
    }

    private static void DrawPoint(DrawingContext drawingContext, Brush mySolidColorBrush, Pen pen, Point point)
    {
        drawingContext.DrawEllipse(mySolidColorBrush, pen, point, 2, 2);
    }

    private static void DrawLine(DrawingContext drawingContext, Pen pen, Point point, Point newpoint)
    {
        drawingContext.DrawLine(pen, point, newpoint);
    }

    private const string TextFont = "Arial Narrow";
    private const string TitleFont = "Arial";

    private static void DrawAxisText(DrawingContext drawingContext, string text, Point point, double emsize)
    {
        // All examples use CultureInfo.CurrentCulture for the cultureInfo argument
        // of the FormattedText constructor, but this can cause problems if the current Culture is
        // not considered a Unicode culture. Typical English cultures (en-?) such as en-CA or en-GB
        // are considered Unicode cultures, but if you have English text and use a current Culture
        // such as fr-CA you will need to deal with possible font rendering issues.
        // If you explicitly specify that the text is English, or use some other Unicode culture in
        // the constructor you will avoid these problems.

        var formattedText = new FormattedText(text, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight, new Typeface(TextFont), emsize, Brushes.Black, null, TextFormattingMode.Display, 1) { TextAlignment = TextAlignment.Right };
        // Point is a struct copy, so this shift does not affect the caller's point.
        point.Offset(0, -(emsize / 1.5));
        drawingContext.DrawText(formattedText, point);
    }

    /// <summary>
    ///     Draws the aim.
    /// </summary>
    /// <param name="drawingContext">The drawing context.</param>
    /// <param name="emSize">The point size.</param>
    /// <param name="aim">The aim.</param>
    /// <param name="textPoint">The text point.</param>
    private void DrawAim(DrawingContext drawingContext, double emSize, string aim, Point textPoint, Brush brush)
    {
        var dataAimText = new FormattedText(aim, CultureInfo.GetCultureInfo("en-us"), FlowDirection.LeftToRight,
                    new Typeface(TextFont), emSize, brush, null, TextFormattingMode.Display, 1) { TextAlignment = TextAlignment.Left };
        drawingContext.DrawText(dataAimText, textPoint);
    }

    #endregion

    /// <summary>
    /// Screen y grows downward, so plotMax maps to vOffset and smaller values map lower. Example:
    /// plotMax 10, scale 20, vOffset 25; the value 7 gives 25 + 3 * 20 = 85.
    /// </summary>
    private static double YValue(double plotValue, double plotMax, double plotYScale, double vOffset) =>
        vOffset + (plotMax - plotValue) * plotYScale;

    private static List<XValueStruct> CalculateXScale(List<DataValue> dataValues, double chartWidth, out double chartLegendWidth, 
        out double chartAimWidth, int hideFirst = 0, int hideLast = 0)
    {
        int total = dataValues.Count;
        chartLegendWidth = 60; 
        chartAimWidth = 35;
        var xValues = new List<XValueStruct>();

        // Example: chartWidth 600 gives 600 - 35 - 60 = 505 usable pixels. With 10 values and
        // hideFirst 1, that is 505 / 9 ≈ 56.1 per slot. The indent is -56.1 + 28.05 = -28.05, so
        // value 0 sits at x ≈ 32 and value 1 at x ≈ 88.
        var width = (chartWidth - chartAimWidth - chartLegendWidth) / (total - hideFirst - hideLast);
        // Each point sits in the middle of its slot. Half a slot is added, minus one whole slot
        // per hidden leading value.
        var indent = (-hideFirst * width) + (width / 2);

        for (int i = 0; i < total; i++)
        {
            XValueStruct structure = new();

            // A change of Code between neighbouring values marks a new aim. DrawVerticalAxes draws
            // that slot's line in dark orange.
            if (i > 0)
                if (dataValues[i].Code != dataValues[i - 1].Code)
                {
                    structure.NewAim = true;
                }

            structure.Value = chartLegendWidth + indent + (width * i);
            xValues.Add(structure);
        }

        return xValues;
    }

    /// <summary>
    /// maxMinusMin is never zero after CalculateScale. Padding always adds at least 0.04.
    /// </summary>
    private static double CalculateYScale(double chartHeight, double maxMinusMin) => chartHeight / maxMinusMin;

    // find  max min of data values
    private static double CalculateScale(List<DataValue> dataValues, Limits? limits, int decimalPlaces, out double plotMin, 
        out double plotMax)
    {
        // plotMin and plotMax start at 0 or at a limit. GetMaxMin only widens them, so zero always
        // lies within the range unless a limit pushes past it. A limit equal to zero counts as no
        // limit.
        double maxMinusMin = 0;
        plotMax = 0;
        plotMin = 0;
        if (dataValues is not null)
        {
            if (limits is not null)
            {
                // The control limit wins over the action limit for the range. The outer band then
                // fits on screen.
                if (limits.UpperControl != null && limits.UpperControl != 0)
                {
                    plotMax = limits.UpperControl.Value;
                }
                else if (limits.UpperAction != null && limits.UpperAction != 0)
                {
                    plotMax = limits.UpperAction.Value;
                }
                else
                {
                    plotMax = 0;
                }

                if (limits.LowerControl != null && limits.LowerControl != 0)
                {
                    plotMin = limits.LowerControl.Value;
                }
                else if (limits.LowerAction != null && limits.LowerAction != 0)
                {
                    plotMin = limits.LowerAction.Value;
                }
                else
                {
                    plotMin = 0;
                }
            }
            else
            {
                plotMax = 0;
                plotMin = 0;
            }

            foreach (var dataValue in dataValues)
            {
                if (dataValue.Hidden) continue;
                foreach (var plotValue in dataValue.PlotDatas)
                {
                    GetMaxMin(plotValue.Value, ref plotMax, ref plotMin);
                }
            }

            // The padding keeps points off the plot edges. Example: values 1 to 4, no limits, 2
            // decimals. The range is 0 to 4 before padding, giving plotMax 4.02, plotMin -0.02 and
            // maxMinusMin 4.04.
            if (decimalPlaces > 0)
            {
                plotMax += .02;
                plotMin -= .02;
            }
            else
            {
                plotMax += 2;
                plotMin -= 2;
            }

            maxMinusMin = plotMax - plotMin;
        }

        return maxMinusMin;
    }

    private static void GetMaxMin(double val, ref double plotMax, ref double plotMin)
    {
        if (val > plotMax)
        {
            plotMax = val;
        }

        if (val < plotMin)
        {
            plotMin = val;
        }
    }

    List<YAxisStruct> YAxisSteps(double maxMinusMin, double plotYScale, double plotMin, double plotMax,
        double vOffset)
    {
        List<YAxisStruct> axisSteps = [];

        // A step of about 80 pixels; the .01 keeps it above zero, else it would loop forever
        double step = .01 + (80.0 / plotYScale);
        step = Math.Round(step, 2);
        // Gridlines start one step above zero and climb. Zero and the negative lines come from the
        // second loop, so every line stays on a multiple of step from zero.
        double range = step;
        // Calculate actual points from top to bottom
        while (range < plotMax)
        {
            YAxisStruct structure = new();
            structure.YAxisValue = YValue(range, plotMax, plotYScale, vOffset);
            structure.Value = range;
            axisSteps.Add(structure);
            range += step;
        }

        // Calculate actual points from bottom to top
        double range2 = 0;

        // The line at zero is drawn here only while plotMin is below zero.
        while (range2 > plotMin)
        {
            YAxisStruct structure = new();
            structure.YAxisValue = YValue(range2, plotMax, plotYScale, vOffset);
            structure.Value = range2;
            axisSteps.Add(structure);
            range2 -= step;
        }

        return axisSteps;
    }

}
