// Replaces GongSolutions.Wpf.DragDrop's IsDragSource: an ItemsControl marked as drag source lets its items be
// dragged (the dragged data is the item); dropping is left to the drop target's own Drop handler.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop),
            new PropertyMetadata(false, OnIsDragSourceChanged));

        static object dragged;
        static Point start;

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= MouseDown;
            element.PreviewMouseMove -= MouseMove;
            if (!(bool)e.NewValue) return;
            element.PreviewMouseLeftButtonDown += MouseDown;
            element.PreviewMouseMove += MouseMove;
        }

        static void MouseDown(object sender, MouseButtonEventArgs e)
        {
            var items = sender as ItemsControl;
            var container = items != null && e.OriginalSource is Visual v ? ItemsControl.ContainerFromElement(items, v) : null;
            // Only the single item under the pointer is dragged, always with the Move effect. The
            // library's default drag handler puts every selected item in the drag data when more
            // than one is selected.
            dragged = container != null ? items.ItemContainerGenerator.ItemFromContainer(container) : null;
            start = e.GetPosition((IInputElement)sender);
        }

        static void MouseMove(object sender, MouseEventArgs e)
        {
            if (dragged == null || e.LeftButton != MouseButtonState.Pressed) return;
            var moved = e.GetPosition((IInputElement)sender) - start;
            if (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            var data = dragged;
            dragged = null;
            System.Windows.DragDrop.DoDragDrop((DependencyObject)sender, data, DragDropEffects.Move);
        }
    }
}
