using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Microsoft.SharePoint;

using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace FlashWebpart.Example
{
    /// <summary>
    /// Does SharePoint's part for a FlashRotator on a page: builds the site from a file, sets the request,
    /// applies properties, connects a provider, shows the tool pane and renders the part.
    /// Mono's System.Web cannot render a WebPart or bind CreateEditorParts directly: both go through reflection.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            string site = null, field = null;
            bool https = false, edit = false;
            List<string> assignments = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                // "--site" and "--field" consume the next argument; given as the last argument
                // they read past the end and throw IndexOutOfRangeException.
                if (args[i] == "--site") site = args[++i];
                else if (args[i] == "--https") https = true;
                else if (args[i] == "--field") field = args[++i];
                else if (args[i] == "--edit") edit = true;
                else assignments.Add(args[i]);
            }
            // Without a site file there is nothing to host, so print the usage and exit with code
            // 2.
            if (site == null)
            {
                Console.Error.WriteLine("usage: FlashWebpart.Example.exe --site FILE [--https] [--field VALUE] [--edit] [Property=Value ...]");
                return 2;
            }

            FlashRotator part = Host(site, https);
            foreach (string assignment in assignments)
            {
                // Each assignment is Name=Value, split at the first '='. An argument with no '='
                // gives -1, and Substring(0, -1) throws.
                int eq = assignment.IndexOf('=');
                PropertyDescriptor oPD = TypeDescriptor.GetProperties(part)[assignment.Substring(0, eq)];
                if (oPD == null) throw new ArgumentException("No such property: " + assignment);
                // The value goes through the property's own converter with the invariant culture,
                // so "FlashWidth=200" or "Layout=Center" both convert.
                oPD.SetValue(part, oPD.Converter.ConvertFromInvariantString(assignment.Substring(eq + 1)));
            }
            // The provider hands its value over during SetConnectionInterface, so the field is set
            // before anything renders.
            if (field != null) part.SetConnectionInterface(new FieldProvider(field));
            if (edit)
            {
                foreach (EditorPart oEP in CreateEditorParts(part)) Console.WriteLine(Render(oEP));
            }
            Console.WriteLine(Render(part));
            return 0;
        }

        /// <summary>
        /// Fills SPContext.Current from the site file and HttpContext.Current with a request, and returns a new part.
        /// A line of the file is an item's server-relative URL, /LIST/FILE or /WEB/LIST/FILE; /LIST/ or /WEB/LIST/
        /// alone makes a list with no items; /LIST/|VIEW|ROWLIMIT adds a view to that list.
        /// </summary>
        public static FlashRotator Host(string siteFile, bool https)
        {
            SPSite oSite = new SPSite();
            SPWeb oRoot = oSite.AddWeb("");
            foreach (string line in File.ReadAllLines(siteFile))
            {
                if (line.Trim() == "") continue;
                string[] view = line.Trim().Split('|');
                // Substring(1) drops the leading '/'. "/Movies/intro.swf" gives web "" and list
                // "Movies". "/news/Clips/news.swf" gives web "news" and list "Clips". "/Empty/"
                // ends in "", so the list has no items.
                string[] path = view[0].Substring(1).Split('/');
                SPList oList = oSite.AddWeb(path.Length > 2 ? path[0] : "").Lists.Add(path[path.Length - 2]);
                // "/Movies/|Featured|2" adds the view Featured with a row limit of 2 to Movies.
                if (view.Length == 3) oList.Views.Add(view[1], uint.Parse(view[2]));
                else if (path[path.Length - 1] != "") oList.Items.Add()["FileRef"] = view[0];
            }
            // The root web becomes the context web, so an empty SiteName finds the lists of the
            // root.
            SPContext.Current = new SPContext(oSite, oRoot);
            HttpContext.Current = new HttpContext(new Request(https));
            return new FlashRotator { ID = "FlashRotator1" };
        }

        public static EditorPartCollection CreateEditorParts(FlashRotator part)
        {
            return (EditorPartCollection)typeof(FlashRotator).GetMethod("CreateEditorParts").Invoke(part, null);
        }

        /// <summary>
        /// The control's body, its RenderContents, as SharePoint's chrome renders it.
        /// </summary>
        public static string Render(Control control)
        {
            StringWriter oSW = new StringWriter();
            // RenderContents is protected. Looking it up on the runtime type finds that type's
            // override.
            control.GetType().GetMethod("RenderContents", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(HtmlTextWriter) }, null)
                .Invoke(control, new object[] { new HtmlTextWriter(oSW) });
            return oSW.ToString();
        }

        /// <summary>
        /// A provider web part's "Field" connection point, whose field value is given.
        /// </summary>
        public class FieldProvider : IWebPartField
        {
            private readonly object value;

            public FieldProvider(object value)
            {
                this.value = value;
            }

            public PropertyDescriptor Schema
            {
                // FlashRotator reads only the value, never the schema.
                get { return null; }
            }

            public void GetFieldValue(FieldCallback callback)
            {
                // The value is passed back at once. A null leaves the part's connected field
                // empty.
                callback(value);
            }
        }

        private class Request : SimpleWorkerRequest
        {
            private readonly bool secure;

            /// <summary>
            /// The application path is "/" and the page is default.aspx. Output goes nowhere, and
            /// IsSecure alone decides Request.IsSecureConnection.
            /// </summary>
            public Request(bool secure) : base("/", Environment.CurrentDirectory, "default.aspx", "", TextWriter.Null)
            {
                this.secure = secure;
            }

            public override bool IsSecure()
            {
                return secure;
            }
        }
    }
}
