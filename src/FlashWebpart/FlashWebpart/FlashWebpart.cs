/*
 * Renders a SharePoint web part that embeds a movie player, taking the movie URL from the first
 * source available: an absolute URL in MovieName, a value pushed in through a web part field
 * connection, or an item from a SharePoint list on the current or a named site. The personalizable
 * properties feed RenderContents, which gathers all output, messages included, into one string and
 * writes it once at the end. SetConnectionInterface has to deliver its value before rendering for
 * the connected source to be used. The companion editor part only adds static text to the tool
 * pane and changes no properties.
 */
using System;
using System.Collections;
using Microsoft.SharePoint;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace FlashWebpart
{
    #region --- Methods of Class 'FlashRotator' ---
    /// <summary>
    /// A WebPart that shows a Flash movie taken from a SharePoint list, a connected provider or a URL.
    /// </summary>
    public class FlashRotator : WebPart
    {

        /// <summary>
        /// Backing fields for the personalizable properties; an empty string means "not set" and
        /// makes RenderContents skip that source or option.
        /// </summary>
        protected string _SiteName = "";
        protected string _ListName = "";
        protected string _ViewName = "";
        protected string _MovieName = "";
        protected int _FlashWidth = 300;
        protected int _FlashHeight = 300;
        protected bool _AutoPlay = true;
        protected Layouts _Layout = Layouts.Left;
        /// <summary>
        /// Value delivered by a connected provider; it stays empty when there is no connection or
        /// the provider sends null, so rendering falls through to the list lookup.
        /// </summary>
        private string myConnField = "";
        /// <summary>
        /// Collects messages and the player markup during rendering; RenderContents writes it in
        /// one call at its end.
        /// </summary>
        private string lit ="";

        private IWebPartField myProvider;

        /// <summary>
        /// Left adds no wrapper around the output, while Center and Right wrap it in a full-width
        /// div.
        /// </summary>
        public enum Layouts
        {
            Left = 0,
            Center = 1,
            Right = 2
        }


        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Site Name")]
        [WebDescription("Enter the name of the site")]
        public string SiteName
        {
            get { return _SiteName; }
            set { _SiteName = value; }
        }
        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("List Name")]
        [WebDescription("Enter the name of the list")]        
        public string ListName
        {
            get { return _ListName; }
            set { _ListName = value; }
        }
        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("View Name")]
        [WebDescription("Enter the name of the List View (optional)")]
        public string ViewName
        {
            get { return _ViewName; }
            set { _ViewName = value; }
        }

        /// <summary>
        /// A value starting with "http" is used as the movie URL as it stands; any other text is
        /// matched, ignoring case, against the file names in the configured list.
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Flash Movie Name (optional)")]
        [WebDescription("Enter the name of the Flash Movie")]
        public string MovieName
        {
            get { return _MovieName; }
            set { _MovieName = value; }
        }
        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Flash width (px)")]
        [WebDescription("Enter the Flash movie width in pixels or percent")]
        public int FlashWidth
        {
            get { return _FlashWidth; }
            set { _FlashWidth = value; }
        }
        /// <summary>
        /// The value 4711 is not used as a height but switches on debug output in RenderContents.
        /// </summary>
        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Flash height (px)")]
        [WebDescription("Enter the Flash movie height in pixels or percent")]
        public int FlashHeight
        {
            get { return _FlashHeight; }
            set { _FlashHeight = value; }
        }

        [WebBrowsable(true)]
        [Personalizable]
        [WebDisplayName("Autoplay")]
        [WebDescription("Automatically start playback of the Flash movie")]
        public bool AutoPlay
        {
            get { return _AutoPlay; }
            set { _AutoPlay = value; }
        }
        [WebBrowsable(true)]
        [Personalizable()]
        [WebDisplayName("Alignment")]
        [WebDescription("choose the desired horizontal alignment")]

        public Layouts Layout
        {
            get
            {
                return _Layout;
            }
            set
            {
                _Layout = value;
            }
        }

        /// <summary>
        /// Supplies a single editor part whose ID is built from this part's ID, so each web part on
        /// the page gets its own editor ID.
        /// </summary>
        public override EditorPartCollection CreateEditorParts()
        {
            ArrayList oELs = new ArrayList();

            MyEditor oEP = new MyEditor();
            oEP.ID = this.ID + "_editorPart";
            oELs.Add(oEP);

            return new EditorPartCollection(oELs);
        }

        /// <summary>
        /// Callback for the provider; a null value leaves the previous connection value in place.
        /// </summary>
        private void ReceiveField(Object objField)
        {
            if (objField != null)
            {
                myConnField = (string)objField;
            }
        }

        /// <summary>
        /// Stores the provider and asks it for its value at once, passing ReceiveField as the
        /// callback.
        /// </summary>
        [ConnectionConsumer("Field")]
        public void SetConnectionInterface(IWebPartField provider)
        {
            myProvider = provider;
            provider.GetFieldValue(new FieldCallback(ReceiveField));
        }

        /// <summary>
        /// Retitles parts that still carry the old title; when a WebPartManager is found, the
        /// change is marked dirty so personalization saves it.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            bool blndesign = false;
            try
            {
                WebPartManager oWPM = WebPartManager.GetCurrentWebPartManager(this.Page);
                blndesign = (oWPM != null);
            }
            catch (Exception excep)
            {
                lit += "Web Part Manager:" + excep.Message;
            }


            if (this.Title == "AE Flash Movie Rotator")
            {
                this.Title = "Flash Movie Rotator";
                if (blndesign) SetPersonalizationDirty();
            }
        }

        /// <summary>
        /// Renders the control to the specified HTML writer.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the control content.</param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Height 4711 turns on debug mode: the movie is drawn 300 high and the values examined
            // are added to the output.
            bool blndebug = (_FlashHeight == 4711); //if _FlashHeight = 4711 then turn on debug
            int height = _FlashHeight;
            if (blndebug) height = 300;

            string strSec = "";
            // Records the page scheme so the player markup and the movie URL can use https on
            // secure pages.
            if (HttpContext.Current.Request.IsSecureConnection) strSec = "s";
            string mvname = "";

            // Sources are tried in order: an absolute MovieName, then the connection value, then
            // the SharePoint list.
            if (!string.IsNullOrEmpty(_MovieName) && _MovieName.StartsWith("http"))
            {
                mvname = _MovieName;
            }
            else if (!string.IsNullOrEmpty(myConnField))
            {
                mvname = myConnField;
                if (blndebug) lit += "<br>" + HttpUtility.HtmlEncode(mvname);
            }
            else
            {
                SPSite oSite = SPContext.Current.Site;
                SPWeb oWeb = null;
                try
                {
                    // A named site is opened inside the current site collection; without one the
                    // context web is used.
                    if (!string.IsNullOrEmpty(_SiteName))
                        oWeb = oSite.OpenWeb(_SiteName);
                    else
                        oWeb = SPContext.Current.Web;

                    if (!string.IsNullOrEmpty(_ListName))
                    {
                        SPList oList = null;
                        SPListItemCollection oItems = null;

                        try
                        {
                            oList = oWeb.Lists[_ListName];
                            // A missing view writes its message directly and returns, so nothing
                            // else collected in lit is rendered.
                            if (!string.IsNullOrEmpty(_ViewName))
                            {
                                try
                                {
                                    SPView oView = oList.Views[_ViewName];
                                    oItems = oList.GetItems(oView);

                                }
                                catch
                                {
                                    writer.Write("Sharepoint View not found: " + HttpUtility.HtmlEncode(_ViewName));
                                    return;
                                }
                            }
                            else
                                oItems = oList.Items;


                            // A MovieName reaching this point is a bare file name, looked up by
                            // scanning the list's items.
                            if (!string.IsNullOrEmpty(_MovieName))
                            {
                                string fname = "";
                                foreach (SPListItem item in oList.Items)
                                {
                                    fname = item["FileRef"].ToString();
                                    if (blndebug) lit += "<br>" + HttpUtility.HtmlEncode(fname);
                                    // FileRef holds the item's server-relative path; for
                                    // "/sites/a/Movies/Intro.swf" the text after the last slash,
                                    // "Intro.swf", is compared with MovieName in lowercase.
                                    int lastpos = fname.LastIndexOf("/");
                                    if (lastpos > 0) fname = fname.Substring(lastpos + 1);
                                    if (fname.ToLower() == _MovieName.ToLower())
                                    {
                                        mvname = item["FileRef"].ToString();
                                        // The loop stops at the first match either way; in debug
                                        // mode the match is also logged first.
                                        if (!blndebug) break;
                                        lit += "<br>found:" + HttpUtility.HtmlEncode(mvname); break;
                                    }
                                }
                                // Assigning rather than appending replaces any debug lines
                                // gathered in the loop with the error message.
                                if (mvname == "") lit = "The specified Flash file could not be found in the Sharepoint List!";
                            }
                            else
                            {
                                // The seed is the current millisecond, 0 to 999, so different
                                // requests usually pick different items.
                                Random rand =
                                    new Random(System.DateTime.Now.Millisecond);

                                if (blndebug) lit += "<br>Item count=" + oItems.Count;

                                if (oItems.Count > 0)
                                {
                                    // Next(Count) returns 0 to Count-1; with 5 items the index
                                    // lies between 0 and 4.
                                    int j = rand.Next(oItems.Count);
                                    SPListItem item = oItems[j];
                                    mvname = item["FileRef"].ToString();
                                }
                                else
                                    lit = "The specified Sharepoint List is empty!";
                            }

                        }
                        catch
                        {
                            // Reached when the list name does not resolve or any step of the
                            // lookup throws.
                            lit += HttpUtility.HtmlEncode(_ListName) + ": Sharepoint List not found!";
                        }
                    }
                    else
                        lit += "No Sharepoint List defined!";
                }
                catch
                {
                    // Any failure opening the web or the list, if not caught further in, lands
                    // here and reports the site name.
                    lit += "<br>Site not found:" + HttpUtility.HtmlEncode(_SiteName);
                }
                finally
                {
                    // Only a web opened by OpenWeb is disposed; the context web belongs to
                    // SPContext and stays open.
                    if (oWeb != null && !string.IsNullOrEmpty(_SiteName)) oWeb.Dispose();
                }
            }//for site rotator


            // With no movie found, only the collected messages are written.
            if (mvname != "")
            {
                // On a secure page http URLs are rewritten to https, so the movie is fetched with
                // the same scheme as the page.
                if (strSec != "") mvname = mvname.Replace("http://", "https://");
                // The URL is attribute-encoded once and used both in the OBJECT movie parameter
                // and in the EMBED src, so both tags point to the same file.
                string mvattr = HttpUtility.HtmlAttributeEncode(mvname);
                // Width and height go in as plain integers, and AutoPlay is written as "True" or
                // "False".
                lit = lit 
                    + "<OBJECT classid=\"clsid:D27CDB6E-AE6D-11cf-96B8-444553540000\" codebase=\"http"
                    + strSec
                    + "://download.macromedia.com/pub/shockwave/cabs/flash/swflash.cab#version=7,0,0,0\" width="
                    + _FlashWidth
                    + " height="
                    + height
                    + "> <PARAM NAME=movie VALUE=\""
                    + mvattr
                    + "\"> <PARAM NAME=wmode VALUE=\"Transparent\"><PARAM NAME=quality VALUE=high><PARAM NAME=play VALUE="
                    + _AutoPlay
                    + "><EMBED src=\""
                    + mvattr
                    + "\" quality=high wmode=\"transparent\" width=\""
                    + _FlashWidth
                    + "\" height=\""
                    + height
                    + "\" TYPE=\"application/x-shockwave-flash\" PLUGINSPAGE=\"http"
                    + strSec
                    + "://www.macromedia.com/shockwave/download/index.cgi?P1_Prod_Version=ShockwaveFlash\"></EMBED></OBJECT>";

                //horizontal align
                if (_Layout == Layouts.Center)
                    lit = "<div style='width:100%; text-align:center'><center>" + lit + "</center></div>";
                else if (_Layout == Layouts.Right)
                    lit = "<div style='width:100%; text-align:right'>" + lit + "</div>";

            }

            // Messages written earlier in this call come before the player markup because they
            // were appended to lit first.
            writer.Write(lit);

        }//end rendercontents
    }
    #endregion
    #region ---Methods of Class 'MyEditor' ---
    /// <summary>
    /// A Web Part Editor that adds no editing features to the WebPart Properties,
    /// but renders product information in the tool pane.
    /// </summary>
    public class MyEditor : EditorPart
    {

        /// <summary>
        /// Renders the <see cref="T:System.Web.UI.WebControls.WebParts.EditorPart"/> control to the specified writer.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the control content.</param>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            // Output is fixed text and links, independent of the web part's properties.
            writer.Write("&nbsp;&copy; 2013 <a href='http://www.vendor.example/sharepoint' title='Example Software Sharepoint Homepage'>EXAMPLE SOFTWARE</a>");
            writer.Write("<br><span style='color:gray'>&nbsp;&nbsp;Version 1.0.6</span>");
            writer.Write("&nbsp;&nbsp;<a href='http://www.vendor.example/apps/page.asp?Q=5743' target=_blank>(Details..)</a>");
        }

        /// <summary>
        /// When overridden in a derived class, causes the editor part to reflect the current value of the associated <see cref="T:System.Web.UI.WebControls.WebParts.WebPart"/> control's property.
        /// </summary>
        public override void SyncChanges()
        {
        }

        /// <summary>
        /// When overridden in a derived class, applies properties from the editor part to the associated <see cref="T:System.Web.UI.WebControls.WebParts.WebPart"/> control.
        /// </summary>
        /// <returns>
        /// true if the changes are applied; otherwise, false.
        /// </returns>
        public override bool ApplyChanges()
        {
            // With nothing to apply, success is always reported so the tool pane can save and
            // close.
            return true;
        }

    }
    #endregion

}
