/*
 * Code-behind for the game list panel, reading its state from the MainModel in DataContext. Clicks
 * on games raise ChangeGame for the hosting window. In edit mode those clicks are swallowed and
 * the list becomes a drag source that reorders SupportedGames. The automatic setup flow may first
 * ask to restart elevated, then runs the game's install manager and shows the result both as a
 * dialog and in the "not configured" banner that SetGameStatus drives. UpdateGameStatus and the
 * game configuration window re-read that status, and closing the window also raises
 * ApplyGameSettings.
 */
using GameReaderCommon;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SimHub.Plugins;
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Logger = SimHub.Logging;
using WoteverCommon;
using WoteverCommon.Extensions;
using SimHubWPF.Properties;
using WelraLix;
using SimHub.Plugins.Styles;

namespace SimHubWPF
{
	public partial class GameList : UserControl
	{
		public GameList()
		{
			this.InitializeComponent();
			DataContextChanged += GameList_DataContextChanged;
		}

		/// <summary>
		/// Set only through DataContextChanged, so it stays null until the control's DataContext is
		/// a MainModel; every handler below dereferences it.
		/// </summary>
		MainModel Model;

		private void GameList_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Model = DataContext as MainModel;
		}

		public event EventHandler<SimHub.Plugins.SupportedGameManager> ChangeGame;
		public event EventHandler<SimHub.Plugins.SupportedGameManager> ApplyGameSettings;

		/// <summary>
		/// Game changes are only requested outside edit mode and only for a game other than the
		/// current one, comparing by Name.
		/// </summary>
		private void ActivateGame_Click(object sender, RoutedEventArgs e)
		{
			if (!Model.IsGameEditMode)
			{
				if (Model.CurrentGame.Name != ((sender as FrameworkElement).DataContext as SimHub.Plugins.SupportedGameManager).Name)
				{
					ChangeGame?.Invoke(this, (sender as FrameworkElement).DataContext as SimHub.Plugins.SupportedGameManager);
				}
				else
				{
					// Clicking the already active game marks the routed event handled so it goes
					// no further.
					e.Handled = true;
				}
			}
		}

		private void btnOpenInstructions_click(object sender, RoutedEventArgs e)
		{
			try
			{
				// FileInfo resolves a relative HelpPath against the current directory; any
				// failure, such as a null path or no registered viewer, is silently ignored.
				Process.Start(new FileInfo(Model.CurrentGame.CurrentReader.HelpPath).FullName);
				
			}
			catch { }
		}

		/// <summary>
		/// Only NotConfigured shows the warning banner, with the game name formatted into the
		/// localized message; every other status hides it.
		/// </summary>
		public void SetGameStatus(GameInstallStatus status, string gameName)
		{
			if (status == GameInstallStatus.NotConfigured)
			{
				bNotConfigured.Visibility = Visibility.Visible;
				lblNotconfiguredMessage.Content = string.Format(SLoc.GetValue("GameList_TelemetryNotConfiguredWarnMessage"), gameName);
			}
			else
			{
				bNotConfigured.Visibility = Visibility.Collapsed;
			}
		}

		private void StartGame_Click(object sender, RoutedEventArgs e)
		{
			Model.CurrentGame.Launcher.Launch();
		}

		private async void btnAutomaticSetup_click(object sender, RoutedEventArgs e)
		{
			MahApps.Metro.Controls.MetroWindow w = Window.GetWindow(this) as MahApps.Metro.Controls.MetroWindow;
			// Elevation is only requested when not already elevated and no debugger is attached.
			if (!ElevatedRightsManager.IsElevated() && !Debugger.IsAttached)
			{
				// Declining leaves the method before any configuration is attempted; accepting
				// saves plugin settings and the RunAsAdmin flag first so they are in place when
				// the process restarts elevated.
				var r = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(w, SLoc.GetValue("AdministratorPrivilegesTitle"), SLoc.GetValue("GameList_AutomaticSetup_AdministratorPrivilegesMessage"), MahApps.Metro.Controls.Dialogs.MessageDialogStyle.AffirmativeAndNegative);
				if (r == MahApps.Metro.Controls.Dialogs.MessageDialogResult.Affirmative)
				{
					SimHub.Plugins.Configuration.SaveSettings();

					SimHubWPF.Properties.Settings.Default.RunAsAdmin = true;
					SimHubWPF.Properties.Settings.Default.Save();

					try
					{
						ElevatedRightsManager.Elevate();
					}
					catch (Exception ex)
					{
						// A failed elevation is only logged, and configuration still runs below in
						// the current process.
						SimHub.Logging.Current.Warn(ex.ToString());
					}

				}
				else
				{
					return;
				}
			}

			try
			{
				// Errors here are logged and not rethrown, so the status below is read whether or
				// not ConfigureGame succeeded.
				Model.CurrentGame.Instance.InstallManager.ConfigureGame();
			}
			catch (Exception ex)
			{
				SimHub.Logging.Current.Error(ex);
			}

			// The dialog shown and the banner both follow this fresh status rather than the
			// outcome of ConfigureGame itself.
			GameInstallStatus newStatus = Model.CurrentGame.Instance.InstallManager.GetInstallStatus();
			if (newStatus == GameInstallStatus.Configured)
			{
				var r = await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(w, SLoc.GetValue("GameList_AutomaticSetup_ConfigurationSuccessfulTitle"), string.Format(SLoc.GetValue("GameList_AutomaticSetup_ConfigurationSuccessfulMessage"), new object[] { Model.CurrentGame.Name }));
				
			}
			else
			{
				await MahApps.Metro.Controls.Dialogs.DialogManager.ShowMessageAsync(w, SLoc.GetValue("GameList_AutomaticSetup_ConfigurationFailedTitle"), SLoc.GetValue("GameList_AutomaticSetup_ConfigurationFailedMessage"));
			}

			SetGameStatus(newStatus, Model.CurrentGame.Name);
		}

		/// <summary>
		/// When the game manager has no install manager the game is shown as NotSupported;
		/// otherwise Steam paths are refreshed and the install manager is replaced with a new one
		/// from the current reader before the status is read, and any exception also yields
		/// NotSupported.
		/// </summary>
		public void UpdateGameStatus(SimHub.Plugins.SupportedGameManager game, IGameManager GameManager)
		{
			if (GameManager.InstallManager != null)
			{

				try
				{
					SimHub.Plugins.Configuration.RefreshSteamPaths();
					GameManager.InstallManager = game.CurrentReader.GetInstallManager();
					Logger.Current.Info("Checking configuration status for " + GameManager.GameName());
					GameInstallStatus status = GameManager.InstallManager.GetInstallStatus();
					SetGameStatus(status, game.Name);
					Logger.Current.Info("Configuration status for " + GameManager.GameName() + ": " + status.ToString());
				}
				catch (Exception ex)
				{
					Logger.Current.Error(ex.ToString());
					SetGameStatus(GameInstallStatus.NotSupported, game.Name);
				}

			}
			else
			{
				SetGameStatus(GameInstallStatus.NotSupported, game.Name);
			}
		}

		/// <summary>
		/// Toggles edit mode and keeps the drag source in step with it, so dragging is only
		/// possible while editing.
		/// </summary>
		private void hideGameMenuItem_Click(object sender, RoutedEventArgs e)
		{
			Model.IsGameEditMode = !Model.IsGameEditMode;
			GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(gamelistItemsControl, Model.IsGameEditMode);
		}

		/// <summary>
		/// The drag source hands over the dragged game itself; it takes the place of the game it is
		/// dropped on in SupportedGames, the saved order (shown as is in edit mode).
		/// </summary>
		private void ItemsControl_Drop(object sender, DragEventArgs e)
		{
			var dropped = e.Data.GetData(typeof(SimHub.Plugins.SupportedGameManager)) as SimHub.Plugins.SupportedGameManager;
			var target = (e.OriginalSource as FrameworkElement)?.DataContext as SimHub.Plugins.SupportedGameManager;
			if (dropped != null && target != null && dropped != target)
			{
				// Move shifts the items between the two positions: dragging A onto C in [A, B, C,
				// D] moves index 0 to 2 and gives [B, C, A, D].
				Model.SupportedGames.Move(Model.SupportedGames.IndexOf(dropped), Model.SupportedGames.IndexOf(target));
			}
		}

		/// <summary>
		/// In edit mode a click is handled at the preview stage, so game activation below never
		/// sees it.
		/// </summary>
		private void previewGameClick(object sender, MouseButtonEventArgs e)
		{
			if (Model.IsGameEditMode)
			{
				e.Handled = true;
			}
		}

		private void btnStopReorganize(object sender, RoutedEventArgs e)
		{
			Model.IsGameEditMode = false;
			GongSolutions.Wpf.DragDrop.DragDrop.SetIsDragSource(gamelistItemsControl, Model.IsGameEditMode);
		}

		private void btnConfigureGames_Click(object sender, RoutedEventArgs e)
		{
			SimHub.Plugins.SupportedGameManager Game = Model.CurrentGame;
			SimHubWPF.Controls.GameConfigurationManager gameSettings = new SimHubWPF.Controls.GameConfigurationManager(Game);
			// The callback runs when the child window closes: it stores the launcher settings,
			// refreshes the banner through UpdateGameStatus and then lets listeners apply the new
			// settings.
			SimHub.Plugins.OutputPlugins.GraphicalDash.DashboardEditor.ShowChildWindow(Application.Current.MainWindow as SimHubWPF.MainWindow, (MahApps.Metro.SimpleChildWindow.ChildWindow)gameSettings, (CancelEventArgs cea) =>
			{
				Game.GameSettings.LauncherSetting = Game.Launcher.GetSettings();
				UpdateGameStatus(Model.CurrentGame, Model.PluginManager.GameManager);
				ApplyGameSettings?.Invoke(this, Model.CurrentGame);
			});
		}

		private void btnReorganizeAlpha(object sender, RoutedEventArgs e)
		{
			// Sorts SupportedGames in place by game name, which also changes the saved order.
			Model.SupportedGames.SortObservable(i => i.Name);
		}
	}
}
