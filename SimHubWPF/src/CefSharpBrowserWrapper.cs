/*
 * Wraps CefSharp browsers for the plugin interfaces and removes their context menus.
 * CefMenuHandler empties the menu model before any menu is built, so right-clicking shows no
 * entries. CefSharpChromimimWebBrowser is the WPF control behind ICWebBrowser: it turns main-frame
 * load completion into a single LoadEnd event and forwards script, reload and dev-tools calls to
 * the underlying browser. CefSharpOfflineWebBrowser is the off-screen browser behind
 * ICOfflineWebBrowser: each paint raises a dirty flag that the next read of IsDirty clears. Calls
 * that need the native browser do nothing while it does not exist yet.
 */
using CefSharp;
using CefSharp.Handler;
using CefSharp.Wpf;
using System;
using System.Threading.Tasks;

namespace SimHubWPF
{
    public class CefMenuHandler : IContextMenuHandler
    {
        public void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model)
        {
            // Removing every item leaves nothing to show, which is how the context menu is
            // suppressed; the other members of this handler return defaults and add no behaviour.
            model.Clear();
        }

        public bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags)
        {
            return false;
        }

        public void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame)
        {
        }

        public bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback)
        {
            return false;
        }
    }

    public class CefSharpChromimimWebBrowser : ChromiumWebBrowser, SimHub.Plugins.ICWebBrowser
    {
    
        public CefSharpChromimimWebBrowser() : base()
        {
            this.MenuHandler = new CefMenuHandler();
            this.FrameLoadEnd += CefSharpChromimimWebBrowser_FrameLoadEnd;
        }

        /// <summary>
        /// The flag is not read; this constructor differs from the default one only by setting the
        /// windowless frame rate to 30.
        /// </summary>
        public CefSharpChromimimWebBrowser(bool overlay) : base()
        {
            this.BrowserSettings = new CefSharp.BrowserSettings { WindowlessFrameRate = 30 };
            this.MenuHandler = new CefMenuHandler();
            this.FrameLoadEnd += CefSharpChromimimWebBrowser_FrameLoadEnd;
        }

        public event EventHandler LoadEnd;

        /// <summary>
        /// FrameLoadEnd fires once per frame, including iframes; filtering on IsMain makes LoadEnd
        /// fire once per page load, with null event args.
        /// </summary>
        private void CefSharpChromimimWebBrowser_FrameLoadEnd(object sender, FrameLoadEndEventArgs e)
        {
            if (e.Frame.IsMain) LoadEnd?.Invoke(this, null);
        }

        /// <summary>
        /// The null-conditional chain makes this a no-op while the browser or its main frame is not
        /// yet created, so early calls are dropped rather than queued.
        /// </summary>
        public void ExecuteJavaScriptAsync(string v)
        {
            this.GetBrowser()?.MainFrame?.ExecuteJavaScriptAsync(v);
        }

        /// <summary>
        /// Evaluates document.cookie in the main frame and returns the raw cookie string; returns
        /// null when no browser or frame exists yet, or when the script result is not a string.
        /// </summary>
        public async Task<string> ReadCookie()
        {
            var task = this.GetBrowser()?.MainFrame?.EvaluateScriptAsync("document.cookie");
            if (task == null) return null;
            var r = await task;
            return (r.Result as string);
        }

        #region ICWebBrowser Members

        /// <summary>
        /// Address is write-only through the interface and simply forwards to the control's own
        /// Address, which drives navigation.
        /// </summary>
        string SimHub.Plugins.ICWebBrowser.Address { set => this.Address = value; }

        bool SimHub.Plugins.ICWebBrowser.UseLayoutRounding { get => this.UseLayoutRounding; set => this.UseLayoutRounding = value; }
        bool SimHub.Plugins.ICWebBrowser.SnapsToDevicePixels { get => this.SnapsToDevicePixels; set => this.SnapsToDevicePixels = value; }
        System.Windows.Media.Brush SimHub.Plugins.ICWebBrowser.Background { get => this.Background; set => this.Background = value; }

        public void Reload()
        {
            this.GetBrowser()?.Reload();
        }

        public void ShowDevTools()
        {
            this.GetBrowser()?.ShowDevTools();
        }


        #endregion
    }

    public class CefSharpOfflineWebBrowser : CefSharp.OffScreen.ChromiumWebBrowser, SimHub.Plugins.ICOfflineWebBrowser
    {
        bool _IsDirty;

        /// <summary>
        /// Starts with an empty address and default settings and request context; pages are loaded
        /// later through the interface.
        /// </summary>
        public CefSharpOfflineWebBrowser() : base("", default(BrowserSettings), default(RequestContext), true)
        {
            this.OnPaint += CefSharpOfflineWebBrowser_OnPaint;
        }

        /// <summary>
        /// A read-and-reset flag: two paints followed by two reads give true then false, and it
        /// stays false until the next OnPaint, so a caller polling it redraws at most once per
        /// batch of paints.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (_IsDirty)
                {
                    _IsDirty = false;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        private void CefSharpOfflineWebBrowser_OnPaint(object sender, OnPaintEventArgs e)
        {
            _IsDirty = true;
        }

        /// <summary>
        /// Reads and writes go directly to BrowserSettings rather than to a copy.
        /// </summary>
        public int BrowserSettingsWindowlessFrameRate { get => BrowserSettings.WindowlessFrameRate; set => BrowserSettings.WindowlessFrameRate = value; }


        #region ICOfflineWebBrowser Members

        System.Drawing.Size SimHub.Plugins.ICOfflineWebBrowser.Size
        {
            get => this.Size;
            set => this.Size = value;
        }
        System.Drawing.Bitmap SimHub.Plugins.ICOfflineWebBrowser.Bitmap
        {
            get => this.Bitmap;
        }

        public void ExecuteJavaScriptAsync(string v)
        {
            this.GetBrowser()?.MainFrame?.ExecuteJavaScriptAsync(v);
        }

        public void Reload()
        {
            this.GetBrowser()?.Reload();
        }

        #endregion
    }
}
