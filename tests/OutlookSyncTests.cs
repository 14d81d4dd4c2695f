using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ElvaTia;
using Xunit;

namespace ElvaTia.Tests
{
    /// <summary>Syncs the store with the Outlook stand-in's file, as the program does at start and on Sync Now.</summary>
    public class OutlookSyncTests
    {
        /// <summary>
        /// The tests load and rewrite this file themselves between syncs, so every edit must happen
        /// while no sync is running.
        /// </summary>
        private static readonly string OutlookFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Galrorix Todo", "outlook.xml");

        /// <summary>
        /// Waits out a device session's closing sync, syncs, and lets a second pass: the stores
        /// keep their times to the second, so a change counts as newer than a sync from the next
        /// second on.
        /// </summary>
        private static void Sync()
        {
            // Polls every 100 ms until the lock clears, so a full sync is not started while
            // another holds it.
            while (OutlookSyncService.Instance.syncLocked)
            {
                Thread.Sleep(100);
            }
            OutlookSyncService.Instance.doFullSync(false);
            // Polls again so the test only continues once syncLocked is clear after the call.
            while (OutlookSyncService.Instance.syncLocked)
            {
                Thread.Sleep(100);
            }
            // For example, a sync ending at 10:00:00.4 and an edit made after this wait at
            // 10:00:01.5 land in different seconds, so the edit is seen as newer.
            Thread.Sleep(1100);
        }

        private static XElement TasksFolder(XDocument outlook)
        {
            // Tests add new folders and tasks under the root's first folder element; with none,
            // Add would throw on null.
            return outlook.Root.Element("folder");
        }

        private static void Edit(Action<XDocument> change)
        {
            // The whole file is loaded, changed and saved back, so callers should have called Sync
            // first to avoid racing a running sync.
            XDocument outlook = XDocument.Load(OutlookFile);
            change(outlook);
            outlook.Save(OutlookFile);
        }

        private static XElement OutlookTask(string subject)
        {
            // Searches tasks in every folder. Returns null when the subject is absent, which the
            // deletion check relies on, and throws if two tasks share it, which the Guid suffix
            // prevents.
            return XDocument.Load(OutlookFile).Descendants("task").SingleOrDefault(t => (string)t.Attribute("subject") == subject);
        }

        private static Task StoreTask(string name)
        {
            // A later check reads isDeleted from a task found here, so the true argument has to
            // let deleted tasks through; SingleOrDefault gives null when the name is absent.
            return TodoDBManager.Instance.allTasks(true).SingleOrDefault(t => t.name == name);
        }

        [Fact]
        public void OutlookFoldersAndTasksComeIntoTheStore()
        {
            Sync();
            string folder = "Home " + Guid.NewGuid();
            // Adds a new folder with two tasks: one carrying dates, importance, categories, body,
            // a reminder and a monthly-nth recurrence, the other only importance and a weekly
            // recurrence.
            Edit(outlook => TasksFolder(outlook).Add(new XElement("folder", new XAttribute("name", folder),
                new XElement("task", new XAttribute("subject", "Pay rent " + folder), new XAttribute("dueDate", "2026-12-08"),
                    new XAttribute("startDate", "2026-12-01"), new XAttribute("importance", "2"), new XAttribute("categories", "money"),
                    new XAttribute("body", "Transfer it"), new XAttribute("reminderSet", "true"), new XAttribute("reminderTime", "2026-12-08T09:00:00"),
                    new XElement("recurrence", new XAttribute("type", "olRecursMonthNth"), new XAttribute("interval", "1"),
                        new XAttribute("dayOfWeekMask", "4"), new XAttribute("instance", "2"))),
                new XElement("task", new XAttribute("subject", "Gym " + folder), new XAttribute("importance", "0"),
                    new XElement("recurrence", new XAttribute("type", "olRecursWeekly"), new XAttribute("interval", "1"),
                        new XAttribute("dayOfWeekMask", "10"))))));

            Sync();

            TodoList list = TodoDBManager.Instance.listNamed(folder);
            // A set outlookId shows the list created from the folder is linked back to it.
            Assert.NotNull(list.outlookId);
            Task rent = StoreTask("Pay rent " + folder);
            Assert.Equal(list.identifier, rent.todoList);
            Assert.Equal(new DateTime(2026, 12, 8), rent.dueDate);
            Assert.Equal(new DateTime(2026, 12, 1), rent.startDate);
            // The assertions expect Outlook importance "2" to become store priority 1, and
            // importance "0" to become priority 9 below.
            Assert.Equal(1, rent.priority);
            Assert.Equal("money", rent.tags);
            Assert.Equal("Transfer it", rent.note);
            Assert.Equal(50, rent.recurrence);
            Assert.Equal("The 2nd Tuesday of the month", rent.advancedRecurrence);
            // The Outlook reminder time is expected to become the task's first notification.
            Assert.Equal(new DateTime(2026, 12, 8, 9, 0, 0), TodoDBManager.Instance.firstNotificationForTaskIdentifier(rent.identifier).triggerDate);
            Task gym = StoreTask("Gym " + folder);
            Assert.Equal(9, gym.priority);
            // The expected text keeps its double space exactly as the rule is written.
            Assert.Equal("Every  Mon Wed", gym.advancedRecurrence);
            // The XML written above has no entryID, so the sync must have assigned one in the file
            // and stored the same value on the task.
            Assert.Equal((string)OutlookTask("Gym " + folder).Attribute("entryID"), gym.outlookId);
        }

        [Fact]
        public void StoreListsAndTasksGoToOutlookAndRenamesAndDeletionsFollow()
        {
            Sync();
            string name = "Errands " + Guid.NewGuid();
            TodoList list = new TodoList();
            list.name = name;
            TodoDBManager.Instance.addList(list);
            foreach (string title in new[] { "Post " + name, "Bank " + name, "Shop " + name })
            {
                Task task = new Task();
                task.name = title;
                task.todoList = list.identifier;
                task.priority = 1;
                task.dueDate = new DateTime(2026, 12, 22);
                task.recurrence = 2;
                // All three tasks share list, priority 1, due date of the 22nd and recurrence 2,
                // so the exported attributes below can be checked on any one of them.
                TodoDBManager.Instance.addTask(task, ModId.TodoiPhone);
            }

            Sync();

            XElement post = OutlookTask("Post " + name);
            Assert.Equal(name, (string)post.Parent.Attribute("name"));
            // Store priority 1 is expected to export as importance "2", the reverse of the import
            // mapping.
            Assert.Equal("2", (string)post.Attribute("importance"));
            Assert.Equal("2026-12-22T00:00:00", (string)post.Attribute("dueDate"));
            Assert.Equal("olRecursMonthly", (string)post.Element("recurrence").Attribute("type"));
            // Recurrence 2 with a due date on the 22nd is expected to export as a monthly rule on
            // day 22.
            Assert.Equal("22", (string)post.Element("recurrence").Attribute("dayOfMonth"));

            list = TodoDBManager.Instance.listNamed(name);
            // Three changes meet in one sync: a list rename and a task deletion in the store, and
            // a task removal in the file.
            list.name = "Renamed " + name;
            TodoDBManager.Instance.updateList(list);
            TodoDBManager.Instance.deleteTask(StoreTask("Bank " + name).identifier, ModId.TodoiPhone);
            Edit(outlook =>
            {
                outlook.Descendants("task").Single(t => (string)t.Attribute("subject") == "Shop " + name).Remove();
                // Post comes back from Outlook with its monthly recurrence.
                outlook.Descendants("task").Single(t => (string)t.Attribute("subject") == "Post " + name).SetAttributeValue("lastModificationTime", null);
            });

            Sync();

            Assert.Equal("Renamed " + name, (string)OutlookTask("Post " + name).Parent.Attribute("name"));
            Assert.Null(OutlookTask("Bank " + name));
            // A task removed from the file is kept in the store but marked deleted.
            Assert.True(StoreTask("Shop " + name).isDeleted);
            Assert.Equal("Every 1 months", StoreTask("Post " + name).advancedRecurrence);
            // A second sync writes Post back and must still produce day 22 from the due date.
            Sync();
            Assert.Equal("22", (string)OutlookTask("Post " + name).Element("recurrence").Attribute("dayOfMonth"));
        }

        [Fact]
        public void ARepeatingTaskCompletedInOutlookLeavesACompletedCopyAndMovesOn()
        {
            Sync();
            string subject = "Water plants " + Guid.NewGuid();
            // A weekly rule every 2 weeks with a due date of 12-07; the assertion below reads it
            // back as "Every 2 weeks".
            Edit(outlook => TasksFolder(outlook).Add(new XElement("task", new XAttribute("subject", subject), new XAttribute("dueDate", "2026-12-07"),
                new XElement("recurrence", new XAttribute("type", "olRecursWeekly"), new XAttribute("interval", "2"), new XAttribute("dayOfWeekMask", "2")))));
            Sync();
            Assert.Equal("Every 2 weeks", StoreTask(subject).advancedRecurrence);

            Edit(outlook =>
            {
                XElement task = outlook.Descendants("task").Single(t => (string)t.Attribute("subject") == subject);
                task.SetAttributeValue("complete", "true");
                task.SetAttributeValue("dateCompleted", "2026-12-08");
                // Marks the task complete on 12-08 and drops its modification time so the next
                // sync takes the file's version.
                task.SetAttributeValue("lastModificationTime", null);
            });
            Sync();

            Task[] store = TodoDBManager.Instance.allTasks(false).Where(t => t.name == subject).ToArray();
            // The open task moves on two weeks: 12-07 plus 14 days gives 12-21, while the
            // completed copy keeps 12-07.
            Assert.Equal(new DateTime(2026, 12, 21), store.Single(t => !t.isComplete).dueDate);
            Assert.Equal(new DateTime(2026, 12, 7), store.Single(t => t.isComplete).dueDate);
            // Both sides end with two tasks of the same subject, told apart by the complete
            // attribute.
            XElement[] outlookItems = XDocument.Load(OutlookFile).Descendants("task").Where(t => (string)t.Attribute("subject") == subject).ToArray();
            Assert.Equal("2026-12-21T00:00:00", (string)outlookItems.Single(t => (string)t.Attribute("complete") == "false").Attribute("dueDate"));
            Assert.Equal("2026-12-07T00:00:00", (string)outlookItems.Single(t => (string)t.Attribute("complete") == "true").Attribute("dueDate"));
        }
    }
}
