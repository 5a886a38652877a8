// A stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook).
// Outlook can't run here, so this holds one in-memory store, whose root folder starts with an
// "Inbox", and only the members the add-in calls.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public class Application
    {
        public NameSpace Session { get; } = new NameSpace();

        /// <summary>
        /// itemType is ignored and every call gives a MailItem, whereas Outlook creates an item of
        /// the requested type.
        /// </summary>
        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public class NameSpace
    {
        public Store DefaultStore { get; } = new Store();

        // Gives null when the store holds no folder with that EntryID.
        public Folder GetFolderFromID(string entryIDFolder, object entryIDStore)
        {
            // Outlook throws a COMException for an EntryID it can't find. This stub gives null
            // instead, and it searches only its one store.
            if (!DefaultStore.StoreID.Equals(entryIDStore))
            {
                return null;
            }
            return DefaultStore.GetRootFolder().Find(entryIDFolder);
        }
    }

    public class Store
    {
        public string StoreID { get; } = Guid.NewGuid().ToString("N").ToUpper();
        private readonly Folder rootFolder;

        public Store()
        {
            rootFolder = new Folder("Root", StoreID);
            rootFolder.Folders.Add("Inbox", Type.Missing);
        }

        public Folder GetRootFolder()
        {
            return rootFolder;
        }
    }

    public class Folder
    {
        public string Name { get; }
        public string EntryID { get; } = Guid.NewGuid().ToString("N").ToUpper();
        public string StoreID { get; }
        public Folders Folders { get; }

        internal Folder(string name, string storeID)
        {
            Name = name;
            StoreID = storeID;
            Folders = new Folders(storeID);
        }

        internal Folder Find(string entryID)
        {
            if (EntryID == entryID)
            {
                return this;
            }
            foreach (Folder subFolder in Folders.items)
            {
                Folder found = subFolder.Find(entryID);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Folders
    {
        internal readonly List<Folder> items = new List<Folder>();
        private readonly string storeID;

        internal Folders(string storeID)
        {
            this.storeID = storeID;
        }

        public Folder this[object index]
        {
            get
            {
                // Only a name works here. Outlook's Folders also takes a numeric index, which
                // fails this string cast.
                Folder folder = items.Find(f => f.Name == (string)index);
                if (folder == null)
                {
                    throw new COMException("The attempted operation failed. An object could not be found.");
                }
                return folder;
            }
        }

        public Folder Add(string name, object type)
        {
            if (items.Exists(f => f.Name == name))
            {
                throw new COMException("Cannot create the folder. A folder with that name already exists.");
            }
            Folder folder = new Folder(name, storeID);
            items.Add(folder);
            return folder;
        }
    }

    public class MailItem
    {
        public string Subject { get; set; }
        public string HTMLBody { get; set; }

        // Shows the new mail by printing it.
        public void Display(object modal)
        {
            Console.WriteLine("New mail: " + Subject);
            Console.WriteLine(HTMLBody);
        }
    }
}
