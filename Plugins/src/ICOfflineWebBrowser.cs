using System.Drawing;

namespace SimHub.Plugins
{
    /// <summary>
    /// A web browser rendered off screen into Bitmap; IsDirty tells, once, that a new frame was drawn.
    /// </summary>
    public interface ICOfflineWebBrowser
    {
        Size Size { get; set; }
        Bitmap Bitmap { get; }
        bool IsDirty { get; }
        int BrowserSettingsWindowlessFrameRate { get; set; }
        void ExecuteJavaScriptAsync(string script);
        void Reload();
    }
}
