/*
 * Tracks which half of a master/detail view has focus: the two focus handlers set the view model's
 * IsDetailActive flag to false for the master side and to true for the detail side.
 */
using TeldaVan.Core;
using TeldaVan.Core.ContentModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Interaction logic for MasterDetailControl.xaml
    /// </summary>
    public partial class MasterDetailControl : UserControl
    {
        public MasterDetailControl()
        {
            InitializeComponent();
        }

        public MasterDetailViewModel Model
        {
            // Null when DataContext is not a MasterDetailViewModel; both focus handlers assume it
            // is one.
            get { return DataContext as MasterDetailViewModel; }
        }

        private void master_Focused(object sender, EventArgs e)
        {
            Model.IsDetailActive = false;
        }

        private void detail_Focused(object sender, EventArgs e)
        {
            Model.IsDetailActive = true;
        }
    }
}
