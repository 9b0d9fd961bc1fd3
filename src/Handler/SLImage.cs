/*
 * Serves an HTTP request for a SharePoint image: it loads the file named in the request, draws it
 * onto a new bitmap of the requested size with the chosen background, resize mode and alignment,
 * and writes the result in the requested format. ProcessRequest drives the flow. It parses
 * parameters, sets the content type and reads the source file, and it returns any copy cached
 * under the raw URL. Otherwise the crop, stretch or zoom helper draws the image, positioned by
 * AdjustX and AdjustY, and FinalizeResponse writes and caches the encoded bytes. Any exception
 * becomes a GIF showing the error text.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Web;
using System.IO;
using System.Drawing.Imaging;
using System.Web.Caching;
using System.Drawing.Drawing2D;
using System.Web.Management;
using Microsoft.SharePoint;

namespace Dorririo.SharePoint.ImageSliderUP.Handler
{
    class SLImage : IHttpHandler
    {
        #region IHttpHandler Members

        /// <summary>
        /// Returning false makes ASP.NET use a fresh handler instance for each request instead of
        /// sharing one.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public void ProcessRequest(HttpContext context)
        {
            try
            {
                // Parsing throws when src is missing; the catch at the end turns that, like every
                // other failure here, into an error image.
                SLImageParameters pars = SLImageParameters.ExtractSettings(context);
                SetContentType(context, pars);

                Image src = null;
                // The SPSite constructor needs an absolute URL, so src must be one; the same
                // string then locates the file through GetFile.
                using (SPSite site = new SPSite(pars.imagePath))
                using (SPWeb rootWeb = site.OpenWeb())
                {
                    SPFile f = rootWeb.GetFile(pars.imagePath);
                    if (!f.Exists)
                    {
                        throw new ApplicationException(string.Format("Image not found: {0};", pars.imagePath));
                    }
                    using (Stream strm = f.OpenBinaryStream())
                    {
                        src = Image.FromStream(strm);
                    }
                }

                // The cache is checked only after the file has been found, so a cached copy is
                // served only while the source still exists; the loaded source is then disposed
                // unused.
                if (TryRestoreFromCache(context))
                {
                    src.Dispose();
                    return;
                }

                // The source, the output bitmap and its Graphics are disposed once drawing and
                // writing finish, also when a helper throws.
                using (src)
                using (Bitmap image = new Bitmap(pars.widht, pars.height))
                using (Graphics g = Graphics.FromImage(image))
                {
                    // Fill background
                    Brush bkBrush = new SolidBrush(pars.backgroundColor);
                    // Filling first means any area the drawn image leaves uncovered shows the
                    // background colour, such as the margins from Zoom or the space around a small
                    // image under Crop.
                    g.FillRectangle(bkBrush, 0, 0, pars.widht, pars.height);
                    bkBrush.Dispose();

                    switch (pars.resizeMode)
                    {
                        case SLImageParameters.SLResizeMode.Crop:
                            CropImage(g, src, pars);
                            break;
                        case SLImageParameters.SLResizeMode.Stretch:
                            StretchImage(g, src, pars, image.Size);
                            break;
                        case SLImageParameters.SLResizeMode.Zoom:
                            ZoomImage(g, src, pars, image.Size);
                            break;
                        default:
                            // Enum.Parse in ExtractSettings accepts numeric text such as "7", so
                            // an undefined value can reach this default and produce the error
                            // image.
                            throw new ApplicationException("Unexpected resize mode");
                    }

                    FinalizeResponse(context, pars, image);
                }
            }
            catch (Exception ex)
            {
                HandleException(context, ex);
            }
        }

        /// <summary>
        /// Scales the source to fit while keeping its aspect ratio: the relatively longer side is
        /// matched to the target, subject to the resize direction, and the other side follows from
        /// the ratio. E.g. a 400x200 source in a 100x100 target has srcRate 0.5, below dstRate 1,
        /// so Reduce makes the width 100 and the height 50, drawn at (0, 25) when centred.
        /// </summary>
        private void ZoomImage(Graphics g, Image src, SLImageParameters pars, Size imageSize)
        {
            Size sz = src.Size;

            float srcRate = (float)sz.Height / sz.Width;
            float dstRate = (float)imageSize.Height / imageSize.Width;
            // A higher height-to-width ratio than the target's means the height is the limiting
            // side.
            if (srcRate > dstRate)
            {
                switch (pars.resizeDirection)
                {
                    case SLImageParameters.SLResizeDirection.Both:
                        sz.Height = imageSize.Height;
                        break;
                    case SLImageParameters.SLResizeDirection.Grow:
                        if (sz.Height < imageSize.Height)
                        {
                            sz.Height = imageSize.Height;
                        }
                        break;
                    case SLImageParameters.SLResizeDirection.Reduce:
                        if (sz.Height > imageSize.Height)
                        {
                            sz.Height = imageSize.Height;
                        }
                        break;
                    default:
                        throw new ApplicationException("Unexpected resize direction");
                }
                // The width follows the height through the ratio, and the int cast truncates; e.g.
                // height 100 with srcRate 3 gives width 33.
                sz.Width = (int)(sz.Height / srcRate);
            }
            else
            {
                switch (pars.resizeDirection)
                {
                    case SLImageParameters.SLResizeDirection.Both:
                        sz.Width = imageSize.Width;
                        break;
                    case SLImageParameters.SLResizeDirection.Grow:
                        if (sz.Width < imageSize.Width)
                        {
                            sz.Width = imageSize.Width;
                        }
                        break;
                    case SLImageParameters.SLResizeDirection.Reduce:
                        if (sz.Width > imageSize.Width)
                        {
                            sz.Width = imageSize.Width;
                        }
                        break;
                    default:
                        throw new ApplicationException("Unexpected resize direction");
                }
                // The height follows the width; e.g. width 100 with srcRate 0.75 gives height 75.
                sz.Height = (int)(sz.Width * srcRate);
            }

            Point pt = new Point(0, 0);
            pt = AdjustX(pars, pt, sz.Width);
            pt = AdjustY(pars, pt, sz.Height);

            Rectangle targetRect = new Rectangle(pt, sz);
            g.DrawImage(src, targetRect);
        }

        /// <summary>
        /// Sets each side independently, ignoring the aspect ratio. Both forces the target size,
        /// Grow only enlarges sides smaller than the target, and Reduce only shrinks sides larger
        /// than it. E.g. a 300x50 source in a 100x100 target becomes 100x50 under Reduce and
        /// 300x100 under Grow.
        /// </summary>
        private void StretchImage(Graphics g, Image src, SLImageParameters pars, Size imageSize)
        {
            Point pt = new Point(0, 0);
            Size sz = src.Size;
            switch (pars.resizeDirection)
            {
                case SLImageParameters.SLResizeDirection.Both:
                    sz = imageSize;
                    break;
                case SLImageParameters.SLResizeDirection.Grow:
                    if (sz.Width < imageSize.Width)
                    {
                        sz.Width = imageSize.Width;
                    }
                    if (sz.Height < imageSize.Height)
                    {
                        sz.Height = imageSize.Height;
                    }
                    break;
                case SLImageParameters.SLResizeDirection.Reduce:
                    if (sz.Width > imageSize.Width)
                    {
                        sz.Width = imageSize.Width;
                    }
                    if (sz.Height > imageSize.Height)
                    {
                        sz.Height = imageSize.Height;
                    }
                    break;
                default:
                    throw new ApplicationException("Unexpected resize direction");
            }

            pt = AdjustX(pars, pt, sz.Width);
            pt = AdjustY(pars, pt, sz.Height);

            Rectangle targetRect = new Rectangle(pt, sz);
            g.DrawImage(src, targetRect);
        }

        /// <summary>
        /// Draws the source without fitting it to the target, so alignment can give negative
        /// offsets and anything beyond the bitmap is cut off; e.g. a 300-wide source centred in 100
        /// starts at x = -100.
        /// </summary>
        private void CropImage(Graphics g, Image src, SLImageParameters pars)
        {
            Point pt = new Point(0, 0);
            pt = AdjustX(pars, pt, src.Width);
            pt = AdjustY(pars, pt, src.Height);

            g.DrawImageUnscaled(src, pt);
        }

        /// <summary>
        /// Sets X so that an item of the given width sits left, centred or right within pars.widht,
        /// the output width. Integer division rounds centred offsets toward zero, e.g. (100 - 75) /
        /// 2 = 12.
        /// </summary>
        private static Point AdjustX(SLImageParameters pars, Point pt, int srcWidth)
        {
            switch (pars.horizontalAlign)
            {
                case SLImageParameters.SLHorizontalAlign.Center:
                    pt.X = (pars.widht - srcWidth) / 2;
                    break;
                case SLImageParameters.SLHorizontalAlign.Left:
                    pt.X = 0;
                    break;
                case SLImageParameters.SLHorizontalAlign.Right:
                    pt.X = pars.widht - srcWidth;
                    break;
                default:
                    throw new ApplicationException("Unexpected horizontal align value");
            }
            return pt;
        }

        /// <summary>
        /// Does the vertical counterpart of AdjustX using pars.height; Bottom gives a negative Y
        /// when the item is taller than the output.
        /// </summary>
        private static Point AdjustY(SLImageParameters pars, Point pt, int srcHeight)
        {
            switch (pars.verticalAlign)
            {
                case SLImageParameters.SLVerticalAlign.Center:
                    pt.Y = (pars.height - srcHeight) / 2;
                    break;
                case SLImageParameters.SLVerticalAlign.Top:
                    pt.Y = 0;
                    break;
                case SLImageParameters.SLVerticalAlign.Bottom:
                    pt.Y = pars.height - srcHeight;
                    break;
                default:
                    throw new ApplicationException("Unexpected vertical align value");
            }
            return pt;
        }


        /// <summary>
        /// Encodes the bitmap twice, once straight to the response and once into memory, so that
        /// the bytes can be cached under the request URL. The format choice mirrors SetContentType
        /// so that the header and the body agree.
        /// </summary>
        private void FinalizeResponse(HttpContext context, SLImageParameters pars, Bitmap image)
        {
            ImageFormat format = null;
            switch (pars.imageFormat)
            {
                case SLImageParameters.SLImageFormat.Jpeg:
                    format = ImageFormat.Jpeg;
                    break;
                case SLImageParameters.SLImageFormat.Png:
                    format = ImageFormat.Png;
                    break;
                case SLImageParameters.SLImageFormat.Gif:
                    format = ImageFormat.Gif;
                    break;
                default:
                    format = ImageFormat.Jpeg;
                    break;
            }

            image.Save(context.Response.OutputStream, format);
            // Save to memory
            MemoryStream str = new MemoryStream();
            // Saving leaves the stream positioned at its end; TryRestoreFromCache seeks to the
            // start before copying.
            image.Save(str, format);
            SaveToCache(context, str);
        }

        /// <summary>
        /// Cache.Add keeps an existing entry rather than replacing it, so the first stored render
        /// for a URL is served until its absolute ten-minute expiry.
        /// </summary>
        private void SaveToCache(HttpContext context, Stream image)
        {
            if ((context != null) && (context.Cache != null))
            {
                Cache cache = context.Cache;
                cache.Add(context.Request.RawUrl, image, null, DateTime.Now.AddMinutes(10), Cache.NoSlidingExpiration, CacheItemPriority.Normal, null);
            }
        }

        /// <summary>
        /// Copies the whole cached stream to the response in 4 KB chunks and returns true, or
        /// returns false when nothing is cached for this raw URL so that the caller renders
        /// instead.
        /// </summary>
        private bool TryRestoreFromCache(HttpContext context)
        {
            bool done = false;
            Stream str = GetFromCache(context);
            if (str != null)
            {
                // Requests for the same URL share the cached stream and its position.
                lock (str)
                {
                    // Rewinding is needed because the stream sits at its end after being written
                    // and after every earlier copy.
                    str.Seek(0, SeekOrigin.Begin);
                    byte[] b = new byte[4096];
                    int read = 0;
                    while ((read = str.Read(b, 0, b.Length)) > 0)
                    {
                        context.Response.OutputStream.Write(b, 0, read);
                    }
                }
                done = true;
            }
            return done;
        }

        /// <summary>
        /// Runs before any rendering; HandleException later overrides the type with image/gif on
        /// failure. Unknown formats fall back to JPEG, as in FinalizeResponse.
        /// </summary>
        private void SetContentType(HttpContext context, SLImageParameters pars)
        {
            switch (pars.imageFormat)
            {
                case SLImageParameters.SLImageFormat.Jpeg:
                    context.Response.ContentType = "image/jpeg";
                    break;
                case SLImageParameters.SLImageFormat.Png:
                    context.Response.ContentType = "image/png";
                    break;
                case SLImageParameters.SLImageFormat.Gif:
                    context.Response.ContentType = "image/gif";
                    break;
                default:
                    context.Response.ContentType = "image/jpeg";
                    break;
            }
        }

        /// <summary>
        /// Reports a failure as a GIF of the error text written to the response instead of an HTTP
        /// error status, so the response still displays as an image.
        /// </summary>
        private static void HandleException(HttpContext context, Exception ex)
        {
            context.Response.ContentType = "image/gif";
            // Unwraps one level of TargetInvocationException so that the message comes from the
            // exception the invoked code actually threw.
            if ((ex is TargetInvocationException) && (ex.InnerException != null))
            {
                ex = ex.InnerException;
            }
            // Any failure while reading the flag leaves debug false, so only the short message is
            // shown.
            bool debug = false;
            try
            {
                if (HttpContext.Current != null
                    && HttpContext.Current.Request != null)
                {
                    // The details are shown only where the site shows error details to this client.
                    debug = !HttpContext.Current.IsCustomErrorEnabled && !string.IsNullOrEmpty(HttpContext.Current.Request.QueryString["debug"]);
                }
            }
            catch
            {
            }
            // Debug output uses ToString, which adds the type and stack trace; unlike IsDebug, any
            // non-empty debug value counts here.
            Image src = SLErrorImage.Generate(debug ? ex.ToString() : ex.Message);
            src.Save(context.Response.OutputStream, ImageFormat.Gif);
            src.Dispose();
        }

        /// <summary>
        /// The raw URL is the key, so requests whose query strings differ only in parameter order
        /// or letter case are separate entries; a non-Stream value under the key yields null.
        /// </summary>
        private Stream GetFromCache(HttpContext context)
        {
            Stream image = null;

            if ((context != null) && (context.Cache != null))
            {
                Cache cache = context.Cache;
                image = cache.Get(context.Request.RawUrl) as Stream;
            }

            return image;
        }

        #endregion
    }
}
