/*
 * Builds the whole dial once in the constructor, replacing anything already on the canvas. After
 * that, the only state that changes is the needle's rotation, which UpdateNeedle sets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TozinProject.Helpers;

/// <summary>
/// Draws a dial gauge from 0 to the maximum weight on a canvas, with the given number of divisions,
/// and turns its needle to the weight read from the indicator.
/// </summary>
public class IndicatorHelper
{
    /// <summary>
    /// With y pointing down, 135° aims lower left and 135 + 270 = 405° aims lower right, leaving
    /// the bottom quarter of the dial open.
    /// </summary>
    private const double StartAngle = 135;
    private const double SweepAngle = 270;
    private readonly int _maximumWeight;
    private readonly RotateTransform _needleRotation = new RotateTransform(StartAngle);

    public IndicatorHelper(Canvas canvas, int maximumWeight, int divisions)
    {
        // Raising both values to at least 1 keeps the division loop and UpdateNeedle from dividing
        // by zero.
        _maximumWeight = Math.Max(1, maximumWeight);
        divisions = Math.Max(1, divisions);
        // Uses the canvas's set Width and Height; on a 300 by 200 canvas the dial is 200 across,
        // centered at (100, 100) with radius 90.
        double size = Math.Min(canvas.Width, canvas.Height);
        double center = size / 2, radius = size / 2 - 10;
        canvas.Children.Clear();

        canvas.Children.Add(Place(new Ellipse { Width = radius * 2, Height = radius * 2, Stroke = Brushes.Gray, StrokeThickness = 3 }, center - radius, center - radius));
        for (int d = 0; d <= divisions; d++)
        {
            double angle = (StartAngle + SweepAngle * d / divisions) * Math.PI / 180;
            canvas.Children.Add(new Line
            {
                X1 = center + (radius - 15) * Math.Cos(angle), Y1 = center + (radius - 15) * Math.Sin(angle),
                X2 = center + radius * Math.Cos(angle), Y2 = center + radius * Math.Sin(angle),
                Stroke = Brushes.White, StrokeThickness = 3
            });
            // The long cast keeps the maximum times d from overflowing int; with 60000 and 10
            // divisions the labels read 0, 6,000 up to 60,000, one every 27°.
            var label = new TextBlock { Text = (_maximumWeight * (long)d / divisions).ToString("N0"), Foreground = Brushes.White, FontSize = 12 };
            // Measured first so its size is known and it can be centered 40 units inside the rim.
            label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            canvas.Children.Add(Place(label,
                center + (radius - 40) * Math.Cos(angle) - label.DesiredSize.Width / 2,
                center + (radius - 40) * Math.Sin(angle) - label.DesiredSize.Height / 2));
        }

        // Drawn pointing at 0°; only the shared rotation turns it.
        var needle = new Line { X1 = center, Y1 = center, X2 = center + radius - 20, Y2 = center, Stroke = Brushes.OrangeRed, StrokeThickness = 4, RenderTransform = _needleRotation };
        _needleRotation.CenterX = center;
        _needleRotation.CenterY = center;
        canvas.Children.Add(needle);
        canvas.Children.Add(Place(new Ellipse { Width = 16, Height = 16, Fill = Brushes.Gray }, center - 8, center - 8));
    }

    private static UIElement Place(UIElement element, double left, double top)
    {
        Canvas.SetLeft(element, left);
        Canvas.SetTop(element, top);
        return element;
    }

    /// <summary>
    /// Turns the needle to the weight; weights outside the scale stop at its ends.
    /// </summary>
    public void UpdateNeedle(int weight)
    {
        // Dividing as double avoids integer truncation: 30000 of 60000 gives 0.5, an angle of
        // 270°, which points straight up.
        double share = Math.Clamp((double)weight / _maximumWeight, 0, 1);
        _needleRotation.Angle = StartAngle + SweepAngle * share;
    }
}
