/*
 * Answers size queries sent over the MVVM Light default messenger. A PanePresenterSize message
 * whose model is the pane this control presents gets the control's current rendered width and
 * height written into it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TeldaVan.Core.ObjectView;
using System.Drawing;
using TeldaVan.Diagrams;
using QuikGraph;
using QuikGraph.Predicates;
using TeldaVan.Core.Diagrams;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Messages;
using GalaSoft.MvvmLight;

namespace TeldaVan.ObjectView
{
    /// <summary>
    /// Interaction logic for PanePresenterControl.xaml
    /// </summary>
    public partial class PanePresenterControl : UserControl
    {
        public PanePresenterControl()
        {
            InitializeComponent();
            Messenger.Default.Register<PanePresenterSize>(this, HandleGetSize);
        }

        private void HandleGetSize(PanePresenterSize obj)
        {
            // Without a PaneHolderModel DataContext, the message is left untouched.
            var model = this.DataContext as PaneHolderModel;
            if(model!=null)
            {
                // Only the presenter showing the requested pane fills in the size.
                if(obj.Model==model.Pane)
                {
                    // ActualWidth and ActualHeight are zero before layout, so a query made before
                    // the first layout pass gets a zero size.
                    obj.Size = new System.Drawing.SizeF((float)this.ActualWidth, (float)this.ActualHeight);
                }

            }
        }
    }
}
