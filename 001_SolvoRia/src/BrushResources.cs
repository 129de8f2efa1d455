/*
 * Holds a brush looked up once from the running application's resources under a resolved key,
 * which is null if that key is absent or holds another type, plus a default-constructed brush.
 */
using ZaldaVik;

internal static class BrushResources
{
	internal static LinearGradientBrushWithOptionalTransparency SelectionBrush = System.Windows.Application.Current.Resources[StringResources.ResolveString(916790166)] as LinearGradientBrushWithOptionalTransparency;
	internal static LinearGradientBrushWithOptionalTransparency FallbackBrush = new LinearGradientBrushWithOptionalTransparency();
}
