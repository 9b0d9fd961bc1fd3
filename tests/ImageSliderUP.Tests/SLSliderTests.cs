/*
 * Renders the slider page against picture folders in the test site and checks the produced HTML.
 * It covers the slider markup and script, picture order and captions, which folders are included,
 * where images link, the messages for missing or bad settings, and the notice after the trial
 * ends. Pictures get increasing creation times in the order they are written, and the page's order
 * follows that.
 */
using System;
using System.Text.RegularExpressions;
using Dorririo.SharePoint.ImageSliderUP.Settings;
using Dorririo.SharePoint.ImageSliderUP.WebPartCode;
using Xunit;

namespace Dorririo.SharePoint.ImageSliderUP.Tests
{
    public class SLSliderTests
    {
        [Fact]
        public void PageShowsTheLibrarysPicturesInCreatedOrderWithTheirCaptions()
        {
            // Zebra is written first and so is older. It is expected first even though Apple sorts
            // before it by name.
            TestSite.WritePicture("Pictures/Zebra.png", 60, 30);
            TestSite.WritePicture("Pictures/Apple.png", 60, 30);
            SLSliderSettings settings = TestSite.Settings(TestSite.ServerUrl + "/Pictures");
            settings.ShowCaption = true;
            settings.CaptionFontColor = "#FF0000";

            string html = TestSite.Render(new TestSite.SliderPage(settings));

            Assert.Contains("<div id=\"slider\" class=\"nivoSlider\">", html);
            Assert.Contains("$('#slider').nivoSlider({", html);
            Assert.Contains("/_layouts/Dorririo/ImageSliderUP/scripts/jquery.nivo.slider.pack.js", html);
            // 300 by 150 is what settings with only a list URL give.
            Assert.Contains("#wrapper .nivoSlider { width: 300px; height: 150px; }", html);
            Assert.Contains(".nivo-caption, .nivo-caption p, .nivo-caption a.nivocaption { color: #FF0000; }", html);
            // Group 1 is the escaped picture URL passed to the handler. Group 2 is the caption
            // element's id, which the title points to.
            MatchCollection images = Regex.Matches(html, "<img src=\"/_layouts/dorririo/imagesliderup/image.ashx\\?src=([^&]*)&[^\"]*\" title=\"#(Caption\\d+)\"/>");
            Assert.Equal(2, images.Count);
            // Both sides are lower-cased so that the case of the escape's hex digits does not
            // matter.
            Assert.Equal(Uri.EscapeDataString(TestSite.ServerUrl + "/Pictures/Zebra.png").ToLowerInvariant(), images[0].Groups[1].Value.ToLowerInvariant());
            Assert.Contains("Apple.png", images[1].Groups[1].Value);
            Assert.Contains(string.Format("<div id=\"{0}\" class=\"nivo-html-caption\" style=\"width: 300px;\">\r\n<b>Name:</b> <a href=\"{1}/Pictures/Zebra.png\">Zebra.png</a><br><b>Title:</b> Zebra<br><b>Uploaded by:</b> {2}\r\n</div>",
                images[0].Groups[2].Value, TestSite.ServerUrl, Environment.UserName), html);
        }
    
        /// <summary>
        /// The folder lasts for the whole run, so only the first test that needs the album pictures
        /// writes them. Writing them again would give them new creation times.
        /// </summary>
        private static string RenderAlbums(SLSliderSettings settings)
        {
            if (!System.IO.File.Exists(System.IO.Path.Combine(TestSite.Folder, "Albums/Trips/Beach.png")))
            {
                TestSite.WritePicture("Albums/Top.png", 20, 10);
                TestSite.WritePicture("Albums/Trips/Beach.png", 20, 10);
            }
            return TestSite.Render(new TestSite.SliderPage(settings));
        }

        [Fact]
        public void IncludeRuleShowsTheCurrentFolderOrAllFolders()
        {
            string root = RenderAlbums(TestSite.Settings(TestSite.ServerUrl + "/Albums"));
            // The RootFolder query in the list URL narrows the slider to the Trips subfolder.
            string trips = RenderAlbums(TestSite.Settings(TestSite.ServerUrl + "/Albums/Forms/AllItems.aspx?RootFolder=/Albums/Trips"));
            SLSliderSettings allFolders = TestSite.Settings(TestSite.ServerUrl + "/Albums");
            allFolders.IncludeRule = SLIncludeRule.IncludeAllFolders;
            string all = RenderAlbums(allFolders);

            Assert.Contains("Top.png", root);
            Assert.DoesNotContain("Beach.png", root);
            Assert.Contains("Beach.png", trips);
            Assert.DoesNotContain("Top.png", trips);
            // With all folders included, Top comes before Beach, which appears on a later line.
            Assert.Matches("Top.png.*\\n.*Beach.png", all);
        }

        [Fact]
        public void ImagesLinkToTheItemsDisplayFormOrTheirCustomUrl()
        {
            SLSliderSettings settings = TestSite.Settings(TestSite.ServerUrl + "/Albums");
            settings.LinkImageToItem = true;
            string itemLinks = RenderAlbums(settings);
            settings.ImageUrlSource = SLImageUrlSource.ImageCustomUrl;
            settings.ImageCustomUrlTemplate = "/details.aspx?name=[%Name%]";
            string customLinks = RenderAlbums(settings);
            // Tokens with inner spaces, and a field's sub-property such as the author's name, are
            // filled in as well.
            settings.ImageCustomUrlTemplate = "/details.aspx?name=[% Name %]&by=[%Author.name %]";
            string spacedLinks = RenderAlbums(settings);

            Assert.Matches("<a href=\"/Albums/Forms/DispForm.aspx\\?ID=\\d+&RootFolder=\"><img src=\"[^\"]*Top.png", itemLinks);
            Assert.Contains("<a href=\"/details.aspx?name=Top.png\"><img src=", customLinks);
            Assert.Contains(string.Format("<a href=\"/details.aspx?name=Top.png&by={0}\"><img src=", Environment.UserName), spacedLinks);
        }

        [Fact]
        public void PageShowsTheConfigMessageWithoutAListAndAnErrorForAListThatIsNotThere()
        {
            // There are three bad inputs: no list URL, a library that is not there, and text that
            // is not a URL.
            string unconfigured = TestSite.Render(new TestSite.SliderPage(new SLSliderSettings()));
            string missing = TestSite.Render(new TestSite.SliderPage(TestSite.Settings(TestSite.ServerUrl + "/Nothing")));
            string notAUrl = TestSite.Render(new TestSite.SliderPage(TestSite.Settings("<b>Pictures</b>")));

            Assert.Contains("<div id=\"slider1_ConfigMessage\">The Image Rotator is installed, but it is currently unconfigured", unconfigured);
            Assert.Contains("The library specified on web part is not recognized", missing);
            // The bad text comes back HTML-encoded inside the message.
            Assert.Contains("Invalid URL: &lt;b&gt;Pictures&lt;/b&gt;", notAUrl);
            Assert.DoesNotContain("nivoSlider", unconfigured + missing);
        }

        [Fact]
        public void ExpiredTrialShowsTheExpiryNoticeInPlaceOfTheSlider()
        {
            // 31 days back puts the start past the trial. The finally block stores a fresh start
            // so later tests see an active trial.
            TestSite.StoreTrialStart(DateTime.Now.AddDays(-31));
            try
            {
                string html = RenderAlbums(TestSite.Settings(TestSite.ServerUrl + "/Albums"));

                Assert.Contains("Dorririo Image Rotator trial period has expired (1 wfe)!", html);
                Assert.DoesNotContain("Top.png", html);
            }
            finally
            {
                TestSite.StoreTrialStart(DateTime.Now);
            }
        }
    }
}
