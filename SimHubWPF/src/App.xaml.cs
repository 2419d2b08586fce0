/*
 * Lets only one copy run per user: a later start forwards its command line through SingleInstance
 * and returns without opening a window. The first start configures log4net, builds the App, sets
 * up logging, the licence key and the templating JavaScript engine, shows the main window, then
 * listens for forwarded command lines before entering the message loop.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using CylarixCommon.WPF.Log;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using SimHub.Licensing;
using SimHubWPF.Properties;

[assembly: AssemblyVersion("1.0.0")]

namespace SimHubWPF
{
    /// <summary>
    /// Starts the program: one running copy per user (a later start hands its command line to the
    /// running window and ends), logging to logs\ and to the log viewer, the licence, then the main
    /// window.
    /// </summary>
    public partial class App : Application
    {
        public static string Version => typeof(App).Assembly.GetName().Version.ToString(3);

        [STAThread]
        public static void Main()
        {
            // Setting the working directory to the executable's folder makes the relative
            // logs\log.txt path resolve there, whatever folder the program was started from.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // The using block keeps the mutex for the whole run; disposing it after app.Run
            // returns releases it for the next start.
            using (var instance = new SingleInstance("SimHubWPF"))
            {
                if (!instance.IsFirst)
                {
                    instance.Forward(Environment.GetCommandLineArgs());
                    return;
                }

                ConfigureLog4net();
                var app = new App();
                app.InitializeComponent();
                ErrorManagers.ConfigureLogging();
                SimHub.Logging.Current.Info("Starting version " + Version);
                LicenseManager.SetKey(Settings.Default.License);
                SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating.Interpreter.JsEngine = new JintEngine();
                var window = new MainWindow();
                app.MainWindow = window;
                if (Settings.Default.StartMinimized)
                    window.WindowState = WindowState.Minimized;
                window.Show();
                // Listen starts only once the window exists; its callback runs on a background
                // thread, so it hands the arguments to the window's Dispatcher.
                instance.Listen(args => window.Dispatcher.InvokeAsync(() => window.ApendArgs(args)));
                app.Run();
            }
        }

        static void ConfigureLog4net()
        {
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            // With size rolling and a fixed name, log.txt grows to 10MB and then rolls, keeping up
            // to five older files.
            var file = new RollingFileAppender
            {
                File = Path.Combine("logs", "log.txt"), AppendToFile = true, RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 5, MaximumFileSize = "10MB", StaticLogFileName = true, Layout = layout
            };
            file.ActivateOptions();
            var viewer = new LogDispatcherAppender { Layout = layout };
            viewer.ActivateOptions();
            BasicConfigurator.Configure(file, viewer);
        }
    }
}
