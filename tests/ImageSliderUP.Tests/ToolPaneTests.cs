using System.Text.RegularExpressions;
using System.Web;
using Dorririo.SharePoint.ImageSliderUP.Settings;
using Dorririo.SharePoint.ImageSliderUP.WebPartCode;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace Dorririo.SharePoint.ImageSliderUP.Tests
{
    public class ToolPaneTests
    {
        [Fact]
        public void ApplyStoresThePostedSettingsAndRendersTheSliderWithThemInTheSameResponse()
        {
            TestSite.WritePicture("Applied/One.png", 20, 10);
            string edit = TestSite.Render(new TestSite.ToolPanePage(new SLSliderSettings()));
            string listUrlField = Regex.Match(edit, "name=\"ListUrlFieldName\" value=\"([^\"]+)\"").Groups[1].Value;
            string effectField = Regex.Match(edit, "Effect</span>.*?<select name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value;
            string showCaptionField = Regex.Match(edit, "name=\"([^\"]+)\"[^>]*/><label[^>]*>Show caption").Groups[1].Value;
            string form = string.Format("__EVENTTARGET=&ListUrlFieldName={0}&{0}={1}&ToolPart0%24DorririoWidth=400&ToolPart0%24DorririoHeight=200&{2}=fade&{3}=on&MSOTlPn_Button=apply&MSOTlPn_SelectedWpId=slider1",
                HttpUtility.UrlEncode(listUrlField), HttpUtility.UrlEncode(TestSite.ServerUrl + "/Applied"), HttpUtility.UrlEncode(effectField), HttpUtility.UrlEncode(showCaptionField));
            TestSite.ToolPanePage page = new TestSite.ToolPanePage(new SLSliderSettings());

            string applied = TestSite.Render(page, "", form);
            SLSlider reloaded = new SLSlider() { WebPartXmlSettings = page.Slider.WebPartXmlSettings };

            Assert.Contains("#wrapper .nivoSlider { width: 400px; height: 200px; }", applied);
            Assert.Contains("effect: 'fade'", applied);
            Assert.Contains("One.png&w=400&h=200", applied);
            Assert.Contains("class=\"nivo-html-caption\"", applied);
            Assert.Equal(TestSite.ServerUrl + "/Applied", reloaded.SliderSettings.PicturesListUrl);
            Assert.Equal(400, reloaded.SliderSettings.Width);
            Assert.Equal(200, reloaded.SliderSettings.ImageParameters.height);
            Assert.Equal(SLSliderEffects.fade, reloaded.SliderSettings.Effect);
            Assert.True(reloaded.SliderSettings.ShowCaption);
        }

        [Fact]
        public void UnlicensedToolPaneShowsTheTrialDaysLeftAndTheRegistrationPart()
        {
            TestSite.StoreTrialStart(System.DateTime.Now.AddDays(-10));
            try
            {
                TestSite.ToolPanePage page = new TestSite.ToolPanePage(new SLSliderSettings());
                string edit = TestSite.Render(page);

                Assert.IsType<SLSliderToolPart>(page.ToolParts[0]);
                Assert.IsType<RegistrationToolPart>(page.ToolParts[1]);
                Assert.IsType<WebPartToolPart>(page.ToolParts[2]);
                Assert.IsType<CustomPropertyToolPart>(page.ToolParts[3]);
                Assert.Contains("Dorririo Image Rotator trial will expire in 20 days.", edit);
                Assert.Contains("<p><b>Dorririo Image Rotator Registration</b>", edit);
            }
            finally
            {
                TestSite.StoreTrialStart(System.DateTime.Now);
            }
        }
    }
}
