/*
 * Base for tool panes hosted by the main window. Subclasses supply a header and may supply an
 * image, a busy state and open, close or created hooks. Visibility raises change notification, and
 * the pane's id is looked up from the main window's tool registry.
 */
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.Utility;
using System.Collections.Generic;
using System.Linq;

namespace TeldaVan.Core.ContentModels
{
    public abstract class ToolViewModel: ViewModelBase
    {
        public abstract string HeaderText { get; }
        public virtual string Image { get { return null; } }
        public virtual void Close ()
        {
        }
        public virtual void Open()
        {
        }
        public virtual void OnCreated()
        {
        }

        public virtual bool IsBusy
        {
            get { return false; }
        }

        public string ContentId
        {
            get 
            {
                // Returns the key under which this exact instance is registered in ToolsByName,
                // compared by reference; First throws if the instance is not registered there.
                return MainWindowModel.Instance.ToolsByName.First (i => i.Value == this).Key;
            }
        }

        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                _isVisible = value;
                NotifyChanged ("IsVisible");
            }
        }

        public List<AppObject> ToolSelection = new List<AppObject>(); 
    }
}
