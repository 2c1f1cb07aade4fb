/*
 * Starts the WPF application and handles application-wide events for data grids. The constructor
 * shows the splash window; OnStartup then sets up logging, shared XAML resources, the dialog
 * service, message handlers, command-line startup targets, Razor scripting and core loading, and
 * finally starts the package upgrade task. Command-line results are stored on the shared
 * MainWindowModel instance for the main window to act on later. Unhandled dispatcher exceptions
 * are marked handled so the application keeps running, and most are logged and shown. The grid
 * cell handlers open editors on the first click or keystroke.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;

using System.CodeDom.Compiler;
using System.Windows.Threading;
using log4net;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using System.IO;
using TeldaVan.Core.Utility;
using TeldaVan.Core.Interfaces;
using Unity;

using TeldaVan.Core;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Messages;
using TeldaVan.Windows;
using DbShell.Core;
using TeldaVan.Behaviours;
using System.Diagnostics;
using System.Reflection;
using DbShell.Core.RazorModels;
using DbShell.Common;
using TeldaVan.Core.Project;
using TeldaVan.Core.Diagrams;
using TeldaVan.QueryDesign;
using GalaSoft.MvvmLight.Messaging;


namespace TeldaVan
{
	public partial class App : System.Windows.Application
	{
		private static readonly log4net.ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public App()
		{
			// The splash window opens before OnStartup runs, and the main window closes it once
			// that window has loaded.
			var splashScreen = new SplashScreenWindow();
			splashScreen.Show();
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			ConfigureLog();
			Fluent.Ribbon.Localization.Culture = System.Globalization.CultureInfo.InvariantCulture;
			this.Resources.Add("mainWindow", MainWindowModel.Instance);
			// The can-execute test always returns false, so anything bound to this resource stays
			// disabled.
			this.Resources.Add("nullCommand", new RelayCommand(p => { }, p => false));
			Injecting.Container.RegisterType<IDialogService, DialogService>();
			DataGridCopyBehaviour.Initialize();
			// Query-design tables are placed and joined also before the first designer view exists.
			Messenger.Default.Register<PlaceQueryDesignTablesMessage>(typeof(LayoutEngine), LayoutEngine.HandlePlaceTables);
			Messenger.Default.Register<QueryDesignPlaceReferencesMessage>(typeof(LayoutEngine), LayoutEngine.HandlePlaceReferences);

			this.DispatcherUnhandledException += App_DispatcherUnhandledException;
			ParseArgs(e.Args);
			// This runs after ParseArgs, so a first argument ending in .dbm replaces any project
			// set by a --project flag.
			if (e.Args.Length > 0 && Path.GetExtension(e.Args[0]).ToLower() == ".dbm")
			{
				// open command-line opened project
				MainWindowModel.Instance.OpenProjectOnStartup = e.Args[0];
			}
			RazorScripting.InitializeContext += TeldaVanScripting.InitializeContext;
			RazorScripting.InitializeTemplate += TeldaVanScripting.InitializeRazorTemplate;
			RazorScripting.Initialize(typeof(TeldaVanRazorTemplate<>));
			TeldaVanKeywordsProvider.Initialize();

			CoreLoader.Load();

			var pkg = PackageManager.Instance;
			pkg.StartUpgradeTask();
		}

		static void ConfigureLog()
		{
			// The log goes to TeldaVan\TeldaVan.log under the user's local application data
			// folder.
			var appender = new log4net.Appender.FileAppender
			{
				File = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TeldaVan", "TeldaVan.log"),
				Layout = new log4net.Layout.PatternLayout("%date %-5level %logger - %message%newline%exception")
			};
			// log4net applies the File and Layout settings only when ActivateOptions is called, so
			// this must come before the appender is registered.
			appender.ActivateOptions();
			log4net.Config.BasicConfigurator.Configure(appender);
		}

		/// <summary>
		/// A "--name" argument sets the state, and the next argument becomes the value for that
		/// name; state is cleared after each argument. For example, "--database Sales" sets
		/// OpenDatabaseOnStartup to "Sales". Unknown names match no branch, so their values are
		/// ignored.
		/// </summary>
		void ParseArgs(string[] args)
		{
			string state = null;
			foreach (string arg in args)
			{
				if (state == "project")
				{
					MainWindowModel.Instance.OpenProjectOnStartup = arg;
				}
				if (state == "connection")
				{
					MainWindowModel.Instance.OpenConnectionOnStartup = arg;
				}
				if (state == "database")
				{
					MainWindowModel.Instance.OpenDatabaseOnStartup = arg;
				}
				if (state == "linkedServer")
				{
					MainWindowModel.Instance.OpenLinkedServerOnStartup = arg;
				}
				state = null;
				if (arg.StartsWith("--"))
				{
					state = arg.Substring(2);
				}
			}
		}

		void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			// The exception is marked handled before any filtering, so no exception reaching this
			// handler closes the application. Win32 errors, connection-switch aborts and the known
			// data grid column error are dropped without logging.
			e.Handled = true;
			if (e.Exception is Win32Exception)
				return;
			if (e.Exception is Core.Messages.ConnectionSwitchAbort)
				return;
			if (e.Exception.StackTrace != null && e.Exception.StackTrace.Contains("System.Windows.Controls.DataGridCellsPanel.get_HasCorrectRealizedColumns()"))
				// It is within stack trace, suppressed
				return;
			_log.Error("Unhandled exception", e.Exception);
			Injecting.Dialog.ShowError(e.Exception);
		}

		// otevreni editoru na prvni click v bunce
		private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			DataGridCell cell = sender as DataGridCell;
			GridColumnFastEdit(cell, e);
		}

		private void DataGridCell_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			DataGridCell cell = sender as DataGridCell;
			GridColumnFastEdit(cell, e);
		}

		private static void GridColumnFastEdit(DataGridCell cell, RoutedEventArgs e)
		{
			// Cells that are already editing or are read-only keep the default mouse and keyboard
			// behaviour.
			if (cell == null || cell.IsEditing || cell.IsReadOnly)
				return;
			DataGrid dataGrid = FindVisualParent<DataGrid>(cell);
			if (dataGrid == null)
				return;

			if (!cell.IsFocused)
			{
				cell.Focus();
			}
			if (cell.Content is CheckBox)
			{
				// With cell selection the cell is selected; with full-row selection the containing
				// row is selected instead.
				if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
				{
					if (!cell.IsSelected)
						cell.IsSelected = true;
				}
				else
				{
					DataGridRow row = FindVisualParent<DataGridRow>(cell);
					if (row != null && !row.IsSelected)
					{
						row.IsSelected = true;
					}
				}
			}
			else
			{
				ComboBox cmb = cell.Content as ComboBox;
				if (cmb != null)
				{
					dataGrid.BeginEdit(e);

					// The empty delegate, run at Background priority, lets queued higher-priority
					// work such as layout after BeginEdit finish before the drop-down is opened.
					cell.Dispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));

					cmb.IsDropDownOpen = true;
				}
			}
		}

		/// <summary>
		/// The search includes the element itself and stops with null at the root or at a parent
		/// that is not a UIElement.
		/// </summary>
		private static T FindVisualParent<T>(UIElement element) where T : UIElement
		{
			UIElement parent = element;
			while (parent != null)
			{
				T correctlyTyped = parent as T;
				if (correctlyTyped != null)
				{
					return correctlyTyped;
				}

				parent = VisualTreeHelper.GetParent(parent) as UIElement;
			}

			return null;
		}

	}
}
