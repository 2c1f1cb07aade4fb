/*
 * Drives the licensing flow against a test project whose dialog service answers by name: the start
 * check opens the licence dialog, whose model is captured and declined, then keys are tried and
 * licensed features are checked to stay off.
 */
using TeldaVan.Core.Diagrams;
using TeldaVan.Core.Project;
using Xunit;

namespace TeldaVan.Tests
{
    [Collection("Core")]
    public class LicensingTests
    {
        [Fact]
        public void LicenceRefusesEveryKeyAndKeepsLicensedFeaturesOff()
        {
            using (var project = new TestProject())
            {
                LicenseWindowModel shown = null;
                project.Dialog.Answers["ShowLicensingDialog"] = args => { shown = (LicenseWindowModel)args[0]; return false; };
                Licensing.AfterStartCheck();
                Assert.True(shown.TrialEnabled);

                // The keys tried include the one that the captured dialog model itself shows.
                foreach (var key in new[] { "", "AAAA-BBBB-CCCC-DDDD", shown.LicenseKey })
                    Assert.False(Licensing.EnteredLicense(key));
                Assert.False(Licensing.HasFeature("code_completion"));
                Assert.False(new DiagramViewModel().ExportImageCommand.CanExecute(null));
                Assert.False(Licensing.CheckFeature("object_browser"));
                Assert.Contains("Info", project.Dialog.Calls);
            }
        }
    }
}
