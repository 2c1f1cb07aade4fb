/*
 * Message payload types exchanged between view models and views. Each class carries only the
 * fields a receiver needs, usually the model it concerns, and the classes with no members signal
 * an event by their type alone. ConnectionSwitchAbort derives from Exception instead of carrying
 * data.
 */
namespace TeldaVan.Core.Messages
{

    public class CloseTimeIntervalDropDown
    {
        public TeldaVan.Core.DialogModels.TimeIntervalEditorModel Model;
    }
    public class CurrentConnectionStateChanged
    {
    }
    public class ConnectionStateChanged
    {
        public TeldaVan.Core.ProjectItems.DatabaseProjectItem ProjectItem;
    }
    /// <summary>
    /// An exception type with no added members; a catcher can tell it apart only by its type.
    /// </summary>
    public class ConnectionSwitchAbort : System.Exception
    {
    }


    public class FocusSqlFilterMessage
    {
        public TeldaVan.Core.GridView.TableDataViewModelBase Model;
    }

    public class LoadWorkspaceLayout
    {
        public string LayoutFile;
        public string PredefinedLayoutName;
    }
    public class ReloadFavorites
    {
    }
    public class ReloadTimeIntervalDropDown
    {
        public TeldaVan.Core.DialogModels.TimeIntervalEditorModel Model;
    }

    public class LoadObjectViewLayout
    {
        public TeldaVan.Core.ObjectView.ObjectBrowserModel Model;
        public string LayoutData;
    }


    public class SaveWorkspaceLayout
    {
        public string LayoutFile;
    }


    /// <summary>
    /// The only payload with a constructor; it pairs the observable message list with the entry
    /// inside that list the message is about.
    /// </summary>
    public class ScrollToMessage
    {
        public System.Collections.ObjectModel.ObservableCollection<TeldaVan.Core.ContentModels.ExecutableMessageItemModel> Model;
        public TeldaVan.Core.ContentModels.ExecutableMessageItemModel Message;
        public ScrollToMessage(System.Collections.ObjectModel.ObservableCollection<TeldaVan.Core.ContentModels.ExecutableMessageItemModel> model, TeldaVan.Core.ContentModels.ExecutableMessageItemModel message)
        {
            Model = model;
            Message = message;
        }
    }

    public class AdjustMapSize
    {
        public OxyPlot.PlotModel Model;
    }

    public class WidgetDefinitionChanged
    {
        public string ItemNameLower;
    }

    public class PanePresenterSize
    {
        public TeldaVan.Core.ObjectView.PaneModelBase Model;
        /// <summary>
        /// Size is a System.Drawing.SizeF, so width and height are floats.
        /// </summary>
        public System.Drawing.SizeF Size;
    }

    public class SaveObjectViewLayout
    {
        public TeldaVan.Core.ObjectView.ObjectBrowserModel Model;
        public string LayoutData;
    }
}
