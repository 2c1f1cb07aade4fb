/*
 * Hosts the ribbon main window and links it to the shared MainWindowModel. The window reacts to
 * model property changes by syncing the ribbon backstage and contextual tabs. Docking layouts are
 * loaded and saved in response to messages. On closing, the window saves the global workspace and
 * asks the model whether documents and connection may close. It also opens files that are dropped
 * onto it and forwards right mouse clicks to the context-menu dispatcher. Two flags guard against
 * re-entry: _changingWorkspace blocks nested loads and tab switching during a load, and
 * _isLoadingLayout stops saving while a layout is being read.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using TeldaVan.Core.MainWindow;
using System.ComponentModel;
using System.Windows.Threading;
using TeldaVan.Core.Interfaces;
using TeldaVan.Core.Utility;
using Unity;
using System.IO;
using Fluent;
using System.Reflection;
using Xceed.Wpf.AvalonDock.Layout.Serialization;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Messages;
using TeldaVan.Windows;

using System.CodeDom.Compiler;
namespace TeldaVan.MainWin
{
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : RibbonWindow, System.Windows.Forms.IWin32Window
	{
		/// <summary>
		/// Assigned in the constructor, so it is null until the first window is created.
		/// </summary>
		public static MainWindow Instance;
		bool _changingWorkspace;
		bool _isLoadingLayout;
		bool _licenseTested = false;

		public MainWindow()
		{
			InitializeComponent();
			this.DataContext = MainWindowModel.Instance;
			MainWindowModel.Instance.PropertyChanged += MainWindowModel_PropertyChanged;

			// The window starts with the backstage open; later changes follow
			// MainWindowModel.BackstageVisible.
			ribbon.Backstage.IsOpen = true;

			Instance = this;

			MainWindowModel.Instance.OnWindowStartup();
			CheckAutoUpdate.Run();
			Messenger.Default.Register<LoadWorkspaceLayout>(this, HandleLoadLayout);
			Messenger.Default.Register<SaveWorkspaceLayout>(this, HandleSaveLayout);
			Messenger.Default.Register<SettingsChanged>(this, HandleSettingsChanged);
			this.FontSize = (double)TeldaVan.Core.Settings.GeneralSettings.Default.FontSize;
			// rucni zavreni splash okna - nejde pustit modalni, jinak neni videt progressbar
			this.Loaded += (s, e) =>
			{
				// BeginInvoke delays closing the splash until after the Loaded event has finished.
				Dispatcher.BeginInvoke(new Action(() =>
				{
					if (SplashScreenWindow.Instance != null)
					{
						SplashScreenWindow.Instance.Close();
					}
				}));
				
			};
		}

		void HandleSettingsChanged(SettingsChanged obj)
		{
			bool needRestart = false;
			// The font size is read from settings only in the constructor, so a changed value only
			// triggers a restart notice.
			if (this.FontSize != (double)TeldaVan.Core.Settings.GeneralSettings.Default.FontSize)
			{
				needRestart = true;
			}
			if (needRestart)
			{
				Injecting.Dialog.Info("Some changes will be applied after program restart");
			}
		}

		public Xceed.Wpf.AvalonDock.DockingManager DockManager
		{
			get { return dockPanel.DockManager; }
		}

		void MainWindowModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Every model property change makes WPF re-evaluate the can-execute state of commands.
			CommandManager.InvalidateRequerySuggested();
			if (e.PropertyName == "BackstageVisible")
			{
				// The value is compared before it is set, so the ribbon is not updated when it
				// already matches the model.
				if (MainWindowModel.Instance.BackstageVisible != ribbon.Backstage.IsOpen)
				{
					ribbon.Backstage.IsOpen = MainWindowModel.Instance.BackstageVisible;
				}
			}

			if (e.PropertyName == "ActiveDocument")
			{
				// Tab switching is skipped while a workspace loads, because restoring a layout
				// changes the active document.
				if (!_changingWorkspace)
					ribbon.SwitchToContextualTab();
			}
			ribbon.FixTab();

		}

		void HandleLoadLayout(LoadWorkspaceLayout msg)
		{
			if (_changingWorkspace)
				return;
			_changingWorkspace = true;
			this.LoadWorkspace(msg);
			// The flag is cleared at ApplicationIdle, after the work the load has queued, so late
			// ActiveDocument changes still count as part of the load.
			Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
			{
				_changingWorkspace = false;
			}));
		}

		void HandleSaveLayout(SaveWorkspaceLayout obj)
		{
			SaveLayout(obj.LayoutFile);
		}

		/// <summary>
		/// Lets Windows Forms dialogs use this WPF window as their owner, through its window
		/// handle.
		/// </summary>
		IntPtr System.Windows.Forms.IWin32Window.Handle
		{
			get
			{
				var source = (HwndSource)HwndSource.FromVisual(this);
				return source.Handle;
			}
		}




		public void SaveLayout(string file)
		{
			// Saving is skipped during a load so that a half-restored layout is not written to
			// disk.
			if (_isLoadingLayout)
				return;

			var layoutSerializer = new XmlLayoutSerializer(DockManager);
			layoutSerializer.Serialize(file);
		}

		void LayoutSerializationCallback(object sender, Xceed.Wpf.AvalonDock.Layout.Serialization.LayoutSerializationCallbackEventArgs e)
		{
			// Each restored pane gets its content from the model by the content ID stored in the
			// layout.
			e.Content = MainWindowModel.Instance.DeserializeContent(e.Model.ContentId);
		}

		private void LoadWorkspace(LoadWorkspaceLayout msg)
		{
			_isLoadingLayout = true;
			try
			{
				string layoutPath = msg.LayoutFile;
				var serializer = new XmlLayoutSerializer(DockManager);
				serializer.LayoutSerializationCallback += new EventHandler<LayoutSerializationCallbackEventArgs>(LayoutSerializationCallback);

				// If the saved layout file fails to load for any reason, the embedded predefined
				// layout is tried next. If neither loads, the current layout stays as it is.
				if (layoutPath != null && File.Exists(layoutPath))
				{
					try
					{
						serializer.Deserialize(layoutPath);
						MainWindowModel.Instance.RemoveDummyFiles();
						return;
					}
					catch
					{
					}
				}

				if (msg.PredefinedLayoutName != null)
				{
					using (Stream stream = typeof(MainWindow).Assembly.GetManifestResourceStream(msg.PredefinedLayoutName))
					{
						if (stream != null)
						{
							serializer.Deserialize(stream);
							return;
						}
					}
				}
			}
			finally
			{
				// This runs even after the early returns, so the flag is always cleared.
				_isLoadingLayout = false;
			}
		}

		#region Window events

		void window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The workspace is saved before the close checks, so it is saved even when closing is
			// cancelled. Both checks always run.
			MainWindowModel.Instance.SaveGlobalWorkspace();
			// rollbackovat pending zmeny
			if (!MainWindowModel.Instance.AllowCloseDocuments())
			{
				e.Cancel = true;
			}
			if (!MainWindowModel.Instance.AllowCloseConnection())
			{
				e.Cancel = true;
			}
		}

		void window_Activated(object sender, EventArgs e)
		{
			// The license check runs once, on the first activation, and is deferred until the
			// application is idle.
			if (!_licenseTested)
			{
				_licenseTested = true;
				Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
				{
					TeldaVan.Core.Project.Licensing.AfterStartCheck();
				}));
			}

			MainWindowModel.Instance.DispatchAppActivate();
		}

		#endregion
			
		#region Drag and drop

		List<string> ExtractFiles(DragEventArgs e)
		{
			List<string> ret = new List<string>();

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var files = (string[])e.Data.GetData(DataFormats.FileDrop);

				foreach (var file in files)
				{
					string ext = Path.GetExtension(file);
					// Path.GetExtension returns null for a null path. The lowercase form is what
					// AllowedExtension is checked against.
					ext = ext ?? "";
					ext = ext.ToLower();
					if (MainWindowModel.Instance.AllowedExtension(ext))
					{
						ret.Add(file);
					}
				}
			}

			return ret;
		}

		void mainWindow_Drop(object sender, DragEventArgs e)
		{
			var rows = ExtractFiles(e);
			foreach (var file in rows)
			{
				MainWindowModel.Instance.OpenFile(file);
			}
		}

		void mainWindow_DragOver(object sender, DragEventArgs e)
		{
			var rows = ExtractFiles(e);
			// The drop is accepted as a copy only if at least one dragged file has an allowed
			// extension.
			if (rows.Count > 0)
			{
				e.Effects = DragDropEffects.Copy;
			}
			else
			{
				e.Effects = DragDropEffects.None;
			}
		}
					
		#endregion

		#region Mouse events

		void mouseRightDown(object sender, MouseButtonEventArgs e)
		{
			ContextMenuActionDispatcher.RightDown();
		}

		void mouseRightUp(object sender, MouseButtonEventArgs e)
		{
			ContextMenuActionDispatcher.RightUp();
		}

		#endregion
	}
}
