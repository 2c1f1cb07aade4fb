using System.Linq;
using TeldaVan.Core.Project;
using TeldaVan.Core.ProjectItems;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.ContentModels
{
    public enum DocumentConnectionMode
    {
        MultipleConnection,
        // Bound to the connection it was opened on; the switch dialog leaves it alone.
        SingleConnection
    }

    public abstract class DocumentViewModel : ViewModelBase
    {
        public bool IsModified { get; private set; }

        public virtual string HeaderText => null;

        public virtual string Image => null;

        private bool _isActive;
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                NotifyChanged("IsActive");
            }
        }

        public void Modify()
        {
            IsModified = true;
            NotifyChanged("IsModified");
            NotifyChanged("HeaderText");
        }

        public void Unmodify()
        {
            IsModified = false;
            NotifyChanged("IsModified");
            NotifyChanged("HeaderText");
        }

        // Called after the save prompt whatever the answer. IsModified stays until a save succeeds,
        // so a cancelled close or a failed save asks again on the next close or at exit.
        public void AllowDiscardChanges()
        {
        }

        public virtual bool SaveToFile() => true;

        // Asks whether to save the changes; false when the user cancels or the save fails.
        public bool ConfirmSaveChanges()
        {
            bool? result = Injecting.Dialog.ConfirmWithCancel("Save changes of file " + HeaderText + "?");
            return result == false || (result == true && SaveToFile());
        }

        public virtual string GetCloseConnectionWarning() => null;

        public virtual void Open()
        {
        }

        public virtual void Close()
        {
        }

        public virtual DocumentConnectionMode ConnectionMode => DocumentConnectionMode.MultipleConnection;

        private DatabaseProjectItem _relatedConnection;
        public DatabaseProjectItem RelatedConnection
        {
            get { return _relatedConnection; }
            set
            {
                _relatedConnection = value;
                NotifyChanged("ConnectionText");
            }
        }

        public string ConnectionText => (RelatedConnection ?? DatabaseConnection.CurrentItem)?.UserFriendlyName;

        public void MarkConnectionSwitched() => NotifyChanged("ConnectionText");

        public virtual void HandleConnectionSwitch()
        {
        }

        public virtual void HandleStructureChanged()
        {
        }

        public string ContentId => GetContentKey(true);

        public virtual string GetContentKey(bool includeConnection) => null;

        protected string CreateContentKey(bool includeConnection, params string[] parts)
        {
            // Only a bound connection counts: a key that followed the current connection would change under saved workspaces and layouts.
            var conn = includeConnection ? new[] { RelatedConnection?.Name ?? "" } : new string[0];
            return string.Join("|", conn.Concat(parts));
        }
    }
}
