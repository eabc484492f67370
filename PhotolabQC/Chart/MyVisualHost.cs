/*
 * A FrameworkElement that hosts a single DrawingVisual drawn by QcChart from Chart.ChartData. It
 * redraws on resize, on Refresh and on a double-click. Each redraw builds a new QcChart, stores it
 * in the static QcChart field and keeps its point maps. The mouse handlers hit-test against those
 * maps: moving shows a hand cursor and a comment popup, a left release raises CallInput and a
 * right release raises CallComment with the point's results id. A double-click picks a parameter
 * from the chart's point locations by vertical position, and this parameter is used by later
 * redraws.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using QcChart6;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace PhotoLabQc.Chart;

public sealed class MyVisualHost : FrameworkElement
{
    #region Fields

    // Create a collection of child visual objects.

    private VisualCollection _children;
    private DrawingVisual _child;
    /// <summary>
    /// Static, so a value chosen by double-clicking one host is passed to DrawAll on the next
    /// redraw of every host.
    /// </summary>
    private static int? _parameter = null;

    /// <summary>
    /// Static and overwritten by each GetVisual call, so it holds the chart most recently drawn by
    /// any host.
    /// </summary>
    public static QcChart? QcChart;

    #endregion Fields

    #region Constructors

    public MyVisualHost()
    {
        _children = new VisualCollection(this);
        MouseLeftButtonUp += MyVisualHost_MouseLeftButtonUp;
        MouseRightButtonUp += MyVisualHost_MouseRightButtonUp;
        MouseDown += MyVisualHost_MouseDown;
        MouseMove += MyVisualHost_MouseMove;
        SizeChanged += MyVisualHost_SizeChanged;

        var textblock = new TextBlock();
        textblock.Background = Brushes.Yellow;
        textblock.Padding = new Thickness(2);
        myPopup.Child = textblock;
        myPopup.Margin = new Thickness(2);
    }

    #endregion Constructors

    #region Methods

    private void MyVisualHost_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (QcChart == null)
        {
            return;
        }
        // Only double-clicks change the parameter and redraw.
        if (e.ClickCount == 2)
        {
            // With a single point location the parameter is cleared.
            if (QcChart.PointLocations.Count == 1)
            {
                _parameter = null;
            }
            else
            {
                var position = e.GetPosition((UIElement)sender);
                // Takes the first entry, in enumeration order, whose key is greater than the
                // click's Y; with no match the default pair's value is used.
                _parameter = QcChart.PointLocations
                    .FirstOrDefault(p => p.Key > position.Y).Value;
            }

            RemoveVisualChild(_child);
            // Passing _pointMaps as the out argument keeps hit-testing in step with the new
            // drawing.
            _child = GetVisual(out _pointMaps, ActualWidth, ActualHeight);
            AddVisualChild(_child);
        }
    }

    public void Refresh()
    {
        RemoveVisualChild(_child);
        _child = GetVisual(out _pointMaps, ActualWidth, ActualHeight);
        AddVisualChild(_child);
    }

    private void MyVisualHost_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        var newsize = e.NewSize;
        RemoveVisualChild(_child);
        _child = GetVisual(out _pointMaps, newsize.Width, newsize.Height);
        AddVisualChild(_child);
    }

    private void MyVisualHost_MouseMove(object sender, MouseEventArgs e)
    {
        // The cursor resets to an arrow on every move and becomes a hand only over a point's
        // rectangle.
        Cursor = Cursors.Arrow;
        var pt = e.GetPosition((UIElement)sender);
        if (_pointMaps.Any(p => p.MapRect.Contains(pt)))
        {
            Cursor = Cursors.Hand;
        }
        var result = _pointMaps.FirstOrDefault(p => p.MapRect.Contains(pt));
        // The popup opens only for the first matching point, and only when its comment is not
        // blank.
        if (result != null && !string.IsNullOrWhiteSpace(result.Comment))
        {
            var tb = (TextBlock)myPopup.Child;
            tb.Padding = new Thickness(5);
            tb.TextWrapping = TextWrapping.Wrap;
            tb.MaxWidth = 300;
            tb.Text = result.Comment;

            myPopup.Placement = PlacementMode.Top;
            // The offsets shift the popup 80 up and 40 left of its placement position.
            myPopup.VerticalOffset = -80;
            myPopup.HorizontalOffset = -40;
            myPopup.IsOpen = true;

        }
        else
        {
            myPopup.IsOpen = false;
        }
    }

    // Provide a required override for the VisualChildrenCount property.
    protected override int VisualChildrenCount => (_child != null) ? 1 : 0;

    // Provide a required override for the GetVisualChild method.
    protected override Visual GetVisualChild(int index)
    {

        // Only index 0 exists; any index returns the single child.
        if (_child == null)
        {
            throw new ArgumentOutOfRangeException();
        }
        return _child;
    }

    private void MyVisualHost_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        // The popup is closed before hit-testing, so it does not stay open after a click.
        myPopup.IsOpen = false;
        var pt = e.GetPosition((UIElement)sender);
        var result = _pointMaps.FirstOrDefault(p => p.MapRect.Contains(pt));
        if (result != null)
            OnCallInput(result.ResultsId);
    }

    #region Overrides

    private void MyVisualHost_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
        myPopup.IsOpen = false;
        var pt = e.GetPosition((UIElement)sender);
        var result = _pointMaps.FirstOrDefault(p => p.MapRect.Contains(pt));
        if (result != null)
        {
            var resultsid = result.ResultsId;
            OnCallComment(resultsid);
        }
    }

    protected override Size MeasureOverride(Size availableSize)
    {
        // A measured size must be finite, so unbounded dimensions fall back to 300, with or
        // without a visual.
        if (double.IsPositiveInfinity(availableSize.Width))
        {
            availableSize.Width = 300;
        }
        if (double.IsPositiveInfinity(availableSize.Height))
        {
            availableSize.Height = 300;
        }
        // The child is a DrawingVisual, which is not a UIElement, so this returns the (possibly
        // clamped) available size; inside an unbounded StackPanel the width becomes 300.
        if (VisualChildrenCount > 0)
        {
            var c = GetVisualChild(0);

            if (GetVisualChild(0) is not UIElement child)
            {
                return availableSize;
            }

            child.Measure(availableSize);
            return child.DesiredSize;
        }
        else
        {
            return availableSize;
        }
    }

    protected override Size ArrangeOverride(Size finalSize)
    {
        var rect = new Rect
        {
            Width = finalSize.Width,
            Height = finalSize.Height,
        };

        // Arrange likewise skips the DrawingVisual and returns finalSize unchanged.
        if (VisualChildrenCount > 0)
        {
            if (GetVisualChild(0) is not UIElement child)
            {
                return finalSize;
            }
            child.Arrange(rect);
        }

        return finalSize;
    }

    #endregion Overrides

    private DrawingVisual GetVisual(out IList<QcChart.PointMap> pointMaps, double width, double height)
    {
        // Each call builds a fresh chart from Chart.ChartData, so a redraw picks up changed data.
        var qcChart = new QcChart(Chart.ChartData);
        QcChart = qcChart;
        var drawingVisual = qcChart.DrawAll(width, height, 55, _parameter, false);
        pointMaps = qcChart.PointMaps;
        return drawingVisual;
    }

    public event CallInputDel CallInput;

    public event CallCommentDel CallComment;

    /// <summary>
    /// Field initializers run before the constructor body, so the popup already exists when the
    /// constructor sets its child.
    /// </summary>
    public Popup myPopup = new Popup();

    private void OnCallInput(Guid id)
    {
        CallInput?.Invoke(id);
    }

    private void OnCallComment(Guid id)
    {
        CallComment?.Invoke(id);
    }

    /// <summary>
    /// Starts empty so the mouse handlers can run before the first draw.
    /// </summary>
    private IList<QcChart.PointMap> _pointMaps = new List<QcChart.PointMap>();

    #endregion Methods
}
