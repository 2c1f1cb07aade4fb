/*
 * Drives the drop-down buttons of one query condition row: opening the left button or either right
 * button fills its menu through QueryDesignTool.FillTablesMenu. Each button passes a setter that
 * writes the chosen string into the matching expression of the QueryDesignCondition in
 * DataContext. The main button opens a context menu taken from the control's resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Controls;
using TeldaVan.Core.QueryDesign;

namespace TeldaVan.QueryDesign
{
    /// <summary>
    /// Interaction logic for QueryDesignConditionControl.xaml
    /// </summary>
    public partial class QueryDesignConditionControl : UserControl
    {
        public QueryDesignConditionControl()
        {
            InitializeComponent();
        }

        private void FillTablesMenu(Button button, Action<string> setter)
        {
            var model = (QueryDesignCondition)DataContext;
            QueryDesignTool.FillTablesMenu(button, setter, model.Model);
        }


        private void leftOpened(object sender, RoutedEventArgs e)
        {
            var model = (QueryDesignCondition)DataContext;
            // The lambda captures the condition read here, so a later pick writes to that object
            // even if DataContext has changed since.
            FillTablesMenu(buttonLeft, x => model.LeftExpr = x);
        }

        private void buttonOpened(object sender, RoutedEventArgs e)
        {
            // The local is named button, so this.button is needed below to reach the control's
            // field.
            var button = (ContextMenu)Resources["buttonMenu"];
            button.PlacementTarget = this.button;
            button.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            button.IsOpen = true;
        }

        private void right1Opened(object sender, RoutedEventArgs e)
        {
            var model = (QueryDesignCondition)DataContext;
            FillTablesMenu(buttonRight1, x => model.RightExpr1 = x);
        }

        private void right2Opened(object sender, RoutedEventArgs e)
        {
            var model = (QueryDesignCondition)DataContext;
            FillTablesMenu(buttonRight2, x => model.RightExpr2 = x);
        }
    }
}
