/*
 * Exposes a Run's text through a BoundText dependency property so that it can be the target of a
 * data binding. Each change to that property is copied into the inherited Text by the change
 * callback.
 */
using System.Windows;
using System.Windows.Documents;

namespace BindableText
{

    public class BindableRun : Run
    {
        public static readonly DependencyProperty BoundTextProperty = DependencyProperty.Register(StringResources.ResolveString(916791084), typeof(string), typeof(BindableRun), new PropertyMetadata(new PropertyChangedCallback(OnBoundTextChanged)));

        public BindableRun()
        {
        }

        /// <summary>
        /// Receives the owner as a DependencyObject and casts it to Run. NewValue is the string
        /// just stored in BoundText.
        /// </summary>
        private static void OnBoundTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((Run)obj).Text = (string)args.NewValue;
        }

        public string BoundText
        {
            get
            {
                return (string)(GetValue(BoundTextProperty));
            }
            set
            {
                SetValue(BoundTextProperty, value);
            }
        }

    }
}
