/*
 * Hosts ASP.NET in the test process over a temporary folder, so the tests can run pages and the
 * picture handler without a web server. The static constructor sets the application paths once.
 * Request builds an HttpContext on a WorkerRequest that supplies headers, body and client address
 * and copies the response into the caller's stream. Render drives a page through that request and
 * returns its HTML. SliderPage and ToolPanePage place the web part on a page, the latter together
 * with its tool pane.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Dorririo.SharePoint.ImageSliderUP.Settings;
using Dorririo.SharePoint.ImageSliderUP.Licensing;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dorririo.SharePoint.ImageSliderUP.Tests
{
    /// <summary>
    /// One site folder for the test run, served in this process as ASP.NET serves the example site,
    /// at http://127.0.0.1:8080/.
    /// </summary>
    internal static class TestSite
    {
        public const string ServerUrl = "http://127.0.0.1:8080";

        /// <summary>
        /// The folder gets a new GUID-named path per run, so separate runs do not share pictures or
        /// stored properties.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "ImageSliderUP.Tests." + Guid.NewGuid().ToString("N"));

        static TestSite()
        {
            // These AppDomain values give ASP.NET's hosting code the physical and virtual
            // application paths, an application id and the runtime directory, which a real host
            // would otherwise supply.
            Directory.CreateDirectory(Folder);
            AppDomain domain = AppDomain.CurrentDomain;
            domain.SetData(".appPath", Folder + "/");
            domain.SetData(".appVPath", "/");
            domain.SetData(".appId", "ImageSliderUP.Tests");
            domain.SetData(".hostingVirtualPath", "/");
            domain.SetData(".hostingInstallDir", System.Runtime.InteropServices.RuntimeEnvironment.GetRuntimeDirectory());
        }

        /// <summary>
        /// Starts a request for the page with its query and, when form is not null, a posted form;
        /// the licence checks run anew on it.
        /// </summary>
        public static HttpContext Request(string page, string query, string form, Stream output)
        {
            SLLicensing.licenseServerDeltaLastUpdate = DateTime.MinValue;
            SLLicensing.daysLeftLastUpdate = DateTime.MinValue;
            HttpContext context = new HttpContext(new WorkerRequest(page, query, form, output));
            // Setting the ambient context lets code that reads HttpContext.Current, rather than
            // the passed context, see this request.
            HttpContext.Current = context;
            return context;
        }

        public static string Render(Page page, string query = "", string form = null)
        {
            MemoryStream output = new MemoryStream();
            // Every rendered page is requested as default.aspx, and a non-null form turns the
            // request into a POST.
            HttpContext context = Request("default.aspx", query, form, output);
            ((IHttpHandler)page).ProcessRequest(context);
            // Flushing pushes the buffered response through SendResponseFromMemory into the stream
            // before it is decoded.
            context.Response.Flush();
            return Encoding.UTF8.GetString(output.ToArray());
        }

        /// <summary>
        /// Writes a picture of the size into the site's folder, one second younger than the one before.
        /// </summary>
        public static void WritePicture(string path, int width, int height)
        {
            string file = Path.Combine(Folder, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (Bitmap bitmap = new Bitmap(width, height))
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.Blue);
                bitmap.Save(file, ImageFormat.Png);
            }
            // lastCreated starts one day back and moves on one second per picture. This keeps
            // creation order fixed even when several pictures are written within the same second.
            lastCreated = lastCreated.AddSeconds(1);
            File.SetCreationTime(file, lastCreated);
            File.SetLastWriteTime(file, lastCreated);
        }

        private static DateTime lastCreated = DateTime.Now.AddDays(-1);

        /// <summary>
        /// Stores the trial's start date in the site's property bag.
        /// </summary>
        public static void StoreTrialStart(DateTime start)
        {
            using (SPSite site = new SPSite(ServerUrl))
            using (SPWeb web = site.OpenWeb())
            {
                // The date is stored as text in the current culture's format.
                web.AllProperties["speslideruptr"] = start.ToString();
                web.Update();
            }
        }

        /// <summary>
        /// A web part page with a head, one form and the slider web part in it, as the example site has.
        /// </summary>
        public class SliderPage : Page
        {
            /// <summary>
            /// The fixed ID gives the web part's controls predictable ids, such as the
            /// slider1_ConfigMessage that the tests look for.
            /// </summary>
            public readonly SLSlider Slider = new SLSlider() { ID = "slider1" };

            /// <summary>
            /// This hides Page.Form, so ToolPanePage can add its controls into this same form.
            /// </summary>
            public new readonly HtmlForm Form = new HtmlForm();

            public SliderPage(SLSliderSettings settings)
            {
                // Settings reach the web part as their XML string, the same way a stored web part
                // would load them.
                Slider.WebPartXmlSettings = SLSliderSettings.ToXmlString(settings);
            }

            protected override void OnInit(EventArgs e)
            {
                Controls.Add(new HtmlHead());
                Controls.Add(Form);
                Form.Controls.Add(Slider);
                base.OnInit(e);
            }
        }

        /// <summary>
        /// The slider page in edit mode: its tool pane holds the parts that SLSlider.GetToolParts
        /// returns, and on Apply or OK the host applies them before the web part's PreRender.
        /// </summary>
        public class ToolPanePage : SliderPage
        {
            public ToolPart[] ToolParts;

            public ToolPanePage(SLSliderSettings settings)
                : base(settings)
            {
            }

            protected override void OnInit(EventArgs e)
            {
                base.OnInit(e);
                SPWebPartManager manager = new SPWebPartManager() { SelectedWebPart = Slider };
                // The manager goes first in the form with the slider selected, so it is in place
                // before the web part and tool parts follow it.
                Form.Controls.AddAt(0, manager);
                ToolParts = Slider.GetToolParts();
                for (int i = 0; i < ToolParts.Length; i++)
                {
                    // Fixed IDs make the posted field names predictable, such as the width field
                    // under ToolPart0 in the tool pane tests.
                    ToolParts[i].ID = "ToolPart" + i;
                    Form.Controls.Add(ToolParts[i]);
                }
            }

            protected override void OnLoad(EventArgs e)
            {
                base.OnLoad(e);
                // SharePoint builds the web parts' controls before the tool pane applies its changes.
                Slider.FindControl("slider");
            }

            protected override void OnLoadComplete(EventArgs e)
            {
                base.OnLoadComplete(e);
                // On a postback each tool part applies its posted values once load completes. The
                // slider then renders with the new settings in the same response.
                if (IsPostBack)
                {
                    foreach (ToolPart part in ToolParts)
                    {
                        part.ApplyChanges();
                    }
                }
            }
        }

        public static SLSliderSettings Settings(string listUrl)
        {
            return new SLSliderSettings() { PicturesListUrl = listUrl };
        }

        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;
            private readonly Stream output;

            public WorkerRequest(string page, string query, string form, Stream output)
                : base("/", Folder, page, query, TextWriter.Null)
            {
                this.output = output;
                // A null form means no body. Otherwise the body is the form's text encoded as
                // UTF-8.
                body = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName()
            {
                return body == null ? "GET" : "POST";
            }

            /// <summary>
            /// Content type and length are reported only for a POST, so the runtime parses the
            /// posted form. The Host header makes generated absolute URLs match ServerUrl.
            /// </summary>
            public override string GetKnownRequestHeader(int index)
            {
                if (body != null && index == HeaderContentType)
                {
                    return "application/x-www-form-urlencoded";
                }
                if (body != null && index == HeaderContentLength)
                {
                    return body.Length.ToString();
                }
                return index == HeaderHost ? "127.0.0.1:8080" : base.GetKnownRequestHeader(index);
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return body != null;
            }

            public override string GetRemoteAddress()
            {
                // This is not a loopback address, so the request counts as remote, which the
                // picture handler test relies on.
                return "192.0.2.1";
            }

            public override string GetServerName()
            {
                return "127.0.0.1";
            }

            public override int GetLocalPort()
            {
                return 8080;
            }

            public override string MapPath(string virtualPath)
            {
                // Virtual paths map straight into the test folder. The leading slash is trimmed so
                // that Path.Combine does not treat the path as rooted.
                return Path.Combine(Folder, virtualPath.TrimStart('/'));
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                // The base class was given TextWriter.Null, so the response bytes reach the
                // caller's stream only through this method.
                output.Write(data, 0, length);
            }
        }
    }
}
