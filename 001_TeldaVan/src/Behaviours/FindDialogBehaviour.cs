/*
 * Binds the Find, Search and Replace commands of a control to a find/replace window for an
 * AvalonEdit editor. Find and Replace open the same window on tab 0 or tab 1, pin it to the
 * editor's top-right corner, focus that tab's search box and highlight matches through the shared
 * FindReplaceModel. Search runs the model's find-next without showing the window.
 */
namespace TeldaVan.Behaviours
{
    using System.Windows;
    using System.Windows.Input;
    using ICSharpCode.AvalonEdit;
    using TeldaVan.Controls;
    using TeldaVan.Core.Editors;
    using System.Windows.Controls;
    using TeldaVan.Windows;

    public static class FindDialogBehaviour {
    	public static void InitializeFindBehaviour(Control form, TextEditor editor, ITextMarkerService markerService)
        {
            form.CommandBindings.Add(new CommandBinding(ApplicationCommands.Find,
            	delegate(object s, ExecutedRoutedEventArgs e) 
            	{ 
            		ShowAsFind(editor, markerService); 
            	}
            ));
            
			form.CommandBindings.Add(new CommandBinding(NavigationCommands.Search,
				delegate(object s, ExecutedRoutedEventArgs e)
				{
					FindNext(editor, markerService);
				}
		    ));
		    
            form.CommandBindings.Add(new CommandBinding(ApplicationCommands.Replace,
            	delegate(object s, ExecutedRoutedEventArgs e) 
            	{ 
            		ShowAsReplace(editor, markerService); 
            	}
            ));
        }
        
		/// <summary>
		/// markerService is passed in but not used here; find-next works on the editor alone.
		/// </summary>
		static void FindNext(TextEditor editor, ITextMarkerService markerService)
		{
            FindReplaceModel model = FindReplaceModel.Instance;
            model.FindNext(editor);
		}
        
		static void ShowFindWindow(int tabIndex, TextEditor editor, ITextMarkerService markerService)
		{
			FindReplaceWindow w = FindReplaceWindow.GetInstance(editor, markerService);
			w.tabMain.SelectedIndex = tabIndex;
			w.Show();
			w.Activate();
			
			var fe = (FrameworkElement)editor;
			// The window's left edge is placed at the editor width minus the window width; for
			// example, an 800-wide editor and a 300-wide window give x 500 in editor coordinates,
			// which are then converted to screen coordinates.
			var p = fe.PointToScreen(new Point((int)(fe.ActualWidth - w.Width), 0));
			w.Left = p.X;
			w.Top = p.Y;
			
			if (tabIndex == 0) {
				w.txtFind.Focus();
				w.txtFind.SelectAll();
			}
			if (tabIndex == 1) {
				w.txtFind2.Focus();
				w.txtFind2.SelectAll();
			}
			
			var model = FindReplaceModel.Instance;
			// Highlighting runs after the window is shown and its search box focused.
			model.HiglightSearchedText();
		}

		static void ShowAsFind(TextEditor editor, ITextMarkerService markerService)
		{
			ShowFindWindow(0, editor, markerService);
		}
        
		public static void ShowAsReplace(TextEditor editor, ITextMarkerService markerService)
		{
			ShowFindWindow(1, editor, markerService);
		}
    }
}
