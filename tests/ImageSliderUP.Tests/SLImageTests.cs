/*
 * Runs the picture handler in process on queries that name a picture written into the test site,
 * and checks what comes back. Serve collects the raw response bytes and content type, and Request
 * decodes those bytes into a Bitmap for size and pixel checks.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;
using Dorririo.SharePoint.ImageSliderUP.Handler;
using Xunit;

namespace Dorririo.SharePoint.ImageSliderUP.Tests
{
    public class SLImageTests
    {
        /// <summary>
        /// Builds a request for the handler page and lets the handler write into it, then flushes
        /// so every buffered byte reaches the stream before it is read.
        /// </summary>
        private static byte[] Serve(string query, out string contentType)
        {
            MemoryStream output = new MemoryStream();
            HttpContext context = TestSite.Request("_layouts/dorririo/imagesliderup/image.ashx", query, null, output);
            new SLImage().ProcessRequest(context);
            context.Response.Flush();
            contentType = context.Response.ContentType;
            return output.ToArray();
        }

        private static Bitmap Request(string query, out string contentType)
        {
            return new Bitmap(new MemoryStream(Serve(query, out contentType)));
        }

        [Fact]
        public void ImageHandlerZoomsThePictureIntoTheAskedSizeAndFormat()
        {
            TestSite.WritePicture("Resized/Wide.png", 400, 100);
            string contentType;

            // The query asks for a 100 by 50 PNG with an opaque red background, which the FFFF0000
            // value gives.
            using (Bitmap image = Request("src=" + HttpUtility.UrlEncode(TestSite.ServerUrl + "/Resized/Wide.png") + "&w=100&h=50&if=Png&bc=FFFF0000", out contentType))
            {
                Assert.Equal("image/png", contentType);
                Assert.Equal(new Size(100, 50), image.Size);
                // 400x100 zoomed to 100x25, centred on the red background.
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(50, 5).ToArgb());
                Assert.Equal(Color.Blue.ToArgb(), image.GetPixel(50, 25).ToArgb());
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(50, 45).ToArgb());
            }
        }

        [Fact]
        public void ImageHandlerServesACachedPictureWholeToConcurrentRequests()
        {
            TestSite.WritePicture("Resized/Tall.png", 100, 400);
            string contentType;
            // The asked size is larger than the source, and the query is served once and then 500
            // times at once, so every concurrent response must match the first byte for byte.
            string query = "src=" + HttpUtility.UrlEncode(TestSite.ServerUrl + "/Resized/Tall.png") + "&w=1500&h=1500";
            byte[] first = Serve(query, out contentType);
            byte[][] served = new byte[500][];

            System.Threading.Tasks.Parallel.For(0, served.Length, i => served[i] = Serve(query, out contentType));

            Assert.All(served, bytes => Assert.Equal(first, bytes));
        }

        [Fact]
        public void ImageHandlerAnswersAMissingPictureWithAnErrorGifThatADebugQueryDoesNotWiden()
        {
            string contentType;
            // No picture was written under this name, so the handler takes its error path.
            string query = "src=" + HttpUtility.UrlEncode(TestSite.ServerUrl + "/Resized/None.png") + "&w=100&h=50";

            using (Bitmap image = Request(query, out contentType))
            using (Bitmap debug = Request(query + "&debug=true", out contentType))
            {
                Assert.Equal("image/gif", contentType);
                Assert.Equal(System.Drawing.Imaging.ImageFormat.Gif.Guid, image.RawFormat.Guid);
                // The image is wider than the asked 100, so the error image is not fitted to the
                // query's size.
                Assert.True(image.Width > 100);
                // The test site's client is remote, and the site shows error details to local clients only.
                Assert.Equal(image.Size, debug.Size);
            }
        }
    }
}
