// Stand-in for the CefSharp browser engine, not a browser: it loads nothing and runs no script. These are the
// engine types the browser wrappers use; GetBrowser() gives a browser whose frame ignores scripts and answers
// every evaluation with a failure.
using System;
using System.Threading.Tasks;

namespace CefSharp
{
    public interface IWebBrowser { }
    public interface IContextMenuParams { }
    public interface IRunContextMenuCallback { }
    public enum CefMenuCommand { }
    [Flags] public enum CefEventFlags { }

    public interface IMenuModel
    {
        bool Clear();
    }

    public interface IContextMenuHandler
    {
        void OnBeforeContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model);
        bool OnContextMenuCommand(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, CefMenuCommand commandId, CefEventFlags eventFlags);
        void OnContextMenuDismissed(IWebBrowser browserControl, IBrowser browser, IFrame frame);
        bool RunContextMenu(IWebBrowser browserControl, IBrowser browser, IFrame frame, IContextMenuParams parameters, IMenuModel model, IRunContextMenuCallback callback);
    }

    public interface IBrowser
    {
        IFrame MainFrame { get; }
        void Reload();
        void ShowDevTools();
    }

    public interface IFrame
    {
        bool IsMain { get; }
        void ExecuteJavaScriptAsync(string code);
        Task<JavascriptResponse> EvaluateScriptAsync(string script);
    }

    public class JavascriptResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Result { get; set; }
    }

    public class BrowserSettings
    {
        public int WindowlessFrameRate { get; set; }
    }

    public class RequestContext { }

    public class FrameLoadEndEventArgs : EventArgs
    {
        public IFrame Frame { get; set; }
    }

    public class OnPaintEventArgs : EventArgs { }

    // The browser of both stand-in controls: one main frame, nothing loaded.
    internal class StandInBrowser : IBrowser, IFrame
    {
        public IFrame MainFrame => this;
        public bool IsMain => true;
        public void Reload() { }
        public void ShowDevTools() { }
        public void ExecuteJavaScriptAsync(string code) { }
        public Task<JavascriptResponse> EvaluateScriptAsync(string script) =>
            Task.FromResult(new JavascriptResponse { Success = false, Message = "No browser engine: nothing is loaded." });
    }
}

namespace CefSharp.Handler
{
    internal static class NamespaceOnly { }
}
