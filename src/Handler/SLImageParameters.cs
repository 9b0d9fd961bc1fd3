/*
 * Holds the rendering options for one image request, defaulting to a 100x100 centred JPEG on white
 * that is zoomed and only ever reduced. CreateRequestUrl writes the options into a handler URL
 * under short query names and ExtractSettings reads the same names back, so the two must change
 * together. Most options keep their defaults when missing or unparsable; a missing source path
 * throws instead.
 */
using System;
using System.Drawing;
using System.Web;
using System.Collections.Specialized;
using Microsoft.SharePoint;

namespace Dorririo.SharePoint.ImageSliderUP.Handler
{
    public class SLImageParameters
    {
        public string imagePath;
        public int widht = 100;
        public int height = 100;
        public SLVerticalAlign verticalAlign = SLVerticalAlign.Center;
        public SLHorizontalAlign horizontalAlign = SLHorizontalAlign.Center;
        public SLImageFormat imageFormat = SLImageFormat.Jpeg;
        public SLResizeMode resizeMode = SLResizeMode.Zoom;
        public SLResizeDirection resizeDirection = SLResizeDirection.Reduce;
        public Color backgroundColor = Color.White;

        public enum SLVerticalAlign
        {
            Center,
            Top,
            Bottom,
        }

        public enum SLHorizontalAlign
        {
            Center,
            Left,
            Right,
        }

        public enum SLImageFormat
        {
            Jpeg,
            Png,
            Gif,
        }

        public enum SLResizeDirection
        {
            Both,
            Grow,
            Reduce,
        }

        public enum SLResizeMode
        {
            Crop,
            Stretch,
            Zoom,
        }

        /// <summary>
        /// Enum values are written by name to match the Enum.Parse calls in ExtractSettings, and
        /// the colour is written as ARGB hex. The path is URL-encoded because it is itself a URL
        /// with its own separators.
        /// </summary>
        public static string CreateRequestUrl(SLImageParameters pars)
        {
            string baseUrl = "/_layouts/dorririo/imagesliderup/image.ashx";
            string url = baseUrl +
                "?src=" + HttpUtility.UrlEncode(pars.imagePath) +
                "&w=" + pars.widht.ToString() +
                "&h=" + pars.height.ToString() +
                "&va=" + pars.verticalAlign.ToString() +
                "&ha=" + pars.horizontalAlign.ToString() +
                "&if=" + pars.imageFormat.ToString() +
                "&rm=" + pars.resizeMode.ToString() +
                "&rd=" + pars.resizeDirection.ToString() +
                "&bc=" + pars.backgroundColor.ToXmlString();
            // The debug flag is carried over from the current request only when its value is
            // exactly "true".
            if (IsDebug())
            {
                url = url + "&debug=true";
            }
            return url;
        }

        public static SLImageParameters ExtractSettings(HttpContext context)
        {
            SLImageParameters pars = new SLImageParameters();
            // Request.Params merges the query string, form, cookies and server variables, so a
            // value may come from any of them.
            NameValueCollection parms = context.Request.Params;

            pars.imagePath = parms["src"];
            if (string.IsNullOrEmpty(pars.imagePath))
            {
                throw new ApplicationException("Image path not specified");
            }

            int parsedWidth;
            // TryParse accepts zero and negative numbers; those make the handler's Bitmap
            // constructor throw, and the handler then returns the error image.
            if (int.TryParse(parms["w"], out parsedWidth)) pars.widht = parsedWidth;
            int parsedHeight;
            if (int.TryParse(parms["h"], out parsedHeight)) pars.height = parsedHeight;
            // Enum.Parse throws on a missing or unknown name and matches case-sensitively, so each
            // option is parsed in its own try and a bad value leaves only that option at its
            // default.
            try
            {
                pars.verticalAlign = (SLVerticalAlign)Enum.Parse(typeof(SLVerticalAlign), parms["va"]);
            }
            catch { }
            try
            {
                pars.horizontalAlign = (SLHorizontalAlign)Enum.Parse(typeof(SLHorizontalAlign), parms["ha"]);
            }
            catch { }
            try
            {
                pars.imageFormat = (SLImageFormat)Enum.Parse(typeof(SLImageFormat), parms["if"]);
            }
            catch { }
            try
            {
                pars.resizeMode = (SLResizeMode)Enum.Parse(typeof(SLResizeMode), parms["rm"]);
            }
            catch { }
            try
            {
                pars.resizeDirection = (SLResizeDirection)Enum.Parse(typeof(SLResizeDirection), parms["rd"]);
            }
            catch { }

            string clr = parms["bc"];
            if (!string.IsNullOrEmpty(clr))
            {
                // Unparsable text gives Color.Empty here, whose ARGB value is zero, rather than
                // the white default.
                pars.backgroundColor = clr.ToColor();
            }

            return pars;
        }

        /// <summary>
        /// Returns false when there is no current request or reading it throws.
        /// </summary>
        public static bool IsDebug()
        {
            bool isDebug = false;
            try
            {
                if (HttpContext.Current != null
                    && HttpContext.Current.Request != null)
                {
                    string debugQuery = HttpContext.Current.Request.QueryString["debug"];
                    isDebug = !string.IsNullOrEmpty(debugQuery) && (debugQuery == "true");
                }
            }
            catch
            {
            }
            return isDebug;
        }
    }
}
