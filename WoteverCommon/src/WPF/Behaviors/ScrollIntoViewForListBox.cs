using System.Windows;
using System.Windows.Controls;

namespace WoteverCommon.WPF.Behaviors
{
    /// <summary>
    /// Keeps a list box's selected item scrolled into view.
    /// </summary>
    public class ScrollIntoViewForListBox
    {
        public void Attach(DependencyObject target)
        {
            if (target is ListBox listBox)
                listBox.SelectionChanged += (s, e) =>
                {
                    if (listBox.SelectedItem != null)
                        listBox.ScrollIntoView(listBox.SelectedItem);
                };
        }
    }
}
