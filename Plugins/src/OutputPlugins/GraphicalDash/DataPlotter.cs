/*
 * Samples one expression every 100 ms from a UI-thread timer and draws the last 300 values as a
 * polyline. The timer starts on Loaded and stops on Closed; each tick runs Sample, which updates
 * the shared values list and redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash
{
    /// <summary>
    /// Plots a formula's value ten times a second over the last 30 seconds, scaled to the window,
    /// with the last value, minimum and maximum in the title line.
    /// </summary>
    public class DataPlotter : Window
    {
        const int MaxPoints = 300;
        readonly Interpreter interpreter = new Interpreter();
        readonly List<double> values = new List<double>();
        readonly Polyline line = new Polyline { Stroke = Brushes.DodgerBlue, StrokeThickness = 1.5 };
        readonly Canvas canvas = new Canvas { Background = Brushes.Transparent, ClipToBounds = true };
        readonly TextBlock legend = new TextBlock { Margin = new Thickness(5) };
        readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };

        public DataPlotter(string expression)
        {
            Title = expression;
            Width = 600;
            Height = 300;
            canvas.Children.Add(line);
            var panel = new DockPanel();
            DockPanel.SetDock(legend, Dock.Top);
            panel.Children.Add(legend);
            panel.Children.Add(canvas);
            Content = panel;
            timer.Tick += (s, e) => Sample(expression);
            Loaded += (s, e) => timer.Start();
            Closed += (s, e) => timer.Stop();
        }

        void Sample(string expression)
        {
            double value;
            // On an evaluation error, the message replaces the legend text and no point is added.
            try { value = Convert.ToDouble(interpreter.Evaluate(expression)); }
            catch (Exception e) { legend.Text = e.Message; return; }
            values.Add(value);
            if (values.Count > MaxPoints)
                values.RemoveAt(0);
            // If every value is the same, range is 1 so the division stays finite and all points
            // sit at the bottom.
            double min = values.Min(), max = values.Max(), range = max - min == 0 ? 1 : max - min;
            // The y axis is flipped so min is at the bottom and max at the top: with min 0, max
            // 10, height 200, a value of 5 gives y 100. x uses 300 slots, so the line fills only
            // the left part until the list is full.
            line.Points = new PointCollection(values.Select((v, i) => new Point(i * canvas.ActualWidth / MaxPoints, canvas.ActualHeight - (v - min) / range * canvas.ActualHeight)));
            legend.Text = $"{value:0.###}   (min {min:0.###}, max {max:0.###})";
        }
    }
}
