// Stand-in for CefSharp's WPF and off-screen ChromiumWebBrowser, not a browser: the WPF control draws nothing,
// the off-screen one keeps a blank Bitmap of its Size; neither loads its Address nor raises FrameLoadEnd/OnPaint.
using System;
using System.Drawing;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : System.Windows.Controls.Control, IWebBrowser
    {
        readonly IBrowser browser = new StandInBrowser();

        public IContextMenuHandler MenuHandler { get; set; }
        public BrowserSettings BrowserSettings { get; set; } = new BrowserSettings();
        public string Address { get; set; }
        public event EventHandler<FrameLoadEndEventArgs> FrameLoadEnd;
        public IBrowser GetBrowser() => browser;
    }
}

namespace CefSharp.OffScreen
{
    public class ChromiumWebBrowser : IWebBrowser
    {
        readonly IBrowser browser = new StandInBrowser();
        Size size;

        public ChromiumWebBrowser(string address = "", BrowserSettings browserSettings = null, RequestContext requestContext = null, bool automaticallyCreateBrowser = true)
        {
            Address = address;
            BrowserSettings = browserSettings ?? new BrowserSettings();
        }

        public string Address { get; set; }
        public BrowserSettings BrowserSettings { get; }
        public Bitmap Bitmap { get; private set; }
        public Size Size
        {
            get => size;
            set { size = value; Bitmap = value.IsEmpty ? null : new Bitmap(value.Width, value.Height); }
        }
        public event EventHandler<OnPaintEventArgs> OnPaint;
        public IBrowser GetBrowser() => browser;
    }
}
