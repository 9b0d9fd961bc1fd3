/*
 * Renders a message as black text on a white bitmap sized to fit the text wrapped at 350 pixels,
 * so that an error can be returned as an image.
 */
using System.Drawing;

namespace Dorririo.SharePoint.ImageSliderUP.Handler
{
    internal static class SLErrorImage
    {
        public static Image Generate(string message)
        {
            Font font = SystemFonts.DefaultFont;

            // A throwaway 1x1 bitmap supplies a Graphics object only to measure the text, because
            // the real bitmap's size depends on that measurement.
            Bitmap dummyImage = new Bitmap(1, 1);
            Graphics dummyGraph = Graphics.FromImage(dummyImage);

            SizeF strSize = dummyGraph.MeasureString(message, font, 350);
            dummyGraph.Dispose();
            dummyImage.Dispose();

            // The two extra pixels each way keep the truncated float size from clipping the text;
            // e.g. a measured 120.7 x 13.4 gives a 122 x 15 bitmap.
            Bitmap image = new Bitmap((int)strSize.Width + 2, (int)strSize.Height + 2);

            Graphics g = Graphics.FromImage(image);
            SolidBrush bk = new SolidBrush(Color.White);
            SolidBrush tx = new SolidBrush(Color.Black);
            g.FillRectangle(bk, 0, 0, strSize.Width + 2, strSize.Height + 2);
            g.DrawString(message, font, tx, RectangleF.FromLTRB(0, 0, strSize.Width, strSize.Height));
            g.Dispose();
            bk.Dispose();
            tx.Dispose();

            // The caller owns the returned image and must dispose it.
            return image;
        }
    }
}
