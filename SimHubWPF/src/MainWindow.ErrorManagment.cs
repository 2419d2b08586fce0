/*
 * Routes process-wide failures into the SimHub log. ConfigureLogging must run after
 * Application.Current exists: it raises the log4net root level to Trace when advanced logging is
 * on, then attaches the three handlers. Dispatcher exceptions are marked handled so the UI keeps
 * running, unhandled domain exceptions are logged as fatal, and first-chance exceptions, raised
 * even for exceptions that are later caught, are logged only with advanced logging and after
 * filtering out known noisy sources. Each call to ConfigureLogging subscribes again, so calling it
 * twice would log every event twice.
 */
using CefSharp;
using GameReaderCommon;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using log4net.Util.TypeConverters;
using MahApps.Metro.Controls;
using Logger = SimHub.Logging;
using WelraLix;
using WoteverCommon;
using SimHubWPF.Properties;
using System.Runtime.ExceptionServices;

namespace SimHubWPF

{
	public static class ErrorManagers
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception exception = e.ExceptionObject as Exception;
			// ThreadAbortException and non-Exception objects are skipped and nothing else happens
			// here; the handler only logs.
			if (exception != null && !(exception is ThreadAbortException))
			{
				Logger.Current.Fatal("Unhandled exception :" + exception.ToString());
			}
		}

		public static void CurrentDomain_FirstChanceException(object sender, FirstChanceExceptionEventArgs e)
		{
			if (Settings.Default.AdvancedLogging)
			{
				// The filter drops exceptions from the hardware monitor library, a Base64 decode
				// failing directly in Convert.FromBase64String, listed native DLL and driver
				// messages, certain resource names, XML serializer messages and a socket error
				// code.
				if (e.Exception.Source != "OpenHardwareMonitorLib" && e.Exception.StackTrace != "   at System.Convert.FromBase64String(String s)" &&
					!e.Exception.Message.Contains("atiadlxx.dll") && !e.Exception.Message.Contains("ftd2xx.dll") &&
					!e.Exception.Message.Contains("atiadlxy.dll") && !e.Exception.Message.Contains("OpenHardwareMonitorLib.sys") && !e.Exception.Message.Contains(" 'Controls' ") && !e.Exception.Message.Contains(" 'Custom' ") &&
					!e.Exception.Message.Contains(" 'custom' ") && !e.Exception.Message.Contains("XmlSeriali") && !e.Exception.ToString().Contains("System.Net.Sockets.SocketException(0x80004005)"))
				{
					string filename = string.Empty;
					FileNotFoundException FileNotFound = e.Exception as FileNotFoundException;
					if(FileNotFound != null)
					{
						// FileNotFoundException messages may omit the path, so the file name is
						// appended after a space.
						filename = " " + FileNotFound.FileName;
					}

					Logger.Current.Error("First chance exception error " + e.Exception.ToString()+ filename);
				}
			}
		}

		public static void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// Marking it handled stops WPF from terminating the application after a UI-thread
			// exception.
			e.Handled = true;
			Logger.Current.Error("Unhandled dispatcher error" + e.Exception.ToString());
		}
		public static void ConfigureLogging()
		{
			// After raising the root level, RaiseConfigurationChanged tells log4net listeners
			// about the change.
			if (Settings.Default.AdvancedLogging)
			{
				((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = log4net.Core.Level.Trace;
				((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).RaiseConfigurationChanged(EventArgs.Empty);
			}

			Application.Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;

#pragma warning disable CS0618
			AppDomain.CurrentDomain.FirstChanceException += CurrentDomain_FirstChanceException;
#pragma warning restore CS0618
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
		}

	}
}
