/*
 * Flattens a linear gradient onto a solid background color and returns a brush with the same
 * points and offsets whose stops are fully opaque.
 */
using System.Windows.Media;

public static class GradientBlender {
// Blending two gradients is done using this formula for each color channel.
// C = A * Opacity + B * (1 - Opacity)
    public static LinearGradientBrush BlendWith(LinearGradientBrush brush, Color background) {
    if (brush == null) return null;
    var result = new LinearGradientBrush();
    result.StartPoint = brush.StartPoint;
    result.EndPoint = brush.EndPoint;
    var stops = new GradientStopCollection(brush.GradientStops.Count);
    foreach (var stop in brush.GradientStops) {
        var src = stop.Color;
        // k2 is the effective alpha in 0..1. For example, Opacity 0.5 and an opaque stop give 0.5,
        // so background R 200 and stop R 100 yield 150.
        var k2 = (float)brush.Opacity * src.ScA;
        var k1 = background.R * (1f - k2);
        var k3 = background.G * (1f - k2);
        var k4 = background.B * (1f - k2);
        var blended = new Color { A = 255, R = (byte) (k1 + src.R * k2), G = (byte) (k3 + src.G * k2), B = (byte) (k4 + src.B * k2) };
        stops.Add(new GradientStop(blended, stop.Offset));
    }
    result.GradientStops = stops;
    return result;
}
}
