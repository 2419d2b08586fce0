using System.Windows;

namespace TemplateFiller
{
    public partial class App : Application
    {
    }
}
