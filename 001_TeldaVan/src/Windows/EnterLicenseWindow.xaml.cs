/*
 * Accepts a license key and closes with DialogResult true when Licensing accepts the key, or when
 * no key is entered and the model allows trial use. Cancel closes with false.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Project;
using static TeldaVan.Core.Utility.Injecting;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for EnterLicenseWindow.xaml
    /// </summary>
    public partial class EnterLicenseWindow : MetroWindow
    {
        public EnterLicenseWindow()
        {
            InitializeComponent();
        }

        public LicenseWindowModel Model
        {
            get
            {
                return (LicenseWindowModel)DataContext;
            }
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // A blank key either prompts for one or continues in trial mode, depending on
            // TrialEnabled; the return keeps a blank key from reaching Licensing.
            if (String.IsNullOrWhiteSpace(Model.LicenseKey))
            {
                if (!Model.TrialEnabled)
                {
                    Dialog.Info("Please enter license key");
                }
                else
                {
                    DialogResult = true;

                    Close();
                }
                return;
            }

            // When Licensing rejects the key the window stays open, so the user can try again.
            if (Licensing.EnteredLicense(Model.LicenseKey))
            {
                DialogResult = true;

                Close();
            }
            
        }

		private void Button_Click_1(object sender, RoutedEventArgs e)
		{
            DialogResult = false;
            Close();
		}

		private void Button_Click_2(object sender, RoutedEventArgs e)
		{
            Process.Start("http://www.shop.example/#/buy");
		}
	}
}
