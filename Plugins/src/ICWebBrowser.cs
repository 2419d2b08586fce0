using System;
using System.Threading.Tasks;
using System.Windows.Media;

namespace SimHub.Plugins
{
    /// <summary>
    /// A web browser control that plugins can show; LoadEnd is raised when the main page has loaded.
    /// </summary>
    public interface ICWebBrowser
    {
        string Address { set; }
        bool UseLayoutRounding { get; set; }
        bool SnapsToDevicePixels { get; set; }
        Brush Background { get; set; }
        event EventHandler LoadEnd;
        void Reload();
        void ShowDevTools();
        void ExecuteJavaScriptAsync(string script);
        Task<string> ReadCookie();
    }
}
