/*
 * Checks the About item of the web part menu. Each case stores a trial start in the test site,
 * requests the default page, and reads the item. The test then compares the item's text, its
 * section flag and its dialog script for a running trial and an expired one.
 */
using System;
using System.IO;
using System.Web;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

namespace Dorririo.SharePoint.ImageSliderUP.Tests
{
    public class AboutMenuItemTests
    {
        private static MenuItem AboutMenuItem(DateTime trialStart)
        {
            TestSite.StoreTrialStart(trialStart);
            try
            {
                TestSite.Request("default.aspx", "", null, new MemoryStream());
                return Utilities.AboutMenuItem;
            }
            finally
            {
                // Resets the stored start to now even when the request throws, so tests that run
                // later see a fresh trial.
                TestSite.StoreTrialStart(DateTime.Now);
            }
        }

        [Fact]
        public void AboutItemOpensTheAboutPageWithTheVersionAndTheTrialText()
        {
            MenuItem item = AboutMenuItem(DateTime.Now.AddDays(-5));
            MenuItem expired = AboutMenuItem(DateTime.Now.AddDays(-32));

            Assert.Equal("About Dorririo Image Rotator", item.Text);
            Assert.True(item.BeginSection);
            // With the trial started five days ago, the text expects 25 days left. The expired
            // case needs a taller dialog, 240px against 195px.
            Assert.Contains("\"/_layouts/Dorririo/ImageSliderUP/about.aspx?v=1.0.0&t=" + HttpUtility.UrlEncode("Dorririo Image Rotator trial will expire in 25 days. To register your copy, use the product website.") + "\"", item.ClientOnClickScript);
            Assert.Contains("dialogHeight:195px;", item.ClientOnClickScript);
            Assert.Contains("about.aspx?v=1.0.0&t=" + HttpUtility.UrlEncode("Dorririo Image Rotator trial period has expired (1 wfe)!"), expired.ClientOnClickScript);
            Assert.Contains("dialogHeight:240px;", expired.ClientOnClickScript);
        }
    }
}
