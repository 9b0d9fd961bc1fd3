/*
 * Runs the register command with an arbitrary key and checks that it fails with -1 and its error
 * text. It also checks that no licence key is stored in the farm properties and that the licence
 * check afterwards still gives a negative result.
 */
using System.Collections.Specialized;
using Dorririo.SharePoint.ImageSliderUP.Licensing;
using Dorririo.SharePoint.ImageSliderUP.stsadm;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Dorririo.SharePoint.ImageSliderUP.Tests
{
    public class SLRegisterTests
    {
        [Fact]
        public void RegisterRefusesAKeyAndStoresNothingThatTheLicenceCheckReads()
        {
            // The farm's property bag lives in the test site's folder.
            Assert.NotNull(TestSite.Folder);
            StringDictionary keyValues = new StringDictionary();
            keyValues["key"] = "ANY-KEY";
            string output;

            int result = new SLRegister().Run("registerimagesliderup", keyValues, out output);

            Assert.Equal(-1, result);
            Assert.Equal("Operation completed with errors", output);
            Assert.Null(SPWebService.ContentService.Properties[SLLicensing.licenseKeyProp]);
            // Marking the last update as MinValue makes LicenseAndWfeDelta compute its result now
            // rather than reuse one from an earlier test.
            SLLicensing.licenseServerDeltaLastUpdate = System.DateTime.MinValue;
            Assert.True(SLLicensing.LicenseAndWfeDelta() < 0);
        }
    }
}
