/*
 * Forwards mouse presses on the classic and modern choices to the LayoutWizardModel in
 * DataContext. The static Instance points at the most recently constructed window and is cleared
 * when a window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TeldaVan.Core.DialogModels;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for LayoutWizardWindow.xaml
    /// </summary>
    public partial class LayoutWizardWindow : MetroWindow
    {
        /// <summary>
        /// Set in the constructor and reset to null in OnClosed, so readers must check it for null
        /// before use.
        /// </summary>
        public static LayoutWizardWindow Instance;
        public LayoutWizardWindow()
        {
            InitializeComponent();
            Instance = this;
        }

        public LayoutWizardModel Model
        {
            get
            {
                return (LayoutWizardModel)DataContext;
            }

        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Instance = null;
        }

        private void classicDown(object sender, MouseButtonEventArgs e)
        {
            Model.ActivateClassic();
        }

        private void modernDown(object sender, MouseButtonEventArgs e)
        {
            Model.ActivateModern();
        }
    }
}
