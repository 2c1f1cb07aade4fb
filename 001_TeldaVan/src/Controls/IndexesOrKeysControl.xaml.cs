/*
 * User control whose grid resizes its columns each time a global app object selection message is
 * broadcast.
 */
using System.Windows.Controls;
using TeldaVan.Core.AppObjects;
using TeldaVan.Core.Utility;
using GalaSoft.MvvmLight.Messaging;

namespace TeldaVan.Controls
{
    public partial class IndexesOrKeysControl : UserControl
    {
        public IndexesOrKeysControl()
        {
            // Set before InitializeComponent so that XAML lookups of this key during loading can
            // already find the control.
            this.Resources["ThisColumnsControl"] = this;
            InitializeComponent();
            Messenger.Default.Register<SetGlobalAppObjectSelectionMessage>(this, ResizeColumns);
        }
        private void ResizeColumns(SetGlobalAppObjectSelectionMessage obj)
        {
            grid.AdjustColumnSizes();
        }

    }
}
