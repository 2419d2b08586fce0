// Replaces MahApps.Metro's HamburgerMenuGlyphItem and HamburgerMenuItemCollection: a menu entry with a label
// and a Tag (the page it opens), and the collection the menu's ItemsSource holds.
using System;
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class HamburgerMenuGlyphItem : Freezable
    {
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(nameof(Label), typeof(string), typeof(HamburgerMenuGlyphItem));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register(nameof(Tag), typeof(object), typeof(HamburgerMenuGlyphItem));

        public string Label { get => (string)GetValue(LabelProperty); set => SetValue(LabelProperty, value); }
        public object Tag { get => GetValue(TagProperty); set => SetValue(TagProperty, value); }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public class HamburgerMenuItemCollection : FreezableCollection<HamburgerMenuGlyphItem>
    {
        protected override Freezable CreateInstanceCore() => new HamburgerMenuItemCollection();
    }
}
