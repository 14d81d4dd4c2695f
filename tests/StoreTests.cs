using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ElvaTia;
using Xunit;

namespace ElvaTia.Tests
{
    public class StoreTests
    {
        [Fact]
        public void CompletingARepeatingTaskKeepsACompletedCopyAndMovesTheTaskToItsNextDate()
        {
            DateTime completed = new DateTime(2026, 12, 10);
            // Every case completes on 12-10. The expected dates: plain weekly 12-07 to 12-14;
            // "Every 2 weeks" 12-07 to 12-21; "Every 3 days" to 12-13, three days after completion
            // rather than after the 12-07 due date; 2nd Tuesday from 12-08 to 2027-01-12; "Mon
            // Wed" from Monday 12-07 to Wednesday 12-09; and the yearly Outlook rule keeps 12-07.
            var cases = new[]
            {
                new { repeat = 1, rule = (string)null, due = new DateTime(2026, 12, 7), next = new DateTime(2026, 12, 14) },
                new { repeat = 50, rule = "Every 2 weeks", due = new DateTime(2026, 12, 7), next = new DateTime(2026, 12, 21) },
                new { repeat = 150, rule = "Every 3 days", due = new DateTime(2026, 12, 7), next = new DateTime(2026, 12, 13) },
                new { repeat = 50, rule = "The 2nd Tuesday of the month", due = new DateTime(2026, 12, 8), next = new DateTime(2027, 1, 12) },
                new { repeat = 50, rule = "Every  Mon Wed", due = new DateTime(2026, 12, 7), next = new DateTime(2026, 12, 9) },
                new { repeat = 50, rule = "Outlook yearlyNth occurs yearly", due = new DateTime(2026, 12, 7), next = new DateTime(2026, 12, 7) },
            };
            foreach (var c in cases)
            {
                string name = "Repeat " + Guid.NewGuid();
                Task task = new Task();
                task.name = name;
                task.todoList = TodoDBManager.Instance.InboxList.identifier;
                task.recurrence = c.repeat;
                task.advancedRecurrence = c.rule;
                task.dueDate = c.due;
                // The start date sits two days before the due date, and the moved task must keep
                // that two-day gap.
                task.startDate = c.due.AddDays(-2);
                task.completionDate = completed;
                task.outlookId = "OUTLOOK-" + name;
                Assert.True(TodoDBManager.Instance.addTask(task, ModId.TodoiPhone));

                // Takes a list of identifiers, so the completed task is handled in the same way as
                // a batch would be.
                TodoDBManager.Instance.processCompletedTasks(new[] { task.identifier }.ToList());

                Task[] both = TodoDBManager.Instance.allTasks(false).Where(t => t.name == name).ToArray();
                // The original identifier stays with the moved task, keeping recurrence and
                // outlookId, while a new completed copy keeps the old due date with recurrence 0
                // and no outlookId.
                Assert.Equal(2, both.Length);
                Task moved = both.Single(t => t.identifier == task.identifier);
                Task copy = both.Single(t => t.identifier != task.identifier);
                Assert.False(moved.isComplete);
                Assert.Equal(c.next, moved.dueDate);
                Assert.Equal(c.next.AddDays(-2), moved.startDate);
                Assert.Equal(c.repeat, moved.recurrence);
                Assert.Equal("OUTLOOK-" + name, moved.outlookId);
                Assert.Equal(completed, copy.completionDate);
                Assert.Equal(c.due, copy.dueDate);
                Assert.Equal(0, copy.recurrence);
                Assert.Null(copy.outlookId);
            }
        }

        /// <summary>An empty store folder under a data home of its own.</summary>
        private static string EmptyStoreFolder(string dataHome)
        {
            // Deletes the whole data home so files from an earlier run can't be picked up.
            if (Directory.Exists(dataHome))
            {
                Directory.Delete(dataHome, true);
            }
            return Directory.CreateDirectory(Path.Combine(dataHome, "Galrorix Todo")).FullName;
        }

        /// <summary>The store's folder follows XDG_DATA_HOME; a second TodoDBManager opens it as a start would.</summary>
        private static TodoDBManager OpenStore(string dataHome)
        {
            // The variable is read while the store is constructed and restored in finally, so
            // other tests still see the original value even if construction throws.
            string dataHomeBefore = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            try
            {
                return (TodoDBManager)Activator.CreateInstance(typeof(TodoDBManager), true);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHomeBefore);
            }
        }

        [Fact]
        public void AVersion2StoreIsMigratedToVersion5AndTheOldFileRemoved()
        {
            string dataHome = Path.Combine(TestSetup.TestHome, "migration");
            string folder = EmptyStoreFolder(dataHome);
            string v2 = Path.Combine(folder, "GalrorixTodo_v2.sqlitedb");
            using (SQLiteConnection old = new SQLiteConnection("Data Source=" + v2))
            {
                old.Open();
                // Writes only the old tables with one list and one task, so anything the newer
                // versions need must come from the migration.
                new SQLiteCommand("CREATE TABLE contexts(identifier TEXT PRIMARY KEY, name TEXT, mod_date DOUBLE, deleted INTEGER, color TEXT, sort_order INTEGER, outlook_id TEXT, toodledo_id TEXT);" +
                    "CREATE TABLE lists(identifier TEXT PRIMARY KEY, type INTEGER, name TEXT, mod_date DOUBLE, deleted INTEGER, read_only INTEGER, color TEXT, sort_order INTEGER, outlook_id TEXT, toodledo_id TEXT);" +
                    "CREATE TABLE tasks(identifier TEXT PRIMARY KEY, list TEXT, context TEXT, priority INTEGER, deleted INTEGER, read_only INTEGER, due_date_has_time INTEGER, due_date DOUBLE, start_date DOUBLE, completion_date DOUBLE, mod_date DOUBLE, mod_id INTEGER, name TEXT, note TEXT, recurrence INTEGER, advanced_recurrence TEXT, tags TEXT, status TEXT, type INTEGER, type_data TEXT, parent TEXT, sort_order INTEGER, outlook_id TEXT, toodledo_id TEXT);" +
                    "INSERT INTO lists (identifier, type, name) VALUES ('old-list', 0, 'Home');" +
                    "INSERT INTO tasks (identifier, list, name, due_date) VALUES ('old-task', 'old-list', 'Pay rent', 1796688000);", old).ExecuteNonQuery();
            }

            TodoDBManager store = OpenStore(dataHome);

            // A successful migration removes the version 2 file and leaves only the version 5
            // file.
            Assert.False(File.Exists(v2));
            Assert.True(File.Exists(Path.Combine(folder, "GalrorixTodo_v5.sqlitedb")));
            // allTasks reads the starred, location_alert and expansion_properties columns.
            Task task = store.allTasks(false).Single();
            Assert.Equal("old-task", task.identifier);
            Assert.Equal("Pay rent", task.name);
            Assert.Equal("Home", store.listForIdentifier(task.todoList).name);
            Assert.Equal(DateTimeUtils.FromUnixTimeStamp(1796688000), task.dueDate);
            // Adding and reading back a notification shows the notifications table exists after
            // migration.
            Notification notification = new Notification();
            notification.taskId = task.identifier;
            notification.triggerDate = task.dueDate;
            Assert.True(store.addNotification(notification));
            Assert.Equal("old-task", store.notificationForIdentifier(notification.identifier).taskId);
        }

        [Fact]
        public void AStoreWhoseUpgradeFailsKeepsTheOldFileAndStartsAWorkingStore()
        {
            string dataHome = Path.Combine(TestSetup.TestHome, "failed-migration");
            string v3 = Path.Combine(EmptyStoreFolder(dataHome), "GalrorixTodo_v3.sqlitedb");
            using (SQLiteConnection old = new SQLiteConnection("Data Source=" + v3))
            {
                old.Open();
                // The v3 step creates the notifications table, which this file already has.
                new SQLiteCommand("CREATE TABLE tasks(identifier TEXT PRIMARY KEY, name TEXT);" +
                    "CREATE TABLE notifications(identifier TEXT PRIMARY KEY);" +
                    "INSERT INTO tasks (identifier, name) VALUES ('old-task', 'Pay rent');", old).ExecuteNonQuery();
            }

            // The upgrade step fails on the existing table, yet the store must still open.
            TodoDBManager store = OpenStore(dataHome);

            // A failed upgrade keeps the old file in place.
            Assert.True(File.Exists(v3));
            Task task = new Task();
            task.name = "New task";
            Assert.True(store.addTask(task, ModId.TodoiPhone));
            // Single finds only the new task, so the working store starts without the old file's
            // task.
            Assert.Equal("New task", store.allTasks(false).Single().name);
        }

        [Fact]
        public void PairedDevicesAreKeptAcrossARestartAndRemovedOnesAreNot()
        {
            string kept = Phone.Pair("1111");
            string removed = Phone.Pair("2222");
            // One paired device is removed, and an unsigned request adds a device that is only
            // pending.
            AppSettings.sharedInstance.removeDevice(AppSettings.sharedInstance.getDevice(removed, Phone.AppID));
            Phone.Call(null, "method=requestPairing", "deviceUDID=pending", "appID=" + Phone.AppID);

            // A fresh AppSettings built through its non-public constructor reads only what was
            // saved.
            AppSettings restarted = (AppSettings)Activator.CreateInstance(typeof(AppSettings), true);

            // Devices are keyed by UDID and app ID joined by a colon.
            Device device = restarted.devices.Single(d => d.deviceID == kept + ":" + Phone.AppID);
            Assert.Equal("1111", device.devicePasscode);
            Assert.Equal("Test phone", device.deviceName);
            Assert.True(device.versionNumberIsGreater("3.0.1"));
            // Neither the removed device nor the pending one may come back after the restart.
            Assert.DoesNotContain(restarted.devices, d => d.deviceID.StartsWith(removed) || d.deviceID.StartsWith("pending"));
        }
    }
}
