// Stand-in for Outlook reached through the Redemption COM library, which cannot be had off
// Windows. It keeps the Outlook task store in one XML file,
// <LocalApplicationData>/Galrorix Todo/outlook.xml: a default Tasks folder holding task items and
// subfolders. The file is read at Logon and written on Save, Delete, Move and Folders.Add, so a
// user can put tasks in and read the result of a sync. Only the members ElvaTia uses are here.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace Redemption
{
    public enum rdoDefaultFolders
    {
        olFolderTasks = 13
    }

    public enum rdoRecurrenceType
    {
        olRecursDaily = 0,
        olRecursWeekly = 1,
        olRecursMonthly = 2,
        olRecursMonthNth = 3,
        olRecursYearly = 5,
        olRecursYearNth = 6
    }

    public interface _IMAPITable
    {
        object Columns { get; set; }
    }

    public static class RedemptionLoader
    {
        public static RDOSession new_RDOSession()
        {
            return new RDOSessionClass();
        }
    }

    public class RDOSessionClass : RDOSession
    {
    }

    public class RDOSession
    {
        /// <summary>Outlook reports an unset date as this far-off day.</summary>
        internal static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private string _path;
        private XDocument _store;

        /// <summary>
        /// Here this is a fixed text, while Redemption reports the version number of the installed
        /// Outlook.
        /// </summary>
        public string OutlookVersion
        {
            get { return "Redemption stand-in"; }
        }

        /// <summary>
        /// All six arguments are ignored here and the XML file is opened instead, while Redemption
        /// uses them to log on to a MAPI profile, and that can show the profile dialog.
        /// </summary>
        public void Logon(object profileName, object password, object showDialog, object newSession, object parentWindowHandle, object noMailbox)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galrorix Todo");
            Directory.CreateDirectory(folder);
            _path = Path.Combine(folder, "outlook.xml");
            bool changed = !File.Exists(_path);
            _store = changed ? new XDocument(new XElement("outlook")) : XDocument.Load(_path);
            if (_store.Root.Element("folder") == null)
            {
                _store.Root.Add(new XElement("folder", new XAttribute("name", "Tasks")));
                changed = true;
            }
            // Folders and tasks written by hand get an EntryID, and tasks a modification time, which
            // they then keep.
            foreach (XElement element in _store.Root.Descendants().Where(e => e.Name == "folder" || e.Name == "task"))
            {
                if (element.Attribute("entryID") == null)
                {
                    element.SetAttributeValue("entryID", NewEntryID());
                    changed = true;
                }
                if (element.Name == "task" && element.Attribute("lastModificationTime") == null)
                {
                    element.SetAttributeValue("lastModificationTime", DateTime.Now.ToString("s"));
                    changed = true;
                }
            }
            if (changed)
            {
                Write();
            }
        }

        public void Logoff()
        {
            _store = null;
        }

        /// <summary>
        /// folderType is ignored here and the file's top folder always comes back, while Redemption
        /// returns the store's default folder of the given kind.
        /// </summary>
        public RDOFolder GetDefaultFolder(rdoDefaultFolders folderType)
        {
            return new RDOFolder(this, _store.Root.Element("folder"));
        }

        /// <summary>
        /// Only task elements are searched here, so the EntryID of a folder or of any other item
        /// throws, while Redemption's GetMessageFromID opens any message and returns an object of
        /// that message's own kind.
        /// </summary>
        public RDOTaskItem GetMessageFromID(string entryID)
        {
            return new RDOTaskItem(this, Find("task", entryID), null);
        }

        public RDOFolder GetFolderFromID(string entryID)
        {
            return new RDOFolder(this, Find("folder", entryID));
        }

        private XElement Find(string kind, string entryID)
        {
            XElement found = _store.Root.Descendants(kind).FirstOrDefault(e => (string)e.Attribute("entryID") == entryID);
            if (found == null)
            {
                throw new COMException(String.Format("No {0} has the EntryID {1}", kind, entryID));
            }
            return found;
        }

        internal void Write()
        {
            _store.Save(_path);
        }

        internal static string NewEntryID()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }
    }

    public class RDOFolder
    {
        private readonly RDOSession _session;
        internal readonly XElement Element;

        internal RDOFolder(RDOSession session, XElement element)
        {
            _session = session;
            Element = element;
        }

        public string EntryID
        {
            get { return (string)Element.Attribute("entryID"); }
        }

        public string Name
        {
            get { return (string)Element.Attribute("name"); }
            set { Element.SetAttributeValue("name", value); }
        }

        public RDOFolders Folders
        {
            get { return new RDOFolders(_session, Element); }
        }

        public RDOItems Items
        {
            get { return new RDOItems(_session, Element); }
        }

        public void Save()
        {
            _session.Write();
        }

        public void Delete()
        {
            Element.Remove();
            _session.Write();
        }
    }

    public class RDOFolders : IEnumerable
    {
        private readonly RDOSession _session;
        private readonly XElement _parent;

        internal RDOFolders(RDOSession session, XElement parent)
        {
            _session = session;
            _parent = parent;
        }

        /// <summary>Throws a COMException when a subfolder of that name exists already.</summary>
        public RDOFolder Add(string name, object folderType)
        {
            // folderType is ignored here and every folder made holds task items, while Redemption
            // uses it to choose the kind of folder to create.
            if (_parent.Elements("folder").Any(e => String.Equals((string)e.Attribute("name"), name, StringComparison.OrdinalIgnoreCase)))
            {
                throw new COMException(String.Format("A folder named {0} exists already", name));
            }
            XElement folder = new XElement("folder", new XAttribute("entryID", RDOSession.NewEntryID()), new XAttribute("name", name));
            _parent.Add(folder);
            _session.Write();
            return new RDOFolder(_session, folder);
        }

        public IEnumerator GetEnumerator()
        {
            return _parent.Elements("folder").Select(e => new RDOFolder(_session, e)).ToList().GetEnumerator();
        }
    }

    public class RDOItems : IEnumerable, _IMAPITable
    {
        private readonly RDOSession _session;
        private readonly XElement _folder;

        internal RDOItems(RDOSession session, XElement folder)
        {
            _session = session;
            _folder = folder;
        }

        /// <summary>The columns a caller asks for; every property can be read whatever they are.</summary>
        public object Columns { get; set; }

        public object MAPITable
        {
            get { return this; }
        }

        /// <summary>A new item belongs to the folder from its first Save.</summary>
        public object Add(object itemType)
        {
            // itemType is ignored here and the new item is always a task, while in Redemption it
            // names the kind of item to create.
            return new RDOTaskItem(_session, new XElement("task"), _folder);
        }

        public IEnumerator GetEnumerator()
        {
            return _folder.Elements("task").Select(e => new RDOTaskItem(_session, e, _folder)).ToList().GetEnumerator();
        }
    }

    public class RDOTaskItem
    {
        private readonly RDOSession _session;
        private readonly XElement _element;
        private readonly XElement _folder;

        internal RDOTaskItem(RDOSession session, XElement element, XElement folder)
        {
            _session = session;
            _element = element;
            _folder = folder ?? element.Parent;
        }

        public string EntryID
        {
            get { return (string)_element.Attribute("entryID") ?? ""; }
        }

        public string Subject
        {
            get { return (string)_element.Attribute("subject") ?? ""; }
            set { _element.SetAttributeValue("subject", value); }
        }

        public DateTime DueDate
        {
            get { return GetDate("dueDate"); }
            set { SetDate("dueDate", value); }
        }

        public DateTime StartDate
        {
            get { return GetDate("startDate"); }
            set { SetDate("startDate", value); }
        }

        public bool Complete
        {
            get { return (bool?)_element.Attribute("complete") ?? false; }
            set { _element.SetAttributeValue("complete", value); }
        }

        public DateTime DateCompleted
        {
            get { return GetDate("dateCompleted"); }
            set { SetDate("dateCompleted", value); }
        }

        /// <summary>0 low, 1 normal (the default), 2 high.</summary>
        public int Importance
        {
            get { return (int?)_element.Attribute("importance") ?? 1; }
            set { _element.SetAttributeValue("importance", value); }
        }

        public string Categories
        {
            get { return (string)_element.Attribute("categories"); }
            set { _element.SetAttributeValue("categories", value); }
        }

        public string Body
        {
            get { return (string)_element.Attribute("body"); }
            set { _element.SetAttributeValue("body", value); }
        }

        public bool ReminderSet
        {
            get { return (bool?)_element.Attribute("reminderSet") ?? false; }
            set { _element.SetAttributeValue("reminderSet", value); }
        }

        public DateTime ReminderTime
        {
            get { return GetDate("reminderTime"); }
            set { SetDate("reminderTime", value); }
        }

        public DateTime LastModificationTime
        {
            get { return GetDate("lastModificationTime"); }
        }

        public object Parent
        {
            get { return new RDOFolder(_session, _folder); }
        }

        public bool IsRecurring
        {
            get { return _element.Element("recurrence") != null; }
        }

        /// <summary>Makes the item recurring, weekly until the pattern is changed.</summary>
        public RDORecurrencePattern GetRecurrencePattern()
        {
            XElement recurrence = _element.Element("recurrence");
            if (recurrence == null)
            {
                recurrence = new XElement("recurrence", new XAttribute("type", rdoRecurrenceType.olRecursWeekly), new XAttribute("interval", 1));
                _element.Add(recurrence);
            }
            return new RDORecurrencePattern(recurrence);
        }

        public void ClearRecurrencePattern()
        {
            _element.Elements("recurrence").Remove();
        }

        public void Save()
        {
            if (_element.Attribute("entryID") == null)
            {
                _element.SetAttributeValue("entryID", RDOSession.NewEntryID());
            }
            if (_element.Parent == null)
            {
                _folder.Add(_element);
            }
            _element.SetAttributeValue("lastModificationTime", DateTime.Now.ToString("s"));
            _session.Write();
        }

        public void Delete()
        {
            _element.Remove();
            _session.Write();
        }

        /// <summary>The moved item has a new EntryID.</summary>
        public object Move(RDOFolder destination)
        {
            _element.Remove();
            _element.SetAttributeValue("entryID", RDOSession.NewEntryID());
            destination.Element.Add(_element);
            _session.Write();
            return new RDOTaskItem(_session, _element, destination.Element);
        }

        private DateTime GetDate(string name)
        {
            string value = (string)_element.Attribute(name);
            return value == null ? RDOSession.NoDate : DateTime.Parse(value, CultureInfo.InvariantCulture);
        }

        private void SetDate(string name, DateTime value)
        {
            _element.SetAttributeValue(name, value == DateTime.MinValue || value >= RDOSession.NoDate ? null : value.ToString("s"));
        }
    }

    public class RDORecurrencePattern
    {
        private readonly XElement _element;

        internal RDORecurrencePattern(XElement element)
        {
            _element = element;
        }

        public rdoRecurrenceType RecurrenceType
        {
            get { return (rdoRecurrenceType)Enum.Parse(typeof(rdoRecurrenceType), (string)_element.Attribute("type")); }
            set { _element.SetAttributeValue("type", value); }
        }

        public int Interval
        {
            get { return GetInt("interval"); }
            set { _element.SetAttributeValue("interval", value); }
        }

        /// <summary>One bit a day: Sunday 1, Monday 2, Tuesday 4 … Saturday 64.</summary>
        public int DayOfWeekMask
        {
            get { return GetInt("dayOfWeekMask"); }
            set { _element.SetAttributeValue("dayOfWeekMask", value); }
        }

        public int DayOfMonth
        {
            get { return GetInt("dayOfMonth"); }
            set { _element.SetAttributeValue("dayOfMonth", value); }
        }

        public int MonthOfYear
        {
            get { return GetInt("monthOfYear"); }
            set { _element.SetAttributeValue("monthOfYear", value); }
        }

        /// <summary>Which weekday of the month, 1 to 5, for the Nth kinds.</summary>
        public int Instance
        {
            get { return GetInt("instance"); }
            set { _element.SetAttributeValue("instance", value); }
        }

        /// <summary>True when the next date counts from completion.</summary>
        public bool REgenerate
        {
            get { return (bool?)_element.Attribute("regenerate") ?? false; }
            set { _element.SetAttributeValue("regenerate", value); }
        }

        public string Description
        {
            get
            {
                return String.Format("{0} every {1}, day mask {2}, day {3}, month {4}, instance {5}",
                    RecurrenceType, Interval, DayOfWeekMask, DayOfMonth, MonthOfYear, Instance);
            }
        }

        private int GetInt(string name)
        {
            return (int?)_element.Attribute(name) ?? 0;
        }
    }
}
