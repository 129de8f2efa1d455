/*
 * Element whose only addition is a nullable boolean IsTransparent dependency property, registered
 * in the static constructor with a default of true.
 */
using System.Windows;

namespace ZaldaVik
{

    public class GlobalTransparency : UIElement
    {
        public static readonly DependencyProperty IsTransparentProperty;

        public GlobalTransparency()
        {
        }

        static GlobalTransparency()
        {
            // The default of true applies until a value is set; null is also accepted by the
            // property type.
            IsTransparentProperty = DependencyProperty.Register(StringResources.ResolveString(916789144), typeof(bool?), typeof(GlobalTransparency), new PropertyMetadata(true));
        }

        public bool? IsTransparent
        {
            get
            {
                return (bool?)(GetValue(IsTransparentProperty));
            }
            set
            {
                SetValue(IsTransparentProperty, value);
            }
        }

    }
}
