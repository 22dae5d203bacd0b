// A plain in-memory stand-in for SharePoint, the host program that loads the web part.
// SharePoint is not to be had here and is not rebuilt: this holds only the members that
// FlashWebpart calls, plus the adders its host (the example and the tests) needs to fill it and the count of open webs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// The site and web of the current request; the host sets Current.
    /// </summary>
    public class SPContext
    {
        public SPContext(SPSite site, SPWeb web)
        {
            Site = site;
            Web = web;
        }

        public static SPContext Current { get; set; }
        public SPSite Site { get; private set; }
        public SPWeb Web { get; private set; }
    }

    /// <summary>
    /// A site collection: its webs by URL relative to the site, the root web at "".
    /// </summary>
    public class SPSite
    {
        private readonly Dictionary<string, SPWeb> webs = new Dictionary<string, SPWeb>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Opens a new SPWeb on the web at that URL; the caller disposes it.
        /// </summary>
        public SPWeb OpenWeb(string url)
        {
            SPWeb oWeb;
            if (!webs.TryGetValue(url.Trim('/'), out oWeb))
                throw new FileNotFoundException("There is no Web named \"" + url + "\".");
            OpenWebCount++;
            return new SPWeb(oWeb.Lists, this);
        }

        /// <summary>
        /// How many webs that OpenWeb opened are not disposed yet.
        /// </summary>
        public int OpenWebCount { get; internal set; }

        /// <summary>
        /// Returns the web at that URL, adding it when it is not there yet.
        /// </summary>
        public SPWeb AddWeb(string url)
        {
            url = url.Trim('/');
            if (!webs.ContainsKey(url)) webs[url] = new SPWeb();
            return webs[url];
        }
    }

    /// <summary>
    /// Dispose only lowers the site's count of open webs, unlike SharePoint, where it releases the
    /// web's resources.
    /// </summary>
    public class SPWeb : IDisposable
    {
        private readonly SPListCollection lists;
        private SPSite openedBy;

        public SPWeb() : this(new SPListCollection(), null)
        {
        }

        internal SPWeb(SPListCollection lists, SPSite openedBy)
        {
            this.lists = lists;
            this.openedBy = openedBy;
        }

        public void Dispose()
        {
            if (openedBy != null) openedBy.OpenWebCount--;
            openedBy = null;
        }

        public SPListCollection Lists
        {
            get { return lists; }
        }
    }

    public class SPListCollection
    {
        private readonly Dictionary<string, SPList> lists = new Dictionary<string, SPList>(StringComparer.OrdinalIgnoreCase);

        public SPList this[string title]
        {
            get
            {
                SPList oList;
                if (!lists.TryGetValue(title, out oList))
                    throw new ArgumentException("List '" + title + "' does not exist at this site.");
                return oList;
            }
        }

        /// <summary>
        /// Returns the list of that title, adding it when it is not there yet.
        /// </summary>
        public SPList Add(string title)
        {
            if (!lists.ContainsKey(title)) lists[title] = new SPList();
            return lists[title];
        }
    }

    public class SPList
    {
        private readonly SPListItemCollection items = new SPListItemCollection(new List<SPListItem>());
        private readonly SPViewCollection views = new SPViewCollection();

        public SPListItemCollection Items
        {
            get { return items; }
        }

        public SPViewCollection Views
        {
            get { return views; }
        }

        /// <summary>
        /// The items that the view returns: the first RowLimit items of the list.
        /// </summary>
        public SPListItemCollection GetItems(SPView view)
        {
            // This stub takes the first RowLimit items, unlike SharePoint, where GetItems also
            // applies the view's query, filter and sort.
            return new SPListItemCollection(items.Cast<SPListItem>().Take((int)view.RowLimit).ToList());
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly List<SPListItem> items;

        internal SPListItemCollection(List<SPListItem> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public SPListItem this[int index]
        {
            get { return items[index]; }
        }

        public SPListItem Add()
        {
            SPListItem oItem = new SPListItem();
            items.Add(oItem);
            return oItem;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    /// <summary>
    /// A list item: its field values by field name, such as "FileRef", its server-relative URL.
    /// </summary>
    public class SPListItem
    {
        private readonly Dictionary<string, object> fields = new Dictionary<string, object>();

        public object this[string fieldName]
        {
            // A field that is not set throws KeyNotFoundException here, unlike SharePoint, which
            // throws ArgumentException.
            get { return fields[fieldName]; }
            set { fields[fieldName] = value; }
        }
    }

    public class SPViewCollection
    {
        private readonly Dictionary<string, SPView> views = new Dictionary<string, SPView>(StringComparer.OrdinalIgnoreCase);

        public SPView this[string title]
        {
            get
            {
                SPView oView;
                if (!views.TryGetValue(title, out oView))
                    throw new ArgumentException("View '" + title + "' does not exist in this list.");
                return oView;
            }
        }

        public SPView Add(string title, uint rowLimit)
        {
            SPView oView = new SPView(rowLimit);
            views[title] = oView;
            return oView;
        }
    }

    public class SPView
    {
        internal SPView(uint rowLimit)
        {
            RowLimit = rowLimit;
        }

        public uint RowLimit { get; private set; }
    }
}
