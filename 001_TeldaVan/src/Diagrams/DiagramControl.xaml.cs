/*
 * Hosts a diagram's tables as a graph inside a zoom box, and keeps the graph and its
 * DiagramViewModel DataContext in step. Messenger requests to render, relayout or place tables are
 * broadcast, so each handler acts only when the message names this control's own diagram. Mouse
 * handlers change table selection, the context menu is rebuilt from the selected tables, and drops
 * add tables that share the diagram's connection. A change of DataContext closes the old model
 * before opening the new one. DiagramGraphLayout copies vertex positions into each table's Left
 * and Top and reads them back when loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using GraphSharp.Controls;
using TeldaVan.Controls;
using System.Windows;
using TeldaVan.Core.AppObjects;
using System.Windows.Controls;
using WPFExtensions.Controls;
using System.ComponentModel;
using System.Windows.Input;
using QuikGraph;
using QuikGraph.Algorithms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TeldaVan.Core.Diagrams;
using System.Windows.Markup;
using TeldaVan.Core.Utility;
using TeldaVan.Core.MainWindow;
using TeldaVan.Core.ContentModels;
using System.Windows.Threading;

namespace TeldaVan.Diagrams
{
    /// <summary>
    /// Interaction logic for DiagramControl.xaml
    /// </summary>
    public partial class DiagramControl : UserControl
    {
        /// <summary>
        /// The model currently subscribed to; kept so that its PropertyChanged handler can be
        /// removed and Close called when DataContext is replaced.
        /// </summary>
        DiagramViewModel _bindedModel; 

        public DiagramControl()
        {
            InitializeComponent();
            // Highlight and unhighlight both go to one handler, which recomputes the flag on every
            // table rather than only the one that changed.
            GraphElementBehaviour.AddHighlightHandler(graphLayout,GraphLayoutHighlightChanged);
            GraphElementBehaviour.AddUnhighlightHandler(graphLayout, GraphLayoutHighlightChanged);
            // Messages reach every registered control, whichever diagram they concern, so each
            // handler compares the message's diagram with DataContext by reference.
            Messenger.Default.Register<RenderDiagramMessage>(this, RenderDiagram);
            Messenger.Default.Register<RelayoutDiagramMessage>(this, RelayoutDiagram);
            Messenger.Default.Register<PlaceDiagramTablesMessage>(this, InvokePlaceTables);
        }

        void InvokePlaceTables(PlaceDiagramTablesMessage obj)
        {
            // Deferred to ApplicationIdle so the relayout runs after pending layout and render
            // work has been processed; the handler itself returns at once.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(()=>PlaceTables(obj)));
        }

        void PlaceTables(PlaceDiagramTablesMessage obj)
        {
            if (obj.Diagram != this.DataContext)
            {
                return;
            }
            this.graphLayout.CallRelayout();
        }

        
        /// <summary>
        /// Same check and relayout as PlaceTables, but run at once instead of being queued on the
        /// dispatcher.
        /// </summary>
        void RelayoutDiagram(RelayoutDiagramMessage obj)
        {
            if (obj.Diagram != (DiagramViewModel)this.DataContext)
            {
                return;
            }
            this.graphLayout.CallRelayout();                        
        }

        void GraphLayoutHighlightChanged(object sender, RoutedEventArgs e)
        {
            var model = (DiagramViewModel)this.DataContext;
            foreach(var tbl in model.Tables)
            {
                // A table counts as highlighted when the layout reports it either fully or
                // semi-highlighted.
                tbl.IsHighlighted = this.graphLayout.IsSemiHighlightedVertex(tbl) || this.graphLayout.IsHighlightedVertex(tbl);
            }
        }

        void RenderDiagram(RenderDiagramMessage obj)
        {
            if (obj.Diagram != this.DataContext)
            {
                return;
            }
            
            var control = graphLayout;
            var savedTransform = control.LayoutTransform;
            // A control not laid out yet has no size, and RenderTargetBitmap rejects a zero size, so
            // no picture is made.
            if (control.ActualWidth < 1 || control.ActualHeight < 1)
                return;

            // The zoom transform is removed so the picture has the graph at its unscaled size; it
            // is put back after rendering.
            control.LayoutTransform = null;
            Size savedSize = new Size(control.ActualWidth, control.ActualHeight);
            
            // Measure and arrange the surface
            control.Measure(savedSize);
            control.Arrange(new Rect(savedSize));

            // At 96 DPI one pixel equals one device-independent unit, so the size is the actual
            // size truncated: 800.7 by 600.2 gives an 800 by 600 bitmap.
            var bitmap = new RenderTargetBitmap( (int)savedSize.Width, (int)savedSize.Height, 96d, 96d, PixelFormats.Default);


            // Render draws over what the bitmap already holds, so a white rectangle drawn first
            // makes transparent parts of the graph come out white.
            var vv = new DrawingVisual();
            using (var ctx = vv.RenderOpen())
            {
                ctx.DrawRectangle(System.Windows.Media.Brushes.White, new Pen(System.Windows.Media.Brushes.White,0),new Rect(0, 0, savedSize.Width, savedSize.Height));
            }
            bitmap.Render(vv);
            obj.Bitmap = bitmap;

            // The graph is drawn over the white background in the same bitmap object already
            // handed to the message.
            bitmap.Render(control);

            control.LayoutTransform = savedTransform;           

            // A move of 0.1 and back again, leaving the view's net offset unchanged.
            zoomBox.DragDelta(0, 0.1);
            zoomBox.DragDelta(0, -0.1);

            return;            
        }
                
        /// <summary>
        /// Depth-first: each child is yielded before its own descendants, lazily as the caller
        /// iterates; a null root yields nothing.
        /// </summary>
        public IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }


        /// <summary>
        /// The sender's DataContext must be a DiagramTable. More than one branch can run when
        /// several buttons are down.
        /// </summary>
        private void tableMouseDown(object sender, MouseButtonEventArgs e)
        {           
            var cnt =(System.Windows.Controls.Control) sender;
            var tbl =(DiagramTable) cnt.DataContext;            
            if (e.RightButton == MouseButtonState.Pressed)
            {
                // Right-clicking an already selected table keeps the whole selection, so the
                // context menu covers every selected table; otherwise only this table ends up
                // selected.
                if (!tbl.IsSelected)
                {
                    tbl.Parent.ClearSelectedItems();
                    tbl.IsSelected = true;
                }
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Ctrl or Alt toggles this table alone; a plain left click makes it the only
                // selected table.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) || Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt))
                {
                    tbl.IsSelected = !tbl.IsSelected;
                }
                else
                {
                    tbl.Parent.ClearSelectedItems();
                    tbl.IsSelected = true;
                }
            }
            if (e.MiddleButton == MouseButtonState.Pressed)
            {           
                // A middle click removes the table from the diagram.
                tbl.Parent.RemoveTables(new[] { tbl });
            }            

        }

        private void menuOpening(object sender, ContextMenuEventArgs e)
        {
            var control = (ContextMenu)this.Resources["DiagramPopupMenu"];            
            // Items after the separator are removed on every opening so entries from the previous
            // selection do not pile up.
            control.Items.DeleteMenuItemsAfterSeparator();
            var diagram = (DiagramViewModel)this.DataContext;
            var mb = new MenuBuilder();
            TableAppObject appObj;
            foreach (var tbl in diagram.SelectedItems)
            {
                appObj = tbl.AppObject;
                // Selected tables without an app object contribute no menu entries.
                if (appObj != null)
                {
                    mb.AddObject(appObj);
                }
            }
            mb.GetMenuItems(control.Items);
        }

        private void diagramMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var model = (DiagramViewModel)this.DataContext;
                // A left click on the diagram clears the selection only when no Ctrl, Shift or Alt
                // key is held.
                if (!System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)
                && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl)
                && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift)
                && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift)
                && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.LeftAlt)
                && !System.Windows.Input.Keyboard.IsKeyDown(System.Windows.Input.Key.RightAlt))
                {
                    model.ClearSelectedItemsCommand.Execute(null);
                }
            }            
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property.Name == "DataContext")
            {
                // The old model is detached and closed before the new one is opened, so at most
                // one model is open per control.
                if (_bindedModel != null)
                {
                    _bindedModel.PropertyChanged -= _bindedModel_PropertyChanged;
                    _bindedModel.Close();
                }
                _bindedModel  = (DiagramViewModel)this.DataContext;
                if(_bindedModel != null)
                {
                    _bindedModel.PropertyChanged += _bindedModel_PropertyChanged;
                    _bindedModel.Open();

                    if(_bindedModel.IsActive)
                    {
                        // Focus is queued until the application is idle rather than set during the
                        // DataContext change.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,new Action(()=>
                            {
                                this.fakeButton.Focus();
                            }));
                    }
                }
            }
        }

        void _bindedModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == "IsActive" && _bindedModel != null && _bindedModel.IsActive)
            {
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() =>
                {
                    // Checked when the queued action runs, not when it is queued, so focus is not
                    // taken if another document became active in between.
                    if (MainWindowModel.Instance.ActiveDocument == _bindedModel)
                    {
                        this.fakeButton.Focus();
                    }
                }));
            }
        }

        private void tableDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var cnt = (System.Windows.Controls.Control)sender;            
            var tbl = (DiagramTable)cnt.DataContext;
            // Tables without an app object ignore double clicks.
            if (tbl.AppObject != null)
            {
                tbl.AppObject.DefaultAction();                
            }
        }

        private void zoomBoxLoaded(object sender, RoutedEventArgs e)
        {
           zoomBox.TaregtCanvas = this.graphLayout;
        }

        /// <summary>
        /// Reads the "ArrayOfAppObjects" data, keeps only tables on the same connection as the
        /// bound model, and returns an empty array when that format is absent. Example: a table on
        /// connection A, a non-table object and a table on connection B, with the model on A, give
        /// just the first table.
        /// </summary>
        TableAppObject[] ExtractTables(IDataObject obj)
        {
            var arr = (AppObject[])obj.GetData("ArrayOfAppObjects");
            if (arr == null)
            {
                return new TableAppObject[0];
            }
            var result = new List<TableAppObject>();
            TableAppObject tbl;
            foreach (var item in arr)
            {
                tbl = item as TableAppObject;
                if(tbl != null && tbl.IsOnSameConnection(_bindedModel))
                {
                    result.Add(tbl);
                }
            }
            return result.ToArray();
        }

        private void diagram_dragEnter(object sender, DragEventArgs e)
        {
            // Copy is offered only when at least one dropped object would be accepted.
            if (ExtractTables(e.Data).Length > 0)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void diagram_dragOver(object sender, DragEventArgs e)
        {
            // Same test as on drag enter, so the offered effect stays the same while the drag
            // moves over the control.
            if (ExtractTables(e.Data).Length > 0)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void diagram_drop(object sender, DragEventArgs e)
        {
            if (_bindedModel == null)
            {
                return;
            }
            // Position is taken relative to graphLayout so the tables land at matching graph
            // coordinates.
            var point=e.GetPosition(graphLayout);
            _bindedModel.AddTables(ExtractTables(e.Data),point);
            e.Handled = true;
        }
    }

    public class DiagramGraphLayout : GraphLayout<DiagramTable, DiagramReference, DiagramGraph>
    {
        protected override void RaiseVertexPositionChanged(object model, Point position)
        {            
            base.RaiseVertexPositionChanged(model, position);
            // After each move, the relative positions are copied into each table's Left and Top,
            // which is what RaiseLoadPositions reads back later.
            var relativePos = this.GetRelativePositions();
            foreach (var pos in relativePos)
            {
                pos.Key.Left = pos.Value.X;
                pos.Key.Top = pos.Value.Y;
            }                   
        }

        protected override void RaiseLoadPositions()
        {
            var model = this.DataContext as DiagramViewModel;
            if (model == null)
            {
                return;
            }
            // Writing through the indexer means a table repeated in Tables replaces its earlier
            // entry instead of throwing.
            var dict=new Dictionary<DiagramTable,Point>();
            foreach (var tbl in model.Tables)
            {
                dict[tbl] = new Point(tbl.Left, tbl.Top);
            }
            this.LoadPositions(dict);
        }

        public void CallRelayout()
        {
            // The base-class flag is set only for the length of this Relayout call.
            _setPositionEnabled = true;            
            this.Relayout();
            _setPositionEnabled = false;
        }
    }

    public class DiagramZoomControl : ZoomControl
    {
        public DiagramViewModel Model
        {
            get
            {
                return (DiagramViewModel)this.DataContext;
            }
        }

        public DiagramZoomControl()
        {
            // Without AllowDrop the drag overrides below would not be called.
            this.AllowDrop = true;
        }

        /// <summary>
        /// Like the control's own filter, only tables on the diagram's connection are accepted.
        /// </summary>
        TableAppObject[] ExtractTables(IDataObject obj)
        {
            var arr = (AppObject[])obj.GetData("ArrayOfAppObjects");
            if (arr == null)
            {
                return new TableAppObject[0];
            }
            var result = new List<TableAppObject>();
            foreach (var item in arr)
            {
                if (item is TableAppObject && ((TableAppObject)item).IsOnSameConnection(Model))
                {
                    result.Add((TableAppObject)item);                    
                }
            }
            return result.ToArray();
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);
            // Uses the same acceptance test as OnDragEnter.
            if (ExtractTables(e.Data).Length > 0)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Drop point is taken relative to the zoomed content, the graph layout, so tables land at
        /// the matching graph coordinates.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);           
            Model.AddTables(ExtractTables(e.Data),e.GetPosition((IInputElement)Content));
            e.Handled = true;
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            if (ExtractTables(e.Data).Length > 0)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }
    }
}
