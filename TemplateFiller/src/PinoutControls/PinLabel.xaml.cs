/*
 * Draws one board pin: its name, a usage label coloured by group, and type badges coloured by
 * whether the pin is PWM. All state lives in dependency properties. PinName is the key boards use
 * to index labels, and Usage and GroupNumber are written by the board Update pass. Change
 * callbacks repaint the two type borders, the two type labels and the two role labels. Colour
 * palettes are shared static arrays, so the brushes are rebuilt on each change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TemplateFiller;

namespace TemplateFiller.PinoutControls
{
    /// <summary>
    /// Logique d'interaction pour PinLabel.xaml
    /// </summary>
    public partial class PinLabel : UserControl
    {
        public PinLabel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Palette for usage groups, picked by GroupNumber modulo its length, so group 6 reuses the
        /// first colour.
        /// </summary>
        static readonly Color[] colors = new[] { "#008F7A", "#845EC2", "#2C73D2", "#0081CF", "#0089BA", "#008E9B" }.Select(i => (Color)ColorConverter.ConvertFromString(i)).ToArray();
        /// <summary>
        /// Index 0 is for a normal pin and index 1 for a PWM pin. pinTypeTextcolors uses the same
        /// indexing.
        /// </summary>
        static readonly Color[] pinTypecolors = { Colors.Gray, (Color)ColorConverter.ConvertFromString("#FFD73F") };
        static readonly Color[] pinTypeTextcolors = { Colors.White, Colors.Black };

        public bool IsPWM
        {
            get { return (bool)GetValue(PWMProperty); }
            set { SetValue(PWMProperty, value); }
        }
        /// <summary>
        /// Changing this value repaints the type badges through pinTypeChanged.
        /// </summary>
        public static readonly DependencyProperty PWMProperty =
            DependencyProperty.Register("PWM", typeof(bool), typeof(PinLabel), new PropertyMetadata(false, pinTypeChanged));

        /// <summary>
        /// WPF calls this only when the value changes. A pin left at the default false keeps the
        /// colours from its markup until IsPWM is set.
        /// </summary>
        private static void pinTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as PinLabel;
            c.typeBorder1.Background = new SolidColorBrush(pinTypecolors[c.IsPWM ? 1 : 0]);
            c.typeBorder2.Background = new SolidColorBrush(pinTypecolors[c.IsPWM ? 1 : 0]);
            c.typeLabel1.Foreground = new SolidColorBrush(pinTypeTextcolors[c.IsPWM ? 1 : 0]);
            c.typeLabel2.Foreground = new SolidColorBrush(pinTypeTextcolors[c.IsPWM ? 1 : 0]);
        }

        public string PinName
        {
            get { return (string)GetValue(PinNameProperty); }
            set { SetValue(PinNameProperty, value); }
        }

        /// <summary>
        /// Defaults to "12" when the markup sets no name, so two unnamed labels on one board would
        /// collide in the board dictionary.
        /// </summary>
        public static readonly DependencyProperty PinNameProperty =
            DependencyProperty.Register(nameof(PinName), typeof(string), typeof(PinLabel), new PropertyMetadata("12"));



        public int GroupNumber
        {
            get { return (int)GetValue(GroupNumberProperty); }
            set { SetValue(GroupNumberProperty, value); }
        }

        /// <summary>
        /// The default -1 does not run the callback, so the role colour only changes once a group
        /// is assigned.
        /// </summary>
        public static readonly DependencyProperty GroupNumberProperty =
            DependencyProperty.Register(nameof(GroupNumber), typeof(int), typeof(PinLabel), new PropertyMetadata(-1, pinGroupChanged));

        /// <summary>
        /// Both role labels get the same group colour. GroupNumber 7 maps to colors[7 % 6], which
        /// is colors[1].
        /// </summary>
        private static void pinGroupChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var c = d as PinLabel;
            c.roleLabel1.Background = new SolidColorBrush(colors[c.GroupNumber % colors.Length]);
            c.roleLabel2.Background = new SolidColorBrush(colors[c.GroupNumber % colors.Length]);
        }


        public string Usage
        {
            get { return (string)GetValue(UsageProperty); }
            set { SetValue(UsageProperty, value); }
        }

        /// <summary>
        /// No metadata is given, so the default is null and a change triggers no repaint callback.
        /// </summary>
        public static readonly DependencyProperty UsageProperty =
            DependencyProperty.Register(nameof(Usage), typeof(string), typeof(PinLabel));

        public bool Right
        {
            get { return (bool)GetValue(RightProperty); }
            set { SetValue(RightProperty, value); }
        }

        public static readonly DependencyProperty RightProperty =
            DependencyProperty.Register(nameof(Right), typeof(bool), typeof(PinLabel), new PropertyMetadata(false));
    }
}
