/*
 * Drives the web part's tool pane. It renders the pane in edit mode, rebuilds from that HTML the
 * fields a browser would post, changes some of them and posts them with a pane button to a fresh
 * page. The tests then check the response rendered in that same request and the settings stored in
 * the web part's XML. They cover a second round-trip, a comma-decimal culture, a blank width, and
 * the trial and registration parts shown while unlicensed.
 */
using System.Collections.Generic;
using System.Linq;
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
        /// <summary>
        /// The fields that a browser posts for the rendered form: a radio button only when checked,
        /// a check box's "on", a select's selected option.
        /// </summary>
        private static Dictionary<string, string> FormFields(string html)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, "<input ([^>]*)>"))
            {
                string attributes = input.Groups[1].Value;
                string type = Regex.Match(attributes, "type=\"([^\"]*)\"").Groups[1].Value;
                // Hidden and text inputs always pass through. When two fields share a name, the
                // later one replaces the earlier one in the dictionary.
                if ((type != "radio" && type != "checkbox") || attributes.Contains("checked=\"checked\""))
                {
                    Match value = Regex.Match(attributes, "value=\"([^\"]*)\"");
                    fields[Regex.Match(attributes, "name=\"([^\"]*)\"").Groups[1].Value] = value.Success ? HttpUtility.HtmlDecode(value.Groups[1].Value) : "on";
                }
            }
            foreach (Match textArea in Regex.Matches(html, "<textarea name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            {
                fields[textArea.Groups[1].Value] = HttpUtility.HtmlDecode(textArea.Groups[2].Value);
            }
            foreach (Match select in Regex.Matches(html, "<select name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // If no option is marked selected, the field is posted as an empty string.
                fields[select.Groups[1].Value] = Regex.Match(select.Groups[2].Value, "<option selected=\"selected\" value=\"([^\"]*)\"").Groups[1].Value;
            }
            return fields;
        }

        private static string Post(Dictionary<string, string> fields, string button)
        {
            // The tool pane reads which button was pressed from this field, and these tests use
            // apply.
            fields["MSOTlPn_Button"] = button;
            // Keys and values are URL-encoded to match the form content type that the worker
            // request reports.
            return string.Join("&", fields.Select(field => HttpUtility.UrlEncode(field.Key) + "=" + HttpUtility.UrlEncode(field.Value)));
        }

        [Fact]
        public void ApplyStoresThePostedSettingsAndRendersTheSliderWithThemInTheSameResponseAndItsFormPostsBack()
        {
            TestSite.WritePicture("Applied/One.png", 20, 10);
            string edit = TestSite.Render(new TestSite.ToolPanePage(new SLSliderSettings()));
            Dictionary<string, string> form = FormFields(edit);
            // ListUrlFieldName holds the name of the list URL input, not the URL itself.
            form[form["ListUrlFieldName"]] = TestSite.ServerUrl + "/Applied";
            form["ToolPart0$DorririoWidth"] = "400";
            form["ToolPart0$DorririoHeight"] = "200";
            // Field names that are not fixed are found through the label text rendered beside
            // them.
            form[Regex.Match(edit, "Effect</span>.*?<select name=\"([^\"]+)\"", RegexOptions.Singleline).Groups[1].Value] = "fade";
            form[Regex.Match(edit, "name=\"([^\"]+)\"[^>]*/><label[^>]*>Show caption").Groups[1].Value] = "on";
            // Group 1 is the radio's name and group 2 its value. Group 3 is present only when the
            // radio is checked.
            const string customUrlRadio = "<input [^>]*name=\"([^\"]+)\" value=\"([^\"]+)\"( checked=\"checked\")? /><label[^>]*>Use the custom URL";
            Match customUrl = Regex.Match(edit, customUrlRadio);
            form[customUrl.Groups[1].Value] = customUrl.Groups[2].Value;
            // Posting to a new page with empty settings shows that the values come from the form
            // and not from the page.
            TestSite.ToolPanePage page = new TestSite.ToolPanePage(new SLSliderSettings());

            string applied = TestSite.Render(page, "", Post(form, "apply"));
            // A new web part loaded from the stored XML shows what was persisted.
            SLSlider reloaded = new SLSlider() { WebPartXmlSettings = page.Slider.WebPartXmlSettings };
            TestSite.ToolPanePage second = new TestSite.ToolPanePage(reloaded.SliderSettings);
            // Posting the applied page's own form again checks that the settings survive a second
            // apply unchanged.
            string appliedAgain = TestSite.Render(second, "", Post(FormFields(applied), "apply"));
            SLSlider reloadedAgain = new SLSlider() { WebPartXmlSettings = second.Slider.WebPartXmlSettings };

            Assert.Contains("#wrapper .nivoSlider { width: 400px; height: 200px; }", applied);
            Assert.Contains("effect: 'fade'", applied);
            Assert.Contains("One.png&w=400&h=200", applied);
            Assert.Contains("class=\"nivo-html-caption\"", applied);
            Assert.Equal(TestSite.ServerUrl + "/Applied", reloaded.SliderSettings.PicturesListUrl);
            Assert.Equal(400, reloaded.SliderSettings.Width);
            Assert.Equal(200, reloaded.SliderSettings.ImageParameters.height);
            Assert.Equal(SLSliderEffects.fade, reloaded.SliderSettings.Effect);
            Assert.True(reloaded.SliderSettings.ShowCaption);
            Assert.Equal(SLImageUrlSource.ImageCustomUrl, reloaded.SliderSettings.ImageUrlSource);
            Assert.True(Regex.Match(applied, customUrlRadio).Groups[3].Success);
            Assert.Contains("One.png&w=400&h=200", appliedAgain);
            Assert.True(Regex.Match(appliedAgain, customUrlRadio).Groups[3].Success);
            Assert.Equal(SLImageUrlSource.ImageCustomUrl, reloadedAgain.SliderSettings.ImageUrlSource);
        }

        [Fact]
        public void CaptionOpacityIsShownAndStoredWithADotUnderACommaCulture()
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            // German culture formats decimals with a comma, so this checks that opacity is written
            // and parsed with a dot.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                string edit = TestSite.Render(new TestSite.ToolPanePage(new SLSliderSettings() { CaptionOpacity = 0.50m }));
                Dictionary<string, string> form = FormFields(edit);
                // The opacity select is found as the one whose first option has value 0 and text
                // 0%.
                form[Regex.Match(edit, "<select name=\"([^\"]+)\"[^>]*>\\s*<option[^>]*value=\"0\">0%").Groups[1].Value] = "0.3";
                TestSite.ToolPanePage page = new TestSite.ToolPanePage(new SLSliderSettings());
                TestSite.Render(page, "", Post(form, "apply"));

                Assert.Contains("<option selected=\"selected\" value=\"0.5\">50%</option>", edit);
                Assert.Equal(0.3m, page.Slider.SliderSettings.CaptionOpacity);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ABlankWidthFailsApplyAndChangesNoSetting()
        {
            string edit = TestSite.Render(new TestSite.ToolPanePage(new SLSliderSettings()));
            Dictionary<string, string> form = FormFields(edit);
            // A valid list URL is posted along with the blank width, so the check shows that the
            // URL was not stored either.
            form[form["ListUrlFieldName"]] = TestSite.ServerUrl + "/Applied";
            form["ToolPart0$DorririoWidth"] = "";
            TestSite.ToolPanePage page = new TestSite.ToolPanePage(new SLSliderSettings());

            Assert.ThrowsAny<System.Exception>(() => TestSite.Render(page, "", Post(form, "apply")));
            Assert.True(string.IsNullOrEmpty(page.Slider.SliderSettings.PicturesListUrl));
        }

        [Fact]
        public void UnlicensedToolPaneShowsTheTrialDaysLeftAndTheRegistrationPart()
        {
            // The trial started ten days ago, and the expected text says 20 days remain, so the
            // trial lasts 30 days.
            TestSite.StoreTrialStart(System.DateTime.Now.AddDays(-10));
            try
            {
                TestSite.ToolPanePage page = new TestSite.ToolPanePage(new SLSliderSettings());
                string edit = TestSite.Render(page);

                // The slider's own part comes first, then registration while unlicensed, then the
                // standard web part and custom property parts.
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
