// Stand-in (stubs/Outlook/Host): stores and folders of the stand-in Outlook. Each store has a root
// folder holding an inbox, drafts and sent mail; mails are looked up again by entry and store id.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;

namespace OutlookStandIn
{
    public class StandInFolder : Folder, Items, Folders
    {
        private readonly List<object> items = new List<object>();
        private readonly List<StandInFolder> folders = new List<StandInFolder>();

        internal StandInFolder(StandInStore store, StandInFolder parent, string name)
        {
            Store = store;
            Name = name;
            FolderPath = (parent == null ? @"\\" + store.DisplayName : parent.FolderPath + @"\" + name);
        }

        public StandInStore Store { get; }
        public string Name { get; }
        public string FolderPath { get; }
        public string StoreID { get { return Store.StoreID; } }
        public Items Items { get { return this; } }
        public Folders Folders { get { return this; } }

        int Items.Count { get { return items.Count; } }
        object Items.this[object Index] { get { return items[Convert.ToInt32(Index) - 1]; } }
        int Folders.Count { get { return folders.Count; } }
        /// <summary>
        /// Only numbers work here: a folder name, which Outlook also accepts, fails in
        /// Convert.ToInt32.
        /// </summary>
        MAPIFolder Folders.this[object Index] { get { return folders[Convert.ToInt32(Index) - 1]; } }

        public StandInFolder AddFolder(string name)
        {
            var folder = new StandInFolder(Store, this, name);
            folders.Add(folder);
            return folder;
        }

        public void Add(StandInMailItem mail)
        {
            mail.Folder = this;
            items.Add(mail);
        }

        internal void Remove(StandInMailItem mail)
        {
            items.Remove(mail);
            mail.Folder = null;
        }

        internal StandInMailItem Find(string entryId)
        {
            return items.OfType<StandInMailItem>().FirstOrDefault(m => m.EntryID == entryId)
                   ?? folders.Select(f => f.Find(entryId)).FirstOrDefault(m => m != null);
        }
    }

    public class StandInStore : Store
    {
        public StandInStore(string displayName)
        {
            DisplayName = displayName;
            StoreID = Guid.NewGuid().ToString("N").ToUpperInvariant();
            Root = new StandInFolder(this, null, displayName);
            Inbox = Root.AddFolder("Inbox");
            Drafts = Root.AddFolder("Drafts");
            SentMail = Root.AddFolder("Sent Items");
        }

        public string DisplayName { get; }
        public string StoreID { get; }
        public bool IsOpen { get { return true; } }
        public StandInFolder Root { get; }
        public StandInFolder Inbox { get; }
        public StandInFolder Drafts { get; }
        public StandInFolder SentMail { get; }

        public MAPIFolder GetRootFolder()
        {
            return Root;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            // Any folder type other than sent mail gives the inbox here, so olFolderDrafts also
            // returns Inbox, unlike Outlook, which returns the folder asked for.
            return FolderType == OlDefaultFolders.olFolderSentMail ? SentMail : Inbox;
        }
    }

    public class StandInNameSpace : NameSpace, Stores
    {
        internal readonly List<StandInStore> List = new List<StandInStore>();

        public Stores Stores { get { return this; } }
        public int Count { get { return List.Count; } }
        public Store this[object Index] { get { return List[Convert.ToInt32(Index) - 1]; } }

        /// <summary>As in Outlook, an id that names no item throws.</summary>
        public object GetItemFromID(string EntryIDItem, object EntryIDStore = null)
        {
            var mail = List.Where(s => EntryIDStore == null || s.StoreID == (string)EntryIDStore)
                .Select(s => s.Root.Find(EntryIDItem)).FirstOrDefault(m => m != null);
            if (mail == null)
                throw new System.Runtime.InteropServices.COMException("The operation failed. An object could not be found.");
            return mail;
        }
    }

    public class StandInExplorer : Explorer, Selection
    {
        /// <summary>The items selected in the explorer's list.</summary>
        public readonly List<object> Selected = new List<object>();

        public Selection Selection { get { return this; } }
        /// <summary>
        /// Never set, so always null here; Outlook gives the open inline reply when the reading
        /// pane has one.
        /// </summary>
        public object ActiveInlineResponse { get; }
        public int Count { get { return Selected.Count; } }
        public object this[object Index] { get { return Selected[Convert.ToInt32(Index) - 1]; } }
    }

    public class StandInInspector : Inspector
    {
        public StandInInspector(object item)
        {
            CurrentItem = item;
        }

        public object CurrentItem { get; }
    }

    public class StandInFormRegion : FormRegion
    {
        public StandInFormRegion(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }
}
