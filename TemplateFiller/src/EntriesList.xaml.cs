/*
 * Code-behind for a user control: double-clicking a text block copies its text to the clipboard,
 * and the edit handler is passed on to the hosting MainWindow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TemplateFiller
{
    /// <summary>
    /// Logique d'interaction pour EntriesList.xaml
    /// </summary>
    public partial class EntriesList : UserControl
    {
        public EntriesList()
        {
            InitializeComponent();
        }

        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Single clicks return early, so only a second click of a sequence copies.
            if (e.ClickCount < 2) return;
            Clipboard.SetText((sender as TextBlock).Text);
        }

        private void editClick(object sender, RoutedEventArgs e)
        {
            ((Window.GetWindow(this) as MainWindow)).editClick(sender, e);
        }
    }
}
