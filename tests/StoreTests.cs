using System;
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
                task.startDate = c.due.AddDays(-2);
                task.completionDate = completed;
                task.outlookId = "OUTLOOK-" + name;
                Assert.True(TodoDBManager.Instance.addTask(task, ModId.TodoiPhone));

                TodoDBManager.Instance.processCompletedTasks(new[] { task.identifier }.ToList());

                Task[] both = TodoDBManager.Instance.allTasks(false).Where(t => t.name == name).ToArray();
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

        [Fact]
        public void PairedDevicesAreKeptAcrossARestartAndRemovedOnesAreNot()
        {
            string kept = Phone.Pair("1111");
            string removed = Phone.Pair("2222");
            AppSettings.sharedInstance.removeDevice(AppSettings.sharedInstance.getDevice(removed, Phone.AppID));
            Phone.Call(null, "method=requestPairing", "deviceUDID=pending", "appID=" + Phone.AppID);

            AppSettings restarted = (AppSettings)Activator.CreateInstance(typeof(AppSettings), true);

            Device device = restarted.devices.Single(d => d.deviceID == kept + ":" + Phone.AppID);
            Assert.Equal("1111", device.devicePasscode);
            Assert.Equal("Test phone", device.deviceName);
            Assert.True(device.versionNumberIsGreater("3.0.1"));
            Assert.DoesNotContain(restarted.devices, d => d.deviceID.StartsWith(removed) || d.deviceID.StartsWith("pending"));
        }
    }
}
