// Replaces MahApps.Metro's HamburgerMenu: a pane listing the items (with a button that opens or narrows it)
// beside a presenter of Content, raising ItemClick when an item is clicked.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public enum SplitViewDisplayMode { Overlay, Inline, CompactOverlay, CompactInline }

    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(object clickedItem) { ClickedItem = clickedItem; }
        public object ClickedItem { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class HamburgerMenu : Decorator
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(nameof(Content), typeof(object), typeof(HamburgerMenu));
        public static readonly DependencyProperty ContentTemplateProperty = DependencyProperty.Register(nameof(ContentTemplate), typeof(DataTemplate), typeof(HamburgerMenu));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(HamburgerMenu));
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(HamburgerMenu),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(HamburgerMenu),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// The pane is either 48 pixels wide or sized to its items; MahApps instead uses its
        /// CompactPaneLength and OpenPaneLength properties, which default to 48 and 240.
        /// </summary>
        public static readonly DependencyProperty IsPaneOpenProperty = DependencyProperty.Register(nameof(IsPaneOpen), typeof(bool), typeof(HamburgerMenu),
            new PropertyMetadata(false, (d, e) => ((HamburgerMenu)d).pane.Width = (bool)e.NewValue ? double.NaN : 48));
        /// <summary>
        /// DisplayMode is stored but does not change the layout here, unlike MahApps, where it
        /// chooses between overlay and inline panes.
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register(nameof(DisplayMode), typeof(SplitViewDisplayMode), typeof(HamburgerMenu));

        readonly ListBox pane = new ListBox { Width = 48 };

        public HamburgerMenu()
        {
            var toggle = new ToggleButton { Content = "\u2630", Width = 48, Height = 48, HorizontalAlignment = HorizontalAlignment.Left };
            Bind(toggle, ToggleButton.IsCheckedProperty, IsPaneOpenProperty);
            Bind(pane, ItemsControl.ItemsSourceProperty, ItemsSourceProperty);
            Bind(pane, ItemsControl.ItemTemplateProperty, ItemTemplateProperty);
            Bind(pane, Selector.SelectedItemProperty, SelectedItemProperty);
            Bind(pane, Selector.SelectedIndexProperty, SelectedIndexProperty);
            ScrollViewer.SetHorizontalScrollBarVisibility(pane, ScrollBarVisibility.Hidden);
            pane.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(Pane_MouseUp), true);
            var content = new ContentPresenter();
            Bind(content, ContentPresenter.ContentProperty, ContentProperty);
            Bind(content, ContentPresenter.ContentTemplateProperty, ContentTemplateProperty);
            var side = new DockPanel();
            DockPanel.SetDock(toggle, Dock.Top);
            side.Children.Add(toggle);
            side.Children.Add(pane);
            var root = new DockPanel();
            DockPanel.SetDock(side, Dock.Left);
            root.Children.Add(side);
            root.Children.Add(content);
            Child = root;
        }

        void Bind(DependencyObject target, DependencyProperty targetProperty, DependencyProperty own)
        {
            BindingOperations.SetBinding(target, targetProperty, new Binding { Source = this, Path = new PropertyPath(own), Mode = BindingMode.TwoWay });
        }

        void Pane_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var container = e.OriginalSource is DependencyObject d ? ItemsControl.ContainerFromElement(pane, d) : null;
            if (container != null) ItemClick?.Invoke(this, new ItemClickEventArgs(pane.ItemContainerGenerator.ItemFromContainer(container)));
        }

        public event ItemClickEventHandler ItemClick;
        /// <summary>
        /// This stub has no options list, so OptionsItemClick is never raised; MahApps raises it
        /// when an item of its options list is clicked.
        /// </summary>
        public event ItemClickEventHandler OptionsItemClick;

        public ItemCollection Items => pane.Items;
        public object Content { get => GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
        public bool IsPaneOpen { get => (bool)GetValue(IsPaneOpenProperty); set => SetValue(IsPaneOpenProperty, value); }
        public SplitViewDisplayMode DisplayMode { get => (SplitViewDisplayMode)GetValue(DisplayModeProperty); set => SetValue(DisplayModeProperty, value); }
    }
}
