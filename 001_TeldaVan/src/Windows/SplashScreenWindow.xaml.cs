/*
 * Splash window that exposes itself through the static Instance as soon as it is constructed. It
 * fills two text blocks with the version string and the current license's product title.
 */
using static TeldaVan.Core.Project.Licensing;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Windows
{
    /// <summary>
    /// Interaction logic for SplashScreenWindow.xaml
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        public static SplashScreenWindow Instance;

        public SplashScreenWindow()
        {
            Instance = this;
            InitializeComponent();
            // Must follow InitializeComponent, which creates the text blocks it writes to.
            SetVersionAndLicenseText();
        }

        private void SetVersionAndLicenseText()
        {
            VersionTextBlock.Text = Core.VersionInfo.Version;
            LicenseTextBlock.Text = CurrentInfo.ProductTitle;
        }
    }
}
