using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WoteverCommon.WPF.Behaviors
{
    /// <summary>
    /// Shows the group names of a grouped items control as bold headers above each group.
    /// </summary>
    public class OverlayGroupingBehavior
    {
        public void Attach(DependencyObject target)
        {
            if (!(target is ItemsControl itemsControl))
                return;
            var header = new FrameworkElementFactory(typeof(TextBlock));
            header.SetBinding(TextBlock.TextProperty, new Binding("Name"));
            header.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
            header.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 6, 0, 2));
            itemsControl.GroupStyle.Add(new GroupStyle { HeaderTemplate = new DataTemplate { VisualTree = header } });
        }
    }
}
