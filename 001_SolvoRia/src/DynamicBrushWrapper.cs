/*
 * Exposes a gradient brush to dynamic callers. Reading a member looks it up by name on the brush's
 * CurrentBrush, then on the brush object itself. Writing goes to TransparentSourceBrush first,
 * then to the brush object. Lookups use the exact public property name through reflection, and
 * returning false makes the dynamic call fail at run time.
 */
using System;
using System.Dynamic;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ZaldaVik;
using System.Reflection.Emit;
using System.Windows.Controls;
using System.Windows.Markup;

[ContentProperty("Brush")]
public sealed class DynamicBrushWrapper : DynamicObject
{
	LinearGradientBrushWithOptionalTransparency brosse = new LinearGradientBrushWithOptionalTransparency();

	public DynamicBrushWrapper()
	{
		// Gives TrySetMember a source brush to write to from the start.
		brosse.TransparentSourceBrush = new LinearGradientBrush();
	}

	public LinearGradientBrushWithOptionalTransparency GetBrush() 
	{
		return brosse;
	}

	public void SetBrush(LinearGradientBrushWithOptionalTransparency value)
	{
		brosse = value;
	}

	/// <summary>
	/// The content property that markup sets.
	/// </summary>
	public LinearGradientBrushWithOptionalTransparency Brush { get { return GetBrush(); } set { SetBrush(value); } }

	public override bool TryGetMember(GetMemberBinder binder, out object result)
	{
		result = null;
		// A null Brush, set from markup or through SetBrush, makes every dynamic get and set fail.
		if (GetBrush() == null)
			return false;
		Type type;
		PropertyInfo pi;
		if (GetBrush().CurrentBrush != null)
		{
			type = GetBrush().CurrentBrush.GetType();
			pi = type.GetProperty(binder.Name);
			if (pi != null)
			{
				result = pi.GetValue(GetBrush().CurrentBrush, null);
				return true;
			}
		}
		// Fallback: a name not found on CurrentBrush, or a null CurrentBrush, is read from the
		// wrapper brush's own properties.
		type = GetBrush().GetType();
		pi = type.GetProperty(binder.Name);
		if (pi == null)
			return false;

		result = pi.GetValue(GetBrush(), null);
		return true;
	}

	public override bool TrySetMember(SetMemberBinder binder, object value)
	{
		if (GetBrush() == null)
			return false;
		Type type;
		PropertyInfo pi;
		if (GetBrush().TransparentSourceBrush != null)
		{
			type = GetBrush().TransparentSourceBrush.GetType();
			pi = type.GetProperty(binder.Name);
			if (pi != null)
			{
				pi.SetValue(GetBrush().TransparentSourceBrush, value, null);
				return true;
			}
		}
		type = GetBrush().GetType();
		pi = type.GetProperty(binder.Name);

		if (pi == null)
			return false;

		pi.SetValue(GetBrush(), value, null);
		return true;
	}
}
