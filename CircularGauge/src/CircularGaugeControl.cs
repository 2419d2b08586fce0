/*
 * A WPF circular gauge control that draws a dial into its template parts: major and minor ticks
 * with labels, an optional blurred glow layer, a three-band range arc and a radial fill arc, plus
 * a needle that eases toward CurrentValue. Dependency property callbacks redraw parts only after
 * the template is applied: layout changes rerun OnApplyTemplate through RefreshAll, while range
 * and label style changes redraw just the bands or the scale. A 15 ms render-priority timer moves
 * the needle a bounded step per tick and moves the radial fill to the same angle. Angles are in
 * degrees, measured clockwise on screen from the positive x axis around the point (Radius,
 * Radius).
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using CircularGauge;

namespace CircularGauge
{
    /// <summary>
    /// The template must name these parts; OnApplyTemplate also looks up a part named PointerImage,
    /// which gets the needle's rotation and z-order alongside Pointer.
    /// </summary>
    [TemplatePart(Name = "LayoutRoot", Type = typeof(Grid))]
    [TemplatePart(Name = "BackgroundHost", Type = typeof(Grid))]
    [TemplatePart(Name = "OptimalHost", Type = typeof(Grid))]
    [TemplatePart(Name = "RadialHost", Type = typeof(Grid))]
    [TemplatePart(Name = "TicksHost", Type = typeof(Grid))]
    [TemplatePart(Name = "GlowHost", Type = typeof(Grid))]
    [TemplatePart(Name = "Pointer", Type = typeof(Path))]
    [TemplatePart(Name = "GlassEffect", Type = typeof(Path))]
    [TemplatePart(Name = "RangeIndicatorLight", Type = typeof(Ellipse))]
    [TemplatePart(Name = "PointerCap", Type = typeof(Ellipse))]
    public class CircularGaugeControl : Control
    {
        /// <summary>
        /// Changing OptimalRangeStyle or AboveOptimalRangeStyle runs the same callback as
        /// OptimalRangeStartValue, which redraws only the range bands and the ticks;
        /// BelowOptimalRangeStyle goes through the full layout refresh instead.
        /// </summary>
        public static readonly DependencyProperty OptimalRangeStyleProperty = DependencyProperty.Register("OptimalRangeStyle", typeof(RangeStyle), typeof(CircularGaugeControl),new PropertyMetadata(OnOptimalRangeStartValuePropertyChanged));
        public static readonly DependencyProperty AboveOptimalRangeStyleProperty = DependencyProperty.Register("AboveOptimalRangeStyle", typeof(RangeStyle), typeof(CircularGaugeControl),new PropertyMetadata(OnOptimalRangeStartValuePropertyChanged));
        public static readonly DependencyProperty AlternateScaleLabelStyleProperty = DependencyProperty.Register("AlternateScaleLabelStyle", typeof(AlternateScaleLabelStyle), typeof(CircularGaugeControl), new PropertyMetadata(ScaleLabelStyleChanged));
        public static readonly DependencyProperty BelowOptimalRangeStyleProperty = DependencyProperty.Register("BelowOptimalRangeStyle", typeof(RangeStyle), typeof(CircularGaugeControl), new PropertyMetadata(OnLayoutValuePropertyChanged));
        /// <summary>
        /// Defaults to double.MinValue, which the tick handler clamps to MinValue, so a gauge with
        /// no value set rests at the scale start.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty = DependencyProperty.Register("CurrentValue", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(double.MinValue, OnCurrentValuePropertyChanged));
        /// <summary>
        /// Semicolon-separated texts that RefreshScale hands out, in order, to the labeled major
        /// ticks.
        /// </summary>
        public static readonly DependencyProperty CustomLabelListProperty = DependencyProperty.Register("CustomLabelList", typeof(string), typeof(CircularGaugeControl), new PropertyMetadata("", OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty GaugeBackgroundColorProperty = DependencyProperty.Register("GaugeBackgroundColor", typeof(Brush), typeof(CircularGaugeControl), new PropertyMetadata(OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty GaugeStrokeColorProperty = DependencyProperty.Register("GaugeStrokeColor", typeof(Brush), typeof(CircularGaugeControl), new PropertyMetadata(OnLayoutValuePropertyChanged));
        /// <summary>
        /// Properties registered without a change callback, such as this one and the inner radius
        /// and stroke values, trigger no redraw from this class.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(CircularGaugeControl), null);
        public static readonly DependencyProperty InnerRadiusProperty = DependencyProperty.Register("InnerRadius", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0));
        public static readonly DependencyProperty InnerStrokeThicknessProperty = DependencyProperty.Register("InnerStrokeThickness", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0));
        /// <summary>
        /// RefreshScale uses this as the value step between major ticks, not as a count of them;
        /// zero leaves the scale empty.
        /// </summary>
        public static readonly DependencyProperty MajorDivisionsCountProperty = DependencyProperty.Register("MajorDivisionsCount", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0, OnLayoutValuePropertyChanged));
        /// <summary>
        /// Every Nth major tick gets a label; values below 1 act as 1.
        /// </summary>
        public static readonly DependencyProperty MajorDivisionsLabelSkipProperty = DependencyProperty.Register("MajorDivisionsLabelSkip", typeof(int), typeof(CircularGaugeControl), new PropertyMetadata(0,  OnLayoutValuePropertyChanged));
        /// <summary>
        /// Distance from the dial center at which major ticks are placed; minor ticks use
        /// MinorScaleRadius.
        /// </summary>
        public static readonly DependencyProperty MajorScaleRadiusProperty = DependencyProperty.Register("MajorScaleRadius", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0, OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty MajorTickColorProperty = DependencyProperty.Register("MajorTickColor", typeof(Color), typeof(CircularGaugeControl), new PropertyMetadata(OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty MajorTickSizeProperty = DependencyProperty.Register("MajorTickSize", typeof(Size), typeof(CircularGaugeControl), new PropertyMetadata( OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        /// <summary>
        /// Number of minor ticks placed evenly inside each major step.
        /// </summary>
        public static readonly DependencyProperty MinorDivisionsCountProperty = DependencyProperty.Register("MinorDivisionsCount", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty MinorScaleRadiusProperty = DependencyProperty.Register("MinorScaleRadius", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty MinorTickColorProperty = DependencyProperty.Register("MinorTickColor", typeof(Color), typeof(CircularGaugeControl), new PropertyMetadata( OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty MinorTickSizeProperty = DependencyProperty.Register("MinorTickSize", typeof(Size), typeof(CircularGaugeControl), new PropertyMetadata(OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0, OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty OptimalRangeEndValueProperty = DependencyProperty.Register("OptimalRangeEndValue", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(OnOptimalRangeEndValuePropertyChanged));
        public static readonly DependencyProperty OptimalRangeStartValueProperty = DependencyProperty.Register("OptimalRangeStartValue", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(OnOptimalRangeStartValuePropertyChanged));
        public static readonly DependencyProperty OuterStrokeTicknessProperty = DependencyProperty.Register("OuterStrokeTickness", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(10.0));


        public static readonly DependencyProperty PointerCapRadiusProperty = DependencyProperty.Register("PointerCapRadius", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty PointerLengthProperty = DependencyProperty.Register("PointerLength", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty PointerOffsetProperty = DependencyProperty.Register("PointerOffset", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        /// <summary>
        /// Set to half of PointerLength in OnApplyTemplate; it has no change callback.
        /// </summary>
        public static readonly DependencyProperty PointerPositionProperty = DependencyProperty.Register("PointerPosition", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0));
        public static readonly DependencyProperty PointerThicknessProperty = DependencyProperty.Register("PointerThickness", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(OnLayoutValuePropertyChanged));
        /// <summary>
        /// The radial fill's color, radius, start offset and thickness redraw only the fill arc at
        /// the current value's angle, with no easing.
        /// </summary>
        public static readonly DependencyProperty RadialGaugeColorProperty = DependencyProperty.Register("RadialGaugeColor", typeof(Color), typeof(CircularGaugeControl), new PropertyMetadata(Colors.Yellow,  OnRadialValueChanged));
        public static readonly DependencyProperty RadialGaugeRadiusProperty = DependencyProperty.Register("RadialGaugeRadius", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(20.0,  OnRadialValueChanged));
        public static readonly DependencyProperty RadialGaugeStartOffsetProperty = DependencyProperty.Register("RadialGaugeStartOffset", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0,  OnRadialValueChanged));
        public static readonly DependencyProperty RadialGaugeThicknessProperty = DependencyProperty.Register("RadialGaugeThickness", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(20.0,  OnRadialValueChanged));
        /// <summary>
        /// Radius fixes the dial center at (Radius, Radius) for every arc and the 2 × Radius square
        /// used when layers are flattened to bitmaps.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        /// <summary>
        /// RangeIndicatorRadius is the inner edge of the band ring and RangeIndicatorThickness its
        /// width outward.
        /// </summary>
        public static readonly DependencyProperty RangeIndicatorRadiusProperty = DependencyProperty.Register("RangeIndicatorRadius", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty RangeIndicatorThicknessProperty = DependencyProperty.Register("RangeIndicatorThickness", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty ResetPointerOnStartUpProperty = DependencyProperty.Register("ResetPointerOnStartUp", typeof(bool), typeof(CircularGaugeControl), new PropertyMetadata(false, null));


        public static readonly DependencyProperty ScaleGlowColorProperty = DependencyProperty.Register("ScaleGlowColor", typeof(Color), typeof(CircularGaugeControl), new PropertyMetadata(Colors.Red,  OnLayoutValuePropertyChanged));
        /// <summary>
        /// A positive ScaleGlowRadius adds a blurred copy of every tick and label, using this value
        /// as the blur radius.
        /// </summary>
        public static readonly DependencyProperty ScaleGlowRadiusProperty = DependencyProperty.Register("ScaleGlowRadius", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty ScaleLabelStyleProperty = DependencyProperty.Register("ScaleLabelStyle", typeof(ScaleLabelStyle), typeof(CircularGaugeControl), new PropertyMetadata(ScaleLabelStyleChanged));
        public static readonly DependencyProperty ScaleStartAngleProperty = DependencyProperty.Register("ScaleStartAngle", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        /// <summary>
        /// Degrees the scale spans clockwise from ScaleStartAngle; zero suppresses all ticks and
        /// the radial fill.
        /// </summary>
        public static readonly DependencyProperty ScaleSweepAngleProperty = DependencyProperty.Register("ScaleSweepAngle", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata( 0.0,  OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty ShowDialGlassProperty = DependencyProperty.Register("ShowDialGlass", typeof(bool), typeof(CircularGaugeControl), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowNeedleProperty = DependencyProperty.Register("ShowNeedle", typeof(bool), typeof(CircularGaugeControl), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowRadialGaugeProperty = DependencyProperty.Register("ShowRadialGauge", typeof(bool), typeof(CircularGaugeControl), new PropertyMetadata( false,  OnLayoutValuePropertyChanged));
        /// <summary>
        /// When set, each label turns to its tick angle plus 90 before LabelRotationAngleOffset is
        /// added; otherwise only the offset rotates it.
        /// </summary>
        public static readonly DependencyProperty LabelRotationEnabledProperty = DependencyProperty.Register("LabelRotationEnabled", typeof(bool), typeof(CircularGaugeControl), new PropertyMetadata(false, OnLayoutValuePropertyChanged));
        public static readonly DependencyProperty LabelRotationAngleOffsetProperty = DependencyProperty.Register("LabelRotationAngleOffset", typeof(double), typeof(CircularGaugeControl), new PropertyMetadata(0.0, OnLayoutValuePropertyChanged));

        Grid glowHost;
        Grid optimalHost;
        Path pointer;
        public Path glassEffect;
        /// <summary>
        /// The PointerImage part; it is rotated together with Pointer and kept above the dial by
        /// z-index.
        /// </summary>
        private UIElement pointer2;
        Ellipse pointerCap;
        Grid radialHost;

        /// <summary>
        /// Holds the most recent Path built by DrawSegment.
        /// </summary>
        Path rangeIndicator;

        Grid rootGrid;
        /// <summary>
        /// Set by the first OnApplyTemplate; property callbacks skip their redraws until then,
        /// since the host grids are not fetched yet.
        /// </summary>
        bool templateApplied = false;

        Grid ticksHost;
        Storyboard pointersb2;
        /// <summary>
        /// The single radial fill arc, reused across timer ticks by UpdateRadial.
        /// </summary>
        Path radialArc;

        public RangeStyle OptimalRangeStyle
        {
            get { return (RangeStyle)GetValue(OptimalRangeStyleProperty); }
            set { SetValue(OptimalRangeStyleProperty, value); }
        }

        public RangeStyle AboveOptimalRangeStyle
        {
            get { return (RangeStyle)GetValue(AboveOptimalRangeStyleProperty); }
            set { SetValue(AboveOptimalRangeStyleProperty, value); }
        }

        public AlternateScaleLabelStyle AlternateScaleLabelStyle
        {
            get { return (AlternateScaleLabelStyle)GetValue(AlternateScaleLabelStyleProperty); }
            set { SetValue(AlternateScaleLabelStyleProperty, value); }
        }
        public RangeStyle BelowOptimalRangeStyle
        {
            get { return (RangeStyle)GetValue(BelowOptimalRangeStyleProperty); }
            set { SetValue(BelowOptimalRangeStyleProperty, value); }
        }
        public double CurrentValue
        {
            get { return (double)GetValue(CurrentValueProperty); }
            set { SetValue(CurrentValueProperty, value); }
        }
        public string CustomLabelList
        {
            get { return (string)GetValue(CustomLabelListProperty); }
            set { SetValue(CustomLabelListProperty, value); }
        }
        public Brush GaugeBackgroundColor
        {
            get { return (Brush)GetValue(GaugeBackgroundColorProperty); }
            set { SetValue(GaugeBackgroundColorProperty, value); }
        }
        public Brush GaugeStrokeColor
        {
            get { return (Brush)GetValue(GaugeStrokeColorProperty); }
            set { SetValue(GaugeStrokeColorProperty, value); }
        }
        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }
        public double InnerRadius
        {
            get { return (double)GetValue(InnerRadiusProperty); }
            set { SetValue(InnerRadiusProperty, value); }
        }
        public double InnerStrokeThickness
        {
            get { return (double)GetValue(InnerStrokeThicknessProperty); }
            set { SetValue(InnerStrokeThicknessProperty, value); }
        }
        public double MajorDivisionsCount
        {
            get { return (double)GetValue(MajorDivisionsCountProperty); }
            set { SetValue(MajorDivisionsCountProperty, value); }
        }
        public int MajorDivisionsLabelSkip
        {
            get { return (int)GetValue(MajorDivisionsLabelSkipProperty); }
            set { SetValue(MajorDivisionsLabelSkipProperty, value); }
        }
        public double MajorScaleRadius
        {
            get { return (double)GetValue(MajorScaleRadiusProperty); }
            set { SetValue(MajorScaleRadiusProperty, value); }
        }
        public Color MajorTickColor
        {
            get { return (Color)GetValue(MajorTickColorProperty); }
            set { SetValue(MajorTickColorProperty, value); }
        }
        public Size MajorTickSize
        {
            get { return (Size)GetValue(MajorTickSizeProperty); }
            set { SetValue(MajorTickSizeProperty, value); }
        }
        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }
        public double MinorDivisionsCount
        {
            get { return (double)GetValue(MinorDivisionsCountProperty); }
            set { SetValue(MinorDivisionsCountProperty, value); }
        }
        public double MinorScaleRadius
        {
            get { return (double)GetValue(MinorScaleRadiusProperty); }
            set { SetValue(MinorScaleRadiusProperty, value); }
        }
        public Color MinorTickColor
        {
            get { return (Color)GetValue(MinorTickColorProperty); }
            set { SetValue(MinorTickColorProperty, value); }
        }
        public Size MinorTickSize
        {
            get { return (Size)GetValue(MinorTickSizeProperty); }
            set { SetValue(MinorTickSizeProperty, value); }
        }
        public double MinValue
        {
            get { return (double)GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }
        public double OptimalRangeEndValue
        {
            get { return (double)GetValue(OptimalRangeEndValueProperty); }
            set { SetValue(OptimalRangeEndValueProperty, value); }
        }
        public double OptimalRangeStartValue
        {
            get { return (double)GetValue(OptimalRangeStartValueProperty); }
            set { SetValue(OptimalRangeStartValueProperty, value); }
        }
        public double OuterStrokeTickness
        {
            get { return (double)GetValue(OuterStrokeTicknessProperty); }
            set { SetValue(OuterStrokeTicknessProperty, value); }
        }
        public double PointerCapRadius
        {
            get { return (double)GetValue(PointerCapRadiusProperty); }
            set { SetValue(PointerCapRadiusProperty, value); }
        }
        public double PointerLength
        {
            get { return (double)GetValue(PointerLengthProperty); }
            set { SetValue(PointerLengthProperty, value); }
        }
        public double PointerOffset
        {
            get { return (double)GetValue(PointerOffsetProperty); }
            set { SetValue(PointerOffsetProperty, value); }
        }
        public double PointerPosition
        {
            get { return (double)GetValue(PointerPositionProperty); }
            set { SetValue(PointerPositionProperty, value); }
        }
        public double PointerThickness
        {
            get { return (double)GetValue(PointerThicknessProperty); }
            set { SetValue(PointerThicknessProperty, value); }
        }
        public Color RadialGaugeColor
        {
            get { return (Color)GetValue(RadialGaugeColorProperty); }
            set { SetValue(RadialGaugeColorProperty, value); }
        }
        public double RadialGaugeRadius
        {
            get { return (double)GetValue(RadialGaugeRadiusProperty); }
            set { SetValue(RadialGaugeRadiusProperty, value); }
        }
        public double RadialGaugeStartOffset
        {
            get { return (double)GetValue(RadialGaugeStartOffsetProperty); }
            set { SetValue(RadialGaugeStartOffsetProperty, value); }
        }
        public double RadialGaugeThickness
        {
            get { return (double)GetValue(RadialGaugeThicknessProperty); }
            set { SetValue(RadialGaugeThicknessProperty, value); }
        }
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }
        public double RangeIndicatorRadius
        {
            get { return (double)GetValue(RangeIndicatorRadiusProperty); }
            set { SetValue(RangeIndicatorRadiusProperty, value); }
        }
        public double RangeIndicatorThickness
        {
            get { return (double)GetValue(RangeIndicatorThicknessProperty); }
            set { SetValue(RangeIndicatorThicknessProperty, value); }
        }
        public Color ScaleGlowColor
        {
            get { return (Color)GetValue(ScaleGlowColorProperty); }
            set { SetValue(ScaleGlowColorProperty, value); }
        }
        public double ScaleGlowRadius
        {
            get { return (double)GetValue(ScaleGlowRadiusProperty); }
            set { SetValue(ScaleGlowRadiusProperty, value); }
        }
        public ScaleLabelStyle ScaleLabelStyle
        {
            get { return (ScaleLabelStyle)GetValue(ScaleLabelStyleProperty); }
            set { SetValue(ScaleLabelStyleProperty, value); }
        }
        public double ScaleStartAngle
        {
            get { return (double)GetValue(ScaleStartAngleProperty); }
            set { SetValue(ScaleStartAngleProperty, value); }
        }
        public double ScaleSweepAngle
        {
            get { return (double)GetValue(ScaleSweepAngleProperty); }
            set { SetValue(ScaleSweepAngleProperty, value); }
        }
        public bool ShowDialGlass
        {
            get { return (bool)GetValue(ShowDialGlassProperty); }
            set { SetValue(ShowDialGlassProperty, value); }
        }
        public bool ShowNeedle
        {
            get { return (bool)GetValue(ShowNeedleProperty); }
            set { SetValue(ShowNeedleProperty, value); }
        }
        public bool ShowRadialGauge
        {
            get { return (bool)GetValue(ShowRadialGaugeProperty); }
            set { SetValue(ShowRadialGaugeProperty, value); }
        }

        public bool LabelRotationEnabled
        {
            get { return (bool)GetValue(LabelRotationEnabledProperty); }
            set { SetValue(LabelRotationEnabledProperty, value); }
        }

        public double LabelRotationAngleOffset
        {
            get { return (double)GetValue(LabelRotationAngleOffsetProperty); }
            set { SetValue(LabelRotationAngleOffsetProperty, value); }
        }

        /// <summary>
        /// Set only by MovePointer2.
        /// </summary>
        public double CurrentAngle { get; private set; }

        static CircularGaugeControl()
        {
            // Makes WPF look up the theme style keyed by this type, which supplies the template
            // and its named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CircularGaugeControl), new FrameworkPropertyMetadata(typeof(CircularGaugeControl)));
        }
        double lastangle = -9999;
        DispatcherTimer t = new DispatcherTimer();
        public CircularGaugeControl()
        {
            // Redraws once the control is in the visual tree, because RefreshAll does nothing
            // until IsLoaded is true.
            Loaded += (a, e) =>
            {
                this.RefreshAll();
            };
            // Render priority at 15 ms gives roughly 66 ticks a second; since each tick moves the
            // needle at most 6 degrees, a 300 degree swing takes at least 50 ticks.
            t = new DispatcherTimer(DispatcherPriority.Render);
            t.Interval = TimeSpan.FromMilliseconds(15);
            t.Tick += T_Tick;
            // The timer runs from construction on; OnCurrentValueChanged only re-enables it.
            t.IsEnabled = true;
        }

        /// <summary>
        /// Fetches every template part into fields, then draws the ticks and the range bands.
        /// RefreshAll calls this again on layout changes, so it has to stay repeatable:
        /// RefreshScale and DrawRangeIndicator clear their hosts before drawing. The z-indexes keep
        /// the needle image and its cap above the ticks (99) and labels (100) that CreateTick adds.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            templateApplied = true;
            // Parts are looked up with as, so a missing or mistyped part leaves its field null.
            rootGrid = GetTemplateChild("LayoutRoot") as Grid;
            backGroundHost = GetTemplateChild("BackgroundHost") as Grid;
            ticksHost = GetTemplateChild("TicksHost") as Grid;
            glowHost = GetTemplateChild("GlowHost") as Grid;
            radialHost = GetTemplateChild("RadialHost") as Grid;
            optimalHost = GetTemplateChild("OptimalHost") as Grid;
            pointer = GetTemplateChild("Pointer") as Path;
            glassEffect = GetTemplateChild("GlassEffect") as Path;
            pointer2 = GetTemplateChild("PointerImage") as UIElement;
            pointerCap = GetTemplateChild("PointerCap") as Ellipse;
            // Both calls need templateApplied set first; RefreshScale returns early without it.
            RefreshScale();
            DrawRangeIndicator();
            Panel.SetZIndex(pointer2, 100001);
            Panel.SetZIndex(pointerCap, 100002);
            PointerPosition = PointerLength / 2;
        }
        /// <summary>
        /// The needle is not moved here; T_Tick reads CurrentValue on later ticks and moves toward
        /// it step by step.
        /// </summary>
        public virtual void OnCurrentValueChanged(DependencyPropertyChangedEventArgs e)
        {
            this.t.IsEnabled = true;
        }
        /// <summary>
        /// Sentinel meaning no tick has run yet; T_Tick then starts the needle one degree short of
        /// the target.
        /// </summary>
        double lastNeedleAngle = -9999;
        private void T_Tick(object sender, EventArgs e)
        {
             // The value is clamped into MinValue..MaxValue, so 150 on a 0..100 scale draws at
             // 100.
             var value = CurrentValue;
             var min = MinValue;
             var max = MaxValue;

             if (value > max)
             {
                 value = max;
            }
            else if (value < min)
            {
                value = min;
            }

            //set the new target angle
            var targetAngle = ScaleStartAngle + ScaleSweepAngle * (value-min) / Math.Max(0.01,(max - min));
            // Target angle example: start 120, sweep 300, range 0..100 and value 50 give 120 + 300
            // × 50 / 100 = 270. The 0.01 floor keeps a zero-width range from dividing by zero. On
            // the first tick the needle starts at 269, reaches 269.7 and then lands on 270 on the
            // second tick.
            if (lastNeedleAngle == -9999)
            {
                lastNeedleAngle = targetAngle - 1;
            }
            {
                //we are still away from the target angle.
                var diff = (targetAngle - lastNeedleAngle);
                //get the max boost value from the limit
                var boost = Math.Max(Math.Min(6, Math.Pow(diff / 4, 2) * Math.Sign(diff)), -6);
                //adjust the boost value to get to the target angle faster or slower
                double minacc = 0.7;
                // The step is (diff / 4)² carrying diff's sign, capped at ±6 degrees and raised to
                // at least ±0.7 when not zero. Examples: diff 40 gives 100, capped to 6; diff 2
                // gives 0.25, raised to 0.7; diff -40 gives -6. A diff of exactly 0 gives a step
                // of 0, so a settled needle stays put.
                if (boost < 0 && boost > -minacc)
                {
                    boost = -minacc;
                }
                if (boost > 0 && boost < minacc)
                {
                    boost = minacc;
                }

                // The two checks below snap to the target whenever the step would cross it, so the
                // needle stops on the value instead of swinging around it.
                var nextNeedleAngle = lastNeedleAngle + boost;
                //if we have increaesd over the target angle , the set the new angle to target angle since we have already reached
                if (lastNeedleAngle <= targetAngle && nextNeedleAngle >= targetAngle)
                {
                    nextNeedleAngle = targetAngle;
                }
                else if (lastNeedleAngle >= targetAngle && nextNeedleAngle <= targetAngle)
                {
                    nextNeedleAngle = targetAngle;
                }
                //if we have increased enough to change the position of the display, then only redraw the radial gauge and the position of the needle
                if (lastNeedleAngle != nextNeedleAngle)
                {
                    // Redraws happen only when the angle changed; the radial fill, the Path needle
                    // and the image needle all follow the same eased angle.
                    UpdateRadial(nextNeedleAngle);
                    AnimatePointer(nextNeedleAngle);
                    AnimatePointer2(nextNeedleAngle);
                }
                lastNeedleAngle = nextNeedleAngle;
            }
        }
        /// <summary>
        /// Recomputes the clamped target angle as T_Tick does, but applies it to the radial arc at
        /// once, without easing and without moving either needle. It has no templateApplied check,
        /// so it can run while radialHost is still null.
        /// </summary>
        public static void OnRadialValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CircularGaugeControl;
            var value = control.CurrentValue;
            var min = control.MinValue;
            var max = control.MaxValue;

            if (value > max)
            {
                value = max;
            }
            else if (value < min)
            {
                value = min;
            }

            //set the new target angle
            var targetAngle = control.ScaleStartAngle + control.ScaleSweepAngle * (value - min) / Math.Max(0.01, (max - min));
       
                control.UpdateRadial(targetAngle);
            
        }
        /// <summary>
        /// Rebuilds the whole dial by rerunning OnApplyTemplate, which refetches the parts and
        /// redraws ticks and bands, then raises a CurrentValue change with equal old and new values
        /// so the timer is enabled and the needle and fill catch up. Does nothing until the
        /// template is applied and the control is loaded.
        /// </summary>
        public void RefreshAll()
        {
            if (templateApplied && this.IsLoaded)
            {
                this.OnApplyTemplate();
                Panel.SetZIndex(pointer2, 100001);
                Panel.SetZIndex(pointerCap, 100002);
                OnCurrentValueChanged(new DependencyPropertyChangedEventArgs(CurrentValueProperty, CurrentValue, CurrentValue));
            }
        }
        /// <summary>
        /// Forwards only after the template exists; a value set earlier is still picked up, because
        /// T_Tick reads CurrentValue on every tick.
        /// </summary>
        private static void OnCurrentValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularGaugeControl control = d as CircularGaugeControl;
            if (control.templateApplied)
            {
                control.OnCurrentValueChanged(e);
            }
        }
        /// <summary>
        /// Shared by most layout properties: each change rebuilds everything through RefreshAll, so
        /// setting several properties in a row redraws the dial once per set.
        /// </summary>
        private static void OnLayoutValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CircularGaugeControl;
            if (control.templateApplied)
            {
                control.RefreshAll();
            }
        }
        private static void OnOptimalRangeEndValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CircularGaugeControl;
            if (control.templateApplied)
            {
                control.RefreshAll();
            }
        }
        /// <summary>
        /// Redraws only the bands and the ticks, since the colors of both depend on where the
        /// optimal range lies.
        /// </summary>
        private static void OnOptimalRangeStartValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as CircularGaugeControl;
            if (control.templateApplied)
            {
                control.DrawRangeIndicator();
                control.RefreshScale();
            }
        }
        /// <summary>
        /// Label styles affect only ticks and labels, so only the scale is rebuilt.
        /// </summary>
        private static void ScaleLabelStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CircularGaugeControl control = d as CircularGaugeControl;
            if (control.templateApplied)
            {

                control.RefreshScale();
            }
        }

        
        #region Private Methods

        /// <summary>
        /// Sets the needle's rotation directly; the easing comes from T_Tick's small steps, not
        /// from a WPF animation. Pointer's RenderTransform must be a TransformGroup whose first
        /// child is a RotateTransform; otherwise the exception is swallowed and the needle stays
        /// where it was.
        /// </summary>
        private void AnimatePointer(double newcurrentvalueAngle)
        {
            if (pointer != null)
            {
                try
                {
                    (((pointer.RenderTransform as TransformGroup).Children[0] as RotateTransform)).Angle = newcurrentvalueAngle;
                }catch
                {

                }
            }
        }
        /// <summary>
        /// Same as AnimatePointer, for the PointerImage part.
        /// </summary>
        private void AnimatePointer2(double newcurrentvalueAngle)
        {
            if (pointer2 != null)
            {
                try
                {
                    (((pointer2.RenderTransform as TransformGroup).Children[0] as RotateTransform)).Angle = newcurrentvalueAngle;
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Keeps one arc Path in radialHost and reuses it. The first call adds it, and so does a
        /// call that finds the arc without a parent, made before the template was applied; later
        /// calls build a detached path and copy its geometry and brushes, so ticks don't keep
        /// adding children.
        /// </summary>
        private void UpdateRadial(double newcurrentvalueAngle)
        {
            // Any of these settings makes the fill invisible, so an existing arc is hidden rather
            // than rebuilt; a fully transparent color counts as well.
            if (ShowRadialGauge == false || this.RadialGaugeThickness == 0 || this.RadialGaugeColor.A == 0)
            {
                if (radialArc != null)
                {
                    radialArc.Visibility = Visibility.Collapsed;
                }
                return;
            }
            if (ShowRadialGauge)
            {
                // With no sweep there is no scale to fill, and the arc is left unchanged.
                if (this.ScaleSweepAngle != 0)
                {
                    if (radialArc == null || radialArc.Parent == null)
                    {
                        // If DrawArc returns null here, radialArc stays null and the next call
                        // takes this branch again.
                        radialArc = DrawArc(radialHost, ScaleStartAngle + RadialGaugeStartOffset,
                            newcurrentvalueAngle, RadialGaugeRadius, RadialGaugeThickness,
                                 RadialGaugeColor);
                    }
                    else
                    {
                        
                        // Built with no host only to borrow its geometry and brushes for the
                        // existing arc. DrawArc returns null when the needle sits exactly at the
                        // fill's start angle, and the arc is then hidden.
                        var newArc = DrawArc(null, ScaleStartAngle + RadialGaugeStartOffset,
                              newcurrentvalueAngle, RadialGaugeRadius, RadialGaugeThickness,
                                   RadialGaugeColor);
                        if (newArc != null)
                        {

                            radialArc.Visibility = System.Windows.Visibility.Visible;
                            radialArc.Data = newArc.Data;
                            radialArc.Fill = newArc.Fill;
                            radialArc.Stroke = newArc.Stroke;
                        }
                        else
                        {
                            radialArc.Visibility = Visibility.Collapsed;
                        }
                    }
                }
            }
        }
        #endregion
        #region INotifyPropertyChanged
        /// <summary>
        /// Refreshes the whole control when used as a PropertyChanged handler.
        /// </summary>
        private void CircularGaugeControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.RefreshAll();
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Adds one tick rectangle, and optionally its label, to ticksHost or, for a glow pass
        /// (blurRadius &gt; 0), to glowHost. Both elements are centered in the host, rotated to the
        /// tick's angle and then moved thickRadius (tick) or labelStyle.ScaleLabelRadius (label)
        /// out along that angle. In a glow pass the label is painted in ScaleGlowColor and both
        /// elements get a BlurEffect.
        /// </summary>
        private void CreateTick(double value, string customText, double blurRadius, Size tickSize, System.Windows.Media.Color tickColor, double thickRadius,
                        bool appendtickLabel, ScaleLabelStyle labelStyle, System.Windows.Media.Color textColor)
        {
            if (this.ScaleSweepAngle == 0)
            {
                return;
            }
            // Value to angle: value 25 on 0..100 with start 120 and sweep 300 gives 120 + 300 ×
            // 0.25 = 195 degrees.
            var tickAngle = ScaleStartAngle + ScaleSweepAngle * (value - MinValue) / (MaxValue - MinValue);
            Rectangle tick = new Rectangle();
            tick.Height = tickSize.Height;
            tick.Width = tickSize.Width;
            tick.Fill = new SolidColorBrush(tickColor);
            Point point = new Point(0.5, 0.5);
            tick.RenderTransformOrigin = point;
            tick.HorizontalAlignment = HorizontalAlignment.Center;
            tick.VerticalAlignment = VerticalAlignment.Center;
            TransformGroup transformer = new TransformGroup();
            TransformGroup transformgroup2 = new TransformGroup();
            RotateTransform rt = new RotateTransform();
            RotateTransform rt2 = new RotateTransform();
            double radians = tickAngle * Math.PI / 180;
            rt.Angle = tickAngle;
            if (this.LabelRotationEnabled)
            {
                // Adding 90 degrees lays the label's text along the tangent of the dial; a tick at
                // 195 degrees gives a label turned 285 degrees, plus the offset.
                rt2.Angle = tickAngle + 90; 
            }
            rt2.Angle += LabelRotationAngleOffset;
            transformer.Children.Add(rt);
            TranslateTransform tt = new TranslateTransform();
            // Offsets are truncated toward zero to whole pixels; at 195 degrees and radius 100
            // they are (-96, -25).
            tt.X = (int)(thickRadius * Math.Cos(radians));
            tt.Y = (int)(thickRadius * Math.Sin(radians));
            TranslateTransform transformlabel = new TranslateTransform();
            transformlabel.X = (int)(labelStyle.ScaleLabelRadius * Math.Cos(radians));
            transformlabel.Y = (int)(labelStyle.ScaleLabelRadius * Math.Sin(radians));
            TextBlock tbscaleLabel = new TextBlock();
            if (appendtickLabel)
            {
                if (labelStyle.ScaleLabelFont != null)
                {
                    tbscaleLabel.FontFamily = labelStyle.ScaleLabelFont;
                }
                // Custom text takes precedence over the number; value.ToString() uses the current
                // culture, so 2.5 can show as 2,5.
                tbscaleLabel.Text = (customText != null ? customText : value.ToString());
                tbscaleLabel.FontSize = Math.Max(1,labelStyle.ScaleLabelFontSize);
                tbscaleLabel.FontStyle = labelStyle.ScaleLabelFontStyle;
                tbscaleLabel.FontWeight = labelStyle.ScaleLabelFontWeight;
                if (blurRadius > 0)
                {
                    tbscaleLabel.Foreground = new SolidColorBrush(this.ScaleGlowColor);
                }
                else
                {
                    tbscaleLabel.Foreground = new SolidColorBrush(textColor);
                }
                tbscaleLabel.TextAlignment = TextAlignment.Center;
                tbscaleLabel.VerticalAlignment = VerticalAlignment.Center;
                tbscaleLabel.HorizontalAlignment = HorizontalAlignment.Center;
                // Measuring with unlimited space gives the text's natural size; the block is then
                // grown to at least ScaleLabelSize, so short labels keep a fixed box centered on
                // the same spot.
                tbscaleLabel.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                Size labelsize = new Size(tbscaleLabel.DesiredSize.Width, tbscaleLabel.DesiredSize.Height);
                tbscaleLabel.Height = Math.Max(labelsize.Height, labelStyle.ScaleLabelSize.Height);
                tbscaleLabel.Width = Math.Max(labelsize.Width, labelStyle.ScaleLabelSize.Width);
                tbscaleLabel.RenderTransform = rt2;
                tbscaleLabel.RenderTransformOrigin = point;
                if (blurRadius > 0)
                {
                    tbscaleLabel.Effect = new BlurEffect() { Radius = blurRadius };
                }
            }
            if (blurRadius > 0)
                tick.Effect = new BlurEffect() { Radius = blurRadius };

            // Glow copies go to glowHost, a separate layer from the sharp ticks, and RefreshScale
            // clears and flattens the two layers independently.
            var host = blurRadius > 0 ? glowHost : ticksHost;
            // Rotation comes before translation in the group, so the rectangle first turns about
            // its center to lie along the radius and then moves outward along the same angle.
            transformer.Children.Add(tt);
            tick.RenderTransform = transformer;
            // Ticks go to the front of the child list and labels to the end; the z-indexes 99 and
            // 100 keep labels above ticks either way.
            host.Children.Insert(0, tick);
            Panel.SetZIndex(tick, 99);
            if (appendtickLabel)
            {
                transformgroup2.Children.Add(rt2);

                transformgroup2.Children.Add(transformlabel);
                // Replaces the plain rotation set earlier with rotation followed by translation,
                // so the label turns about its own center before moving out.
                tbscaleLabel.RenderTransform = transformgroup2;
                host.Children.Add(tbscaleLabel);
                Panel.SetZIndex(tbscaleLabel, 100);
            }
        }
        /// <summary>
        /// Draw an circular arc.
        /// </summary>
        /// <param name="startAngle">Start angle</param>
        /// <param name="endAngle">End angle</param>
        /// <param name="radius">Base radius, the entire clock size.</param>
        /// <param name="thickness">Radius of the arc.</param>
        /// <param name="color">Color of the arc.</param>
        /// <returns>Path</returns>
        private Path DrawArc(Grid host, double startAngle, double endAngle, double radius, double thickness, Color color)
        {
            // A zero-length span gives no arc; callers rely on this null for empty bands and for a
            // needle resting at the fill's start.
            if (startAngle == endAngle)
            {
                return null;
            }
            // Swapped so the arc always runs clockwise from the smaller angle; a fill whose needle
            // lies before its start angle still draws the gap between them.
            if (startAngle > endAngle)
            {
                var temp = startAngle;
                startAngle = endAngle;
                endAngle = temp;
            }
            if (thickness == 0)
            {
                return null;
            }

            // The ring lies between radius (inner edge) and radius + thickness (outer edge). With
            // Radius 150, radius 100, thickness 10 and angles 0 to 90: p1 (260,150) and p2
            // (250,150) at the start, p3 (150,250) and p4 (150,260) at the end.
            double arcTop = radius;
            double arcBottom = radius + thickness;
            Point p1 = GetCircumferencePoint(startAngle, arcBottom);
            Point p2 = GetCircumferencePoint(startAngle, arcTop);
            Point p3 = GetCircumferencePoint(endAngle, arcTop);
            Point p4 = GetCircumferencePoint(endAngle, arcBottom);
            // Spans over 180 degrees need the large-arc flag, or WPF would draw the short way
            // between the same endpoints.
            Boolean reflexAngle = Math.Abs(endAngle - startAngle) > 180;
            Path p = DrawSegment(p1, p2, p3, p4, reflexAngle, color, host, arcBottom, arcTop);

            return p;
        }
        /// <summary>
        /// Rebuilds the three colored bands in optimalHost, below, inside and above the optimal
        /// range, all on the RangeIndicatorRadius ring. OptimalRangeStyle, BelowOptimalRangeStyle
        /// and AboveOptimalRangeStyle must all be set, since each one's RangeColor is read.
        /// </summary>
        private void DrawRangeIndicator()
        {
            this.optimalHost.Children.Clear();
            this.SnapsToDevicePixels = false;
        
            double maxvalue = MaxValue;
            double minvalue = MinValue;

            // Degrees per unit of value: with 0..100 and sweep 300 it is 3, so with start angle
            // 120 an optimal range of 30..70 becomes 210..330 and the below and above bands cover
            // 120..210 and 330..420.
            var valueAngleRatio = ScaleSweepAngle / (maxvalue - minvalue);

            double optimalRangeStartValue;
            double optimalRangeEndValue;

            // The start is raised to MinValue at least and the end lowered to MaxValue at most; if
            // the start value exceeds the end value, the end value is used for both and no optimal
            // band is drawn.
            double optimalRangeStart = System.Math.Min(this.OptimalRangeStartValue, this.OptimalRangeEndValue);
            optimalRangeStart = System.Math.Max(optimalRangeStart,minvalue);
            double optimalRangeEnd = System.Math.Min(this.OptimalRangeEndValue, maxvalue);
     
            if (optimalRangeStart < 0)
            {
                optimalRangeStartValue = ((optimalRangeStart - minvalue) * valueAngleRatio);
            }
            else
            {
                optimalRangeStartValue = ((optimalRangeStart - minvalue) * valueAngleRatio);
            }

            if (optimalRangeEnd < 0)
            {
                optimalRangeEndValue = (System.Math.Abs((optimalRangeEnd - minvalue) * valueAngleRatio));
            }
            else
            {
                optimalRangeEndValue = ((optimalRangeEnd - minvalue) * valueAngleRatio);
            }

            var endAngle = ScaleStartAngle + ScaleSweepAngle;
            double optimalBandStartAngle = ScaleStartAngle + optimalRangeStartValue;
            double optimalBandEndAngle = ScaleStartAngle + optimalRangeEndValue;
            // Zero-length bands come back null from DrawArc and are not drawn, for example no
            // below band when the optimal range starts at MinValue.
            DrawArc(this.optimalHost, optimalBandStartAngle, optimalBandEndAngle, RangeIndicatorRadius, RangeIndicatorThickness, this.OptimalRangeStyle.RangeColor);
            DrawArc(this.optimalHost, ScaleStartAngle, optimalBandStartAngle, RangeIndicatorRadius, RangeIndicatorThickness, this.BelowOptimalRangeStyle.RangeColor);
            DrawArc(this.optimalHost, optimalBandEndAngle, endAngle, RangeIndicatorRadius, RangeIndicatorThickness, this.AboveOptimalRangeStyle.RangeColor);
        }
        /// <summary>
        /// Draws the segment.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <param name="p3">The p3.</param>
        /// <param name="p4">The p4.</param>
        /// <param name="reflexangle">if set to <c>true</c>, the arc angle is more than 180.</param>
        /// <param name="clr">The CLR.</param>
        /// <param name="parent">The parent grid.</param>
        /// <param name="arcradius1">The arcradius1.</param>
        /// <param name="arcradius2">The arcradius2.</param>
        /// <returns>Path</returns>
        private Path DrawSegment(Point p1, Point p2, Point p3, Point p4, Boolean reflexangle, Color clr, Grid parent,
                                        double arcradius1, double arcradius2)
        {
            // Outline: from p1 (outer edge, start) a line in to p2, clockwise along the inner
            // radius to p3, a line out to p4, then counterclockwise along the outer radius back to
            // p1. As DrawArc passes them, arcradius1 is the outer radius and arcradius2 the inner
            // one.
            PathSegmentCollection psc = new PathSegmentCollection();
            psc.Add(new LineSegment { Point = p2 });
            psc.Add(new ArcSegment { Size = new Size(arcradius2, arcradius2), Point = p3, SweepDirection = SweepDirection.Clockwise, IsLargeArc = reflexangle });
            psc.Add(new LineSegment { Point = p4 });
            psc.Add(new ArcSegment { Size = new Size(arcradius1, arcradius1), Point = p1, SweepDirection = SweepDirection.Counterclockwise, IsLargeArc = reflexangle });
            // The fill is the given color; the 0.25 wide outline is white unless the color is
            // Transparent, which keeps an invisible band fully invisible. Frozen brushes cannot be
            // modified and can be shared across threads.
            var c = clr == Colors.Transparent ? clr : Colors.White;
            SolidColorBrush brush = new SolidColorBrush(c);
            brush.Freeze();
            var strokeBrush = new SolidColorBrush(clr) ;
            strokeBrush.Freeze();
            rangeIndicator = new System.Windows.Shapes.Path()
            {
                StrokeLineJoin = PenLineJoin.Round,
                Stroke = brush,
                Fill =strokeBrush  ,
                StrokeThickness = 0.25,
                Data = new PathGeometry
                {
                    Figures = new PathFigureCollection()
                    {
                        new PathFigure()
                            {
                                IsClosed = true,
                                StartPoint = p1,
                                Segments = psc
                            }
                    }
                }
            };
            rangeIndicator.Tag = "generated";
            // With no parent the path stays detached, which UpdateRadial uses to build geometry it
            // only copies from.
            if (parent!= null)
                parent.Children.Add(rangeIndicator);
            return rangeIndicator;
        }
        /// <summary>
        /// Lays the host out as a 2 × Radius square and renders it to a 96 DPI premultiplied BGRA
        /// bitmap, frozen so it can serve as an Image source. Returns null when layout leaves the
        /// host zero-sized, for example while Radius is 0.
        /// </summary>
        public RenderTargetBitmap GetBitmap(FrameworkElement host)
        {


            host.Arrange(new Rect(new Size(Radius * 2, Radius * 2)));
            host.Measure(new Size(Radius * 2, Radius * 2));

            if (host.ActualWidth == 0 || host.ActualHeight == 0)
            {
                return null;
            }
            RenderTargetBitmap render = new RenderTargetBitmap((int)host.ActualWidth, (int)host.ActualHeight, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);
            render.Render(host);
            render.Freeze();
            return render;
        }
        /// <summary>
        /// Returns a circumferential point based on an angle.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <param name="radius">The radius.</param>
        /// <returns>Point</returns>
        private Point GetCircumferencePoint(double angle, double radius)
        {
            // Offsets by Radius so the dial center is (Radius, Radius), the middle of the 2 ×
            // Radius area. Angle 0 points right and 90 points down, since WPF's y axis grows
            // downward; Radius 150, angle 90 and radius 100 give (150, 250).
            double t1 = angle * Math.PI / 180;
            double bx = (Radius + radius * Math.Cos(t1));
            double by = (Radius + radius * Math.Sin(t1));
            return new Point(bx, by);
        }
        /// <summary>
        /// Gets the range indicator grad effect.
        /// </summary>
        /// <param name="gradientColor">Color of the gradient.</param>
        /// <returns>GradientBrush</returns>
        private GradientBrush GetRangeIndicatorGradEffect(Color gradientColor)
        {
            // Diagonal gradient from top-left to bottom-right: light gray at 20% blending into the
            // color by 50% and solid to the end; a Transparent color stays transparent at every
            // stop.
            LinearGradientBrush gradBrush = new LinearGradientBrush();
            gradBrush.StartPoint = new Point(0, 0);
            gradBrush.EndPoint = new Point(1, 1);
            GradientStop gradClr1 = new GradientStop();

            gradClr1.Color = gradientColor == Colors.Transparent ? gradientColor : Colors.LightGray;
            gradClr1.Offset = 0.2;
            gradBrush.GradientStops.Add(gradClr1);

            GradientStop gradClr2 = new GradientStop();
            gradClr2.Color = gradientColor;
            gradClr2.Offset = 0.5;
            gradBrush.GradientStops.Add(gradClr2);

            GradientStop gradClr3 = new GradientStop();
            gradClr3.Color = gradientColor;
            gradClr3.Offset = 0.8;
            gradBrush.GradientStops.Add(gradClr3);

            return gradBrush;
        }
        /// <summary>
        /// Moves the pointer.
        /// </summary>
        /// <param name="angleValue">The angle value.</param>
        private void MovePointer(double angleValue)
        {

            // Pointer's RenderTransform must be a TransformGroup with a RotateTransform first;
            // exceptions are not caught here.
            if (pointer != null)
            {
                ((((pointer.RenderTransform as TransformGroup).Children[0] as RotateTransform))).Angle = angleValue;
            }
        }
        /// <summary>
        /// Moves the pointer2.
        /// </summary>
        /// <param name="angleValue">The angle value.</param>
        private void MovePointer2(double angleValue)
        {
            // Rotates the image needle and records CurrentAngle, then clears radialHost; the
            // removed arc loses its parent, so UpdateRadial takes its first branch and adds a
            // fresh arc at this angle.
            var maxvalue = this.MaxValue;
            var minvalue = this.MinValue;
            double scaleStartAngle = this.ScaleStartAngle;
            if (pointer2 != null)
            {
                ((((pointer2.RenderTransform as TransformGroup).Children[0] as RotateTransform))).Angle = angleValue;
                CurrentAngle = angleValue;
            }
            radialHost.Children.Clear();
            UpdateRadial(angleValue);
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// When true, RefreshScale flattens the tick and glow layers into bitmaps after drawing
        /// them.
        /// </summary>
        public bool OptimizeRender
        {
            get { return (bool)this.GetValue(OptimizeRenderProperty); }
            set { this.SetValue(OptimizeRenderProperty, value); }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Rebuilds ticks, labels and glow from scratch. Both ScaleLabelStyle and
        /// AlternateScaleLabelStyle must be set, even when the alternate style is disabled, because
        /// the loop reads its Enabled flag; otherwise the method returns before clearing and the
        /// old ticks stay.
        /// </summary>
        private void RefreshScale()
        {

            double maxvalue = MaxValue;
            if (!templateApplied || ScaleLabelStyle == null || AlternateScaleLabelStyle == null)
            {
                return;
            }
            ticksHost = this.GetTemplateChild("TicksHost") as Grid;
            glowHost = this.GetTemplateChild("GlowHost") as Grid;




            if (ticksHost == null || glowHost == null)
            {
                return;
            }
            ticksHost.Children.Clear();
            glowHost.Children.Clear();
            // A zero step would never advance the loop below, so the scale is left empty.
            if (MajorDivisionsCount == 0)
            {
                return;
            }
            //parse the scale label list
            string[] optimalList = (CustomLabelList ?? "").Split(new char[] { ';' });
            // A null or empty list means numeric labels; an empty entry between two semicolons
            // still replaces its label with empty text.
            if (optimalList.Length == 0 || (optimalList.Length == 1 && optimalList[0] == string.Empty))
            {
                optimalList = null;
            }
            int countLocal = 0;
            int j = 0;
            // Walks major values from MinValue by the step while they stay at or below MaxValue;
            // 0..100 with step 10 gives 11 majors. After 501 majors the method returns, keeping
            // what was drawn and skipping the bitmap step.
            for (double i = MinValue; i <= maxvalue; i = i + MajorDivisionsCount)
            {
                if (countLocal > 500)
                {
                    return;
                }
                // With skip 3 the majors at countLocal 0, 3, 6 and so on get labels.
                var showLabel = ((countLocal % Math.Max(1,MajorDivisionsLabelSkip)) == 0);
                //create tick
                RangeStyle rangeStyle = i >= this.OptimalRangeEndValue ? this.AboveOptimalRangeStyle : i >= OptimalRangeStartValue ? this.OptimalRangeStyle : this.BelowOptimalRangeStyle;
                // The band check tests the end first: a value at or past OptimalRangeEndValue is
                // above, at or past the start is optimal, otherwise below, so a tick exactly at
                // the end value takes the above style. A style's own tick and label colors replace
                // the control's only when its Enable flag is set.
                Color minor = rangeStyle.EnableMinorColor ? rangeStyle.MinorTickColor : this.MinorTickColor;
                Color major = rangeStyle.EnableMajorColor ? rangeStyle.MajorTickColor : this.MajorTickColor;
                // j counts labels drawn so far, so the alternate style goes to the 1st, 3rd, 5th
                // labeled major and the jth custom text to the jth label; unlabeled majors read
                // entry j too but show no text.
                ScaleLabelStyle style = this.AlternateScaleLabelStyle.Enabled && (j % 2) == 0 ? this.AlternateScaleLabelStyle : this.ScaleLabelStyle;
                string customtext = (optimalList != null && optimalList.Length > j ? optimalList[j] : null);
                Color labelColor = rangeStyle.EnableLabelColor ? rangeStyle.LabelColor : style.ScaleLabelForeground;
                //if glow enabled, then draw the glow first
                if (this.ScaleGlowRadius > 0)
                {
                    // The glow copy is drawn first, at the same size and radius but in
                    // ScaleGlowColor and blurred, on the glowHost layer.
                    this.CreateTick(i, customtext, this.ScaleGlowRadius, this.MajorTickSize, this.ScaleGlowColor, this.MajorScaleRadius, showLabel, style, labelColor);
                }
                this.CreateTick(i, customtext, 0, this.MajorTickSize, major, this.MajorScaleRadius, showLabel, style, labelColor);

                //create tick
                if (MinorDivisionsCount > 0)
                {
                    for (int k = 0; k < MinorDivisionsCount; k++)
                    {
                        // Minor values split the step evenly: step 10 with 4 minors gives offsets
                        // 2, 4, 6 and 8. Minors past MaxValue are dropped, and minors never get
                        // labels even though a style and text are computed for them.
                        double lval = i + (MajorDivisionsCount / (MinorDivisionsCount + 1)) * (k + 1);
                        rangeStyle = lval >= this.OptimalRangeEndValue ? this.AboveOptimalRangeStyle : lval >= OptimalRangeStartValue ? this.OptimalRangeStyle : this.BelowOptimalRangeStyle;
                        minor = rangeStyle.EnableMinorColor ? rangeStyle.MinorTickColor : this.MinorTickColor;
                        style = this.AlternateScaleLabelStyle.Enabled && (j % 2) == 0 ? this.AlternateScaleLabelStyle : this.ScaleLabelStyle;
                        customtext = (optimalList != null && optimalList.Length > j ? optimalList[j] : null);
                        labelColor = rangeStyle.EnableLabelColor ? rangeStyle.LabelColor : style.ScaleLabelForeground;
                        if (lval <= maxvalue)
                        {
                            if (this.ScaleGlowRadius > 0)
                            {

                                this.CreateTick(lval, customtext, this.ScaleGlowRadius, this.MinorTickSize, this.ScaleGlowColor, this.MinorScaleRadius, false, style, labelColor);
                            }
                            this.CreateTick(lval, customtext, 0, this.MinorTickSize, minor, this.MinorScaleRadius, false, style, labelColor);
                        }
                    }
                }

                if (showLabel)
                {
                    j++;
                }
                countLocal++;
            }

            // Each layer is rendered to a frozen bitmap, kept in the public image fields, and
            // replaces the individual elements, so the dial draws one image per layer.
            if (OptimizeRender)
            {
                //use bitmap for good performance.

                var ticksBitmap = this.GetBitmap(ticksHost);
                this.ticksHostImage = ticksBitmap;
                ticksHost.Children.Clear();
                ticksHost.Children.Add(new System.Windows.Controls.Image() { Source = ticksBitmap });

                var glowBitmap = this.GetBitmap(glowHost);
                glowHostImage = glowBitmap;
                glowHost.Children.Clear();
                glowHost.Children.Add(new System.Windows.Controls.Image() { Source = glowBitmap });
            }
            else
            {
                glowHostImage = null;
                ticksHostImage = null;
            }
        }

        /// <summary>
        /// Hold the last flattened layers while OptimizeRender is on, otherwise null.
        /// </summary>
        public BitmapSource ticksHostImage;
        public BitmapSource glowHostImage;

        /// <summary>
        /// Set from the BackgroundHost part in OnApplyTemplate.
        /// </summary>
        public Grid backGroundHost;

        /// <summary>
        /// Encodes the bitmap as a single-frame PNG; MemoryStream.ToArray still returns the bytes
        /// after Close.
        /// </summary>
        public static byte[] ToByteArray(RenderTargetBitmap bitmapImage)
        {
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            encoder.Save(ms);
            ms.Close();
            return ms.ToArray();
        }

        /// <summary>
        /// Measures a string's rendered size with FormattedText, taking font settings directly or
        /// from a TextBlock or Control; left-to-right flow and the current culture are assumed.
        /// </summary>
        public static class TextUtilities
        {
            public static Size MeasureText(string text, System.Windows.Media.FontFamily family, double size, System.Windows.FontStyle style, System.Windows.FontWeight weight, System.Windows.FontStretch stretch, System.Windows.Media.TextFormattingMode formattingMode)
            {
                var formattedText = new System.Windows.Media.FormattedText(text, System.Globalization.CultureInfo.CurrentCulture,
                    System.Windows.FlowDirection.LeftToRight, new System.Windows.Media.Typeface(family, style, weight, stretch), size, System.Windows.Media.Brushes.Black,null, formattingMode);
                formattedText.BuildGeometry(new Point(0, 0));
                return new Size(formattedText.Width, formattedText.Height);
            }

            public static Size MeasureText(string text, TextBlock textBlock)
            {
                return MeasureText(text, textBlock.FontFamily, textBlock.FontSize, textBlock.FontStyle,
                    textBlock.FontWeight, textBlock.FontStretch, TextOptions.GetTextFormattingMode(textBlock));
            }

            public static Size MeasureText(string text, Control control)
            {
                return MeasureText(text, control.FontFamily, control.FontSize, control.FontStyle,
                    control.FontWeight, control.FontStretch, TextOptions.GetTextFormattingMode(control));
            }
        }
        /// <summary>
        /// Registered without a change callback, so toggling it takes effect only at the next scale
        /// rebuild.
        /// </summary>
        public static readonly DependencyProperty OptimizeRenderProperty = DependencyProperty.Register("OptimizeRender", typeof(bool), typeof(CircularGaugeControl),
                                                                                              new PropertyMetadata(true));
        #endregion
    }
}
