/*
 * Holds a gradient brush in two forms: the source brush, which may be semi-transparent, and an
 * opaque copy blended with Background by GradientBlender.BlendWith. IsCurrentlyTransparent chooses
 * which of the two CurrentBrush returns and which one is stored in the CurrentBrush dependency
 * property. Changing the source brush or Background recomputes the opaque copy and the stored
 * brush through DefinirLaMemoire_de_travail. Changing IsCurrentlyTransparent, through the CLR
 * setter or directly as a dependency property, updates the stored brush in OnPropertyChanged.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using ColorConvert = System.Drawing.ColorTranslator;

namespace ZaldaVik
{
    /// <summary>
    /// Lets markup give the source brush as element content.
    /// </summary>
    [ContentProperty("TransparentSourceBrush")]
    public class LinearGradientBrushWithOptionalTransparency : DependencyObject
    {
        private LinearGradientBrush? _TransparentSourceBrush;
        /// <summary>
        /// Backing field for Background; it starts as the default Color, with all channels zero.
        /// </summary>
        private Color support_de_couleur_de_fond;
        private LinearGradientBrush? _OpaqueBrush;

        public LinearGradientBrushWithOptionalTransparency()
        {
        }

        /// <summary>
        /// Each assignment runs a setter that recomputes only when the value differs. The final
        /// call recomputes once more for the case where none did, such as a null brush with the
        /// default color.
        /// </summary>
        public LinearGradientBrushWithOptionalTransparency(LinearGradientBrush? transparentSourceBrush, Color background, bool Transparent)
        {
            TransparentSourceBrush = transparentSourceBrush;
            Background = background;
            IsCurrentlyTransparent = Transparent;
            DefinirLaMemoire_de_travail();
        }

        /// <summary>
        /// Default null; written only through the private CurrentBrush setter.
        /// </summary>
        public static readonly DependencyProperty CurrentBrushProperty = DependencyProperty.Register(StringResources.ResolveString(916789576), typeof(LinearGradientBrush), typeof(LinearGradientBrushWithOptionalTransparency), new(null));

        /// <summary>
        /// Default true, so a new instance starts on the source brush.
        /// </summary>
        public static readonly DependencyProperty IsCurrentlyTransparentProperty = DependencyProperty.Register(StringResources.ResolveString(916785947), typeof(bool?), typeof(LinearGradientBrushWithOptionalTransparency), new(true));

        public LinearGradientBrush? TransparentSourceBrush
        {
            get
            {
                return _TransparentSourceBrush;
            }
            set
            {
                if ((_TransparentSourceBrush != value))
                {
                    _TransparentSourceBrush = value;
                    DefinirLaMemoire_de_travail();
                }
            }
        }

        /// <summary>
        /// Value reads the selected brush but writes the source brush, so reading it back after a
        /// set returns the opaque blend while IsCurrentlyTransparent is false.
        /// </summary>
        public LinearGradientBrush? Value
        {
            get
            {
                return CurrentBrush;
            }
            set
            {
                TransparentSourceBrush = value;
            }
        }

        /// <summary>
        /// The getter picks the brush from IsCurrentlyTransparent on each call instead of reading
        /// CurrentBrushProperty, while the setter writes that property. The two agree because every
        /// change to the brush, the background or the flag refreshes the stored value.
        /// </summary>
        public LinearGradientBrush? CurrentBrush
        {
            get
            {
#pragma warning disable CS8602, CS8629
                if (!IsCurrentlyTransparent.Value)
                {
                    return OpaqueBrush;
                }
#pragma warning restore CS8602, CS8629

                return TransparentSourceBrush;
            }
            private set
            {
                SetValue(CurrentBrushProperty, value);
            }
        }

        public Color Background
        {
            get
            {
                return support_de_couleur_de_fond;
            }
            set
            {
                if (support_de_couleur_de_fond != value)
                {
                    support_de_couleur_de_fond = value;
                    DefinirLaMemoire_de_travail();
                }
            }
        }

        public LinearGradientBrush? OpaqueBrush
        {
            get
            {
                return _OpaqueBrush;
            }
            private set
            {
                _OpaqueBrush = value;
            }
        }

        public bool? IsCurrentlyTransparent
        {
            get
            {
                return (bool?)GetValue(IsCurrentlyTransparentProperty);
            }
            set
            {
#pragma warning disable CS8602, CS8629
                // Stores the matching brush first, then the flag; if the flag actually changes,
                // OnPropertyChanged stores the same brush again.
                if (value.Value)
                {
                    CurrentBrush = TransparentSourceBrush;
                }
                else
                {
                    CurrentBrush = OpaqueBrush;
                }
#pragma warning restore CS8602, CS8629

                SetValue(IsCurrentlyTransparentProperty, value);
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Covers changes made through SetValue, bindings or styles, which do not go through
            // the CLR setter.
            if ((IsCurrentlyTransparentProperty == e.Property))
            {
#pragma warning disable CS8602, CS8629
                if (IsCurrentlyTransparent.Value)
                {
                    CurrentBrush = TransparentSourceBrush;
                }
                else
                {
                    CurrentBrush = OpaqueBrush;
                }
#pragma warning restore CS8602, CS8629
            }
        }

        private void DefinirLaMemoire_de_travail()
        {
            // Recomputed on each change of source brush or background; the source brush itself is
            // kept as given.
            OpaqueBrush = GradientBlender.BlendWith(TransparentSourceBrush, Background);

            if (IsCurrentlyTransparent.Value)
            {
                CurrentBrush = TransparentSourceBrush;
            }
            else
            {
                CurrentBrush = OpaqueBrush;
            }

        }
    }
}
