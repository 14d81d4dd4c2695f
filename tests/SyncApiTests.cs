/*
 * Drives the running desktop service over HTTP as a paired phone would and checks the sync
 * protocol end to end. Each test opens a Phone.Session, which pairs a fresh device, starts a sync
 * session and ends it on dispose, then sends method calls and reads the XML replies. Item cuts one
 * element out of a list reply by its uid, so the fields of a single item can be asserted, and a
 * null from it shows the item is gone. All tests share one service and store, so each one checks
 * only the uids it created itself.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using ElvaTia;
using Xunit;

namespace ElvaTia.Tests
{
    public class SyncApiTests
    {
        /// <summary>The element of the given kind (task, calendar …) that holds that uid.</summary>
        private static string Item(string xml, string kind, string uid)
        {
            // The uid must be the first child right after the opening tag, and the lazy .*? stops
            // at the first closing tag of that kind, so one item is matched, not the rest of the
            // list. Only the uid is escaped. Because . does not cross line breaks, an item spread
            // over several lines would not match, and null is returned.
            Match match = Regex.Match(xml, "<" + kind + "><uid>" + Regex.Escape(uid) + "</uid>.*?</" + kind + ">");
            return match.Success ? match.Value : null;
        }

        [Fact]
        public void SyncCallsNeedTheSessionAndEndingItRecordsTheLastSync()
        {
            string udid;
            string sessionId;
            using (Phone.Session session = new Phone.Session())
            {
                udid = session.Udid;
                sessionId = session.Id;
                string device = "deviceUDID=" + udid, app = "appID=" + Phone.AppID;
                // Phone.Call is used directly here because Session.Send always appends the session
                // id, and this call must leave it out.
                Assert.Contains("Missing 'sessionid' parameter", Phone.Call("2468", "method=getTasks", device, app));
                Assert.Contains("<error id=\"51\">", Phone.Call("2468", "method=getTasks", device, app, "sessionid=stale"));
                Assert.Contains("<error id=\"44\">", session.Send("method=noSuchMethod"));

                // A second device, paired with another passcode, asks for its own sync session
                // while the first one is still open.
                string other = Phone.Pair("1234");
                Assert.Contains("<error id=\"50\">", Phone.Call("1234", "method=startSyncSession", "deviceUDID=" + other, app));
            }
            // Leaving the using block sent endSyncSession, and that is what sets the device's last
            // sync stamp, which stays at MinValue until then.
            Assert.NotEqual(DateTime.MinValue, AppSettings.sharedInstance.getDevice(udid, Phone.AppID).lastSyncStamp);
            // The id of the session that has just ended no longer opens the sync calls.
            Assert.Contains("<error id=\"51\">", Phone.Call("2468", "method=getTasks", "deviceUDID=" + udid, "appID=" + Phone.AppID, "sessionid=" + sessionId));

            // This session is not disposed; syncSessionDone is the call that ends it here, and
            // afterwards the service holds no session id at all.
            Phone.Session done = new Phone.Session();
            Assert.Contains("<result>1</result>", done.Send("method=syncSessionDone"));
            Assert.NotEqual(DateTime.MinValue, AppSettings.sharedInstance.getDevice(done.Udid, Phone.AppID).lastSyncStamp);
            Assert.Null(OutlookSyncService.Instance.SyncSessionID);
        }

        [Fact]
        public void TasksComeBackWithEveryFieldAndLeaveWhenDeleted()
        {
            using (Phone.Session s = new Phone.Session())
            {
                // Each create call answers with the new item's uid in its result element.
                string list = Phone.Value(s.Send("method=createCalendar", "title=Report list"), "result");
                // Every task field is set so the round trip of each one can be checked. Call
                // splits a pair at its first '=', so expansion_properties gets the value x=1, and
                // values are URI-escaped, so the & in the notes does not split the body.
                string uid = Phone.Value(s.Send("method=createTask", "title=Write report", "calendar=" + list, "priority=1",
                    "duedate=2026-12-20T10:00:00Z", "has_due_time=1", "startdate=2026-12-18T08:00:00Z", "notes=Figures & charts",
                    "repeat=50", "rep_advanced=Every 2 weeks", "context=ctx-1", "tag=work, q4", "status=next", "type=6",
                    "type_data=http://intranet/report", "starred=1", "sort_order=3", "parent_task=parent-1",
                    "location_alert=office", "expansion_properties=x=1"), "result");
                string inboxUid = Phone.Value(s.Send("method=createTask", "title=Unfiled", "calendar=0", "priority=0"), "result");

                string tasks = s.Send("method=getTasks", "notcomp=1");
                string task = Item(tasks, "task", uid);
                // The notes come back XML-escaped, so & is sent and &amp; is expected.
                foreach (string expected in new[] { "<calendar>" + list + "</calendar>", "<context>ctx-1</context>",
                    "<priority>1</priority>", "<has_due_time>1</has_due_time>", "<starred>1</starred>",
                    "<duedate>2026-12-20T10:00:00Z</duedate>", "<startdate>2026-12-18T08:00:00Z</startdate>",
                    "<iscompleted>0</iscompleted>", "<title>Write report</title>", "<notes>Figures &amp; charts</notes>",
                    "<repeat>50</repeat>", "<rep_advanced>Every 2 weeks</rep_advanced>", "<tag>work, q4</tag>",
                    "<status>next</status>", "<type>6</type>", "<type_data>http://intranet/report</type_data>",
                    "<sort_order>3</sort_order>", "<parent_task>parent-1</parent_task>",
                    "<location_alert>office</location_alert>", "<expansion_properties>x=1</expansion_properties>" })
                {
                    Assert.Contains(expected, task);
                }
                Assert.Contains("<calendar>0</calendar>", Item(tasks, "task", inboxUid));

                Assert.Contains("<result>1</result>", s.Send("method=updateTask", "uid=" + uid, "title=Write final report",
                    "calendar=" + list, "priority=5", "completeddate=2026-12-21T08:00:00Z"));
                // Without notcomp the listing still includes the completed task, so its new title
                // and completion date can be read.
                string completed = Item(s.Send("method=getTasks"), "task", uid);
                Assert.Contains("<title>Write final report</title>", completed);
                Assert.Contains("<completeddate>2026-12-21T08:00:00Z</completeddate>", completed);
                // For an unknown uid the error names the title that was sent, not the uid.
                Assert.Contains("Task not found: Ghost</error>", s.Send("method=updateTask", "uid=missing", "title=Ghost", "calendar=0", "priority=0"));

                Assert.Contains("<result>1</result>", s.Send("method=deleteTask", "uid=" + inboxUid));
                // An after stamp far in the past makes sure the deletion falls inside the window.
                Assert.Contains("<id>" + inboxUid + "</id>", s.Send("method=getDeleted", "after=2000-01-01T00:00:00Z"));
                Assert.Null(Item(s.Send("method=getTasks", "notcomp=1"), "task", inboxUid));
                Assert.Contains("Missing 'after' parameter", s.Send("method=getDeleted"));
            }
        }

        [Fact]
        public void ListsAreCreatedUpdatedAndDeleted()
        {
            using (Phone.Session s = new Phone.Session())
            {
                string food = Phone.Value(s.Send("method=createCalendar", "title=Groceries", "color=00FF00", "sort_order=1"), "result");
                string travel = Phone.Value(s.Send("method=createCalendar", "title=Travel"), "result");
                string lists = s.Send("method=getCalendars");
                // Exact equality also fixes the order of the children: uid, title, color,
                // sort_order.
                Assert.Equal("<calendar><uid>" + food + "</uid><title>Groceries</title><color>00FF00</color><sort_order>1</sort_order></calendar>",
                    Item(lists, "calendar", food));
                Assert.Contains("<title>Travel</title>", Item(lists, "calendar", travel));

                Assert.Contains("<result>1</result>", s.Send("method=updateCalendar", "uid=" + food, "title=Food"));
                Assert.Contains("<title>Food</title>", Item(s.Send("method=getCalendars"), "calendar", food));
                // An unknown list uid gives an error reply instead of a result.
                Assert.Contains("<error id=\"40\">", s.Send("method=updateCalendar", "uid=missing", "title=Ghost"));
                Assert.Contains("<result>1</result>", s.Send("method=deleteCalendar", "uid=" + travel));
                Assert.Null(Item(s.Send("method=getCalendars"), "calendar", travel));
            }
        }

        [Fact]
        public void ContextsAreCreatedUpdatedAndDeleted()
        {
            using (Phone.Session s = new Phone.Session())
            {
                string home = Phone.Value(s.Send("method=createContext", "name=Home", "color=0000FF", "sort_order=2"), "result");
                string phone = Phone.Value(s.Send("method=createContext", "name=Phone"), "result");
                string homeItem = Item(s.Send("method=getContexts"), "context", home);
                Assert.Contains("<name>Home</name>", homeItem);
                // Color and sort_order must be adjacent and in this order.
                Assert.Contains("<color>0000FF</color><sort_order>2</sort_order>", homeItem);
                Assert.NotNull(Item(s.Send("method=getContexts"), "context", phone));

                Assert.Contains("<result>1</result>", s.Send("method=updateContext", "uid=" + home, "name=House"));
                Assert.Contains("<name>House</name>", Item(s.Send("method=getContexts"), "context", home));
                Assert.Contains("<result>1</result>", s.Send("method=deleteContext", "uid=" + phone));
                Assert.Null(Item(s.Send("method=getContexts"), "context", phone));
            }
        }

        [Fact]
        public void NotificationsFollowTheirTaskAndAnUnknownTaskIsNamed()
        {
            using (Phone.Session s = new Phone.Session())
            {
                string task = Phone.Value(s.Send("method=createTask", "title=Call back", "calendar=0", "priority=0"), "result");
                string first = Phone.Value(s.Send("method=createNotification", "taskId=" + task,
                    "triggerDate=2026-12-20T09:00:00Z", "triggerOffset=300", "soundName=bell"), "result");
                string second = Phone.Value(s.Send("method=createNotification", "taskId=" + task, "triggerDate=2026-12-20T10:00:00Z"), "result");

                string firstItem = Item(s.Send("method=getNotifications", "notcomp=1"), "notification", first);
                // The child order taskId, triggerDate, triggerOffset, soundName is part of what is
                // asserted.
                Assert.Contains("<taskId>" + task + "</taskId><triggerDate>2026-12-20T09:00:00Z</triggerDate><triggerOffset>300</triggerOffset><soundName>bell</soundName>", firstItem);
                Assert.Contains("<result>1</result>", s.Send("method=updateNotification", "uid=" + first, "taskId=" + task, "triggerDate=2026-12-20T08:00:00Z"));
                Assert.Contains("<triggerDate>2026-12-20T08:00:00Z</triggerDate>", Item(s.Send("method=getNotifications", "notcomp=1"), "notification", first));

                Assert.Contains("<result>1</result>", s.Send("method=deleteNotification", "uid=" + second));
                Assert.Contains("<id>" + second + "</id>", s.Send("method=getDeletedNotifications", "after=2000-01-01T00:00:00Z"));
                Assert.Null(Item(s.Send("method=getNotifications", "notcomp=1"), "notification", second));

                // The exact message is matched, double space included.
                Assert.Contains("<error id=\"61\">Unable to update task.  Task not found: no-such-task</error>",
                    s.Send("method=createNotification", "taskId=no-such-task", "triggerDate=2026-12-20T09:00:00Z"));

                // The offset keeps its dot where the desktop's locale writes numbers with a comma.
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                // DefaultThreadCurrentCulture applies to every thread that has not set its own
                // culture, so it is reset in finally even when an assertion fails. Otherwise the
                // German culture would leak into the tests that run after this one, which run one
                // at a time.
                try
                {
                    string third = Phone.Value(s.Send("method=createNotification", "taskId=" + task,
                        "triggerDate=2026-12-20T09:00:00Z", "triggerOffset=1.5"), "result");
                    Assert.Contains("<triggerOffset>1.5</triggerOffset>", Item(s.Send("method=getNotifications", "notcomp=1"), "notification", third));
                }
                finally
                {
                    CultureInfo.DefaultThreadCurrentCulture = null;
                }
            }
        }
    }
}
