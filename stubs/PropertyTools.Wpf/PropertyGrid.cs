// Replaces PropertyTools.Wpf's PropertyGrid: one row per public property of SelectedObject, a check box
// for booleans and a text box for the rest, bound two-way (read-only where the property has no setter).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PropertyTools.Wpf
{
    public class PropertyGrid : ContentControl
    {
        public static readonly DependencyProperty SelectedObjectProperty = DependencyProperty.Register(nameof(SelectedObject), typeof(object), typeof(PropertyGrid),
            new PropertyMetadata(null, (d, e) => ((PropertyGrid)d).Build()));

        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }

        void Build()
        {
            var rows = new StackPanel();
            foreach (var p in SelectedObject?.GetType().GetProperties() ?? new System.Reflection.PropertyInfo[0])
            {
                if (p.GetIndexParameters().Length > 0) continue;
                var writable = p.CanWrite && p.GetSetMethod() != null;
                var binding = new Binding(p.Name) { Source = SelectedObject, Mode = writable ? BindingMode.TwoWay : BindingMode.OneWay };
                FrameworkElement editor;
                // Only bool gets a check box here, and every other type, enums included, gets a
                // text box, whereas the PropertyTools grid picks a dedicated editor, such as a
                // combo box for an enum.
                if (p.PropertyType == typeof(bool)) editor = new CheckBox { IsEnabled = writable };
                else editor = new TextBox { IsReadOnly = !writable };
                editor.SetBinding(editor is CheckBox ? CheckBox.IsCheckedProperty : TextBox.TextProperty, binding);
                var row = new DockPanel { Margin = new Thickness(2) };
                var label = new TextBlock { Text = p.Name, Width = 120 };
                DockPanel.SetDock(label, Dock.Left);
                row.Children.Add(label);
                row.Children.Add(editor);
                rows.Children.Add(row);
            }
            Content = rows;
        }
    }
}
