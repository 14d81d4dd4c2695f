using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.Data.Common;
using System.Data;
using System.Data.SQLite;
using Redemption;
using HybridDSP.Net.HTTP;
using System.Web;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using System.Timers;

namespace ElvaTia
{
    class OutlookSyncService
    {
        /// <summary>
        /// Session created and logged on at the start of each doFullSync run and logged off and
        /// released at its end. syncFolders, syncTasks and updateRDOTaskWithTask all use it, so
        /// they may only be called while a run holds it.
        /// </summary>
        private RDOSession _rdoSession;
        /// <summary>
        /// Thread started by performFullSync; its IsAlive state is what stops a second sync thread
        /// from being started while one is still running.
        /// </summary>
        private Thread _syncThread;
        /// <summary>
        /// Loop flag for the folder and task passes in doFullSync: the passes repeat while it is
        /// true. Within this class it is only ever set to false, at the start of a run and at the
        /// top of each loop turn.
        /// </summary>
        private bool reSyncNeeded;
        /// <summary>
        /// One-shot timer behind the device lock lease. It is null whenever no device lease is
        /// active, and it is replaced rather than reused after an unlock or an expiry.
        /// </summary>
        private System.Timers.Timer _syncLockResetTimer;
        /// <summary>
        /// Backing value for syncLocked. It is set both by the device lock and by doFullSync for
        /// the length of a sync.
        /// </summary>
        private bool _syncLockValue;
        /// <summary>
        /// Session identifier handed to a device by lockForDeviceSyncing. It is cleared on unlock
        /// and on expiry, and SyncSessionID returns null whenever the flag is off.
        /// </summary>
        private string _syncLockID;
        /// <summary>
        /// Monitor object. It guards the syncLocked setter and the whole body of doFullSync, so a
        /// setter call from another thread waits until a running sync ends.
        /// </summary>
        private Object _syncLockCS;
        /// <summary>
        /// Time of the last completed sync in UTC, or DateTime.MinValue when no stamp could be
        /// read. Changes are judged new or old against this value.
        /// </summary>
        private DateTime _todoSyncStamp;
        /// <summary>
        /// Identifiers of recurring tasks that were newly completed in Outlook during the first
        /// pass of syncTasks. syncTasks hands them to processCompletedTasks in one batch. The list
        /// is only created by init, so init must run before the first sync.
        /// </summary>
        private List<String> _recurringTasksToProcess;

        /// <summary>
        /// Name of the registry value that holds the serialized sync stamp.
        /// </summary>
        private static string TODO_SYNC_STAMP = "Todo Sync Stamp";
        /// <summary>
        /// Lazily created singleton, set up inside the type lock in Instance.
        /// </summary>
        private static OutlookSyncService instance = null;

        /// <summary>
        /// Private so that the only instance comes from Instance. It starts with no device session
        /// and the flag cleared.
        /// </summary>
        private OutlookSyncService()
        {
            _syncLockID = null;
            _syncLockValue = false;
            _syncLockCS = new Object();
        }

        ~OutlookSyncService()
        {
        }

        /// <summary>Initializes a new instance of the Sync Service Singleton class. It does not perform any agent operations.
        /// You need to call this function to do anything.
        /// </summary>
        public void init()
        {
            // Empty queue for recurring completions; updateTaskWithRDOTask adds to it and
            // syncTasks reads its Count, so both need it to exist.
            _recurringTasksToProcess = new List<String>();

        }

        /// <summary>Outlook Product Code returns the version of Outlook as reported by MS Outlook</summary>
        public string OutlookProductCode
        {
            get
            {  
                string result;

                try
                {
                    // Uses a throwaway session that is never logged on, separate from _rdoSession,
                    // so the version can be read even while no sync is running.
                    RDOSession mSession = new RDOSessionClass();
                    if (mSession != null)
                    {
                        // The version string is logged and returned as is, and the temporary
                        // session is released right after.
                        result = mSession.OutlookVersion;
                        Logger.Instance.RecordMessage(String.Format("Outlook version: {0}", result), Log.MessageType.Informational);
                        releaseComObject(mSession);
                    }
                    else
                    {
                        result = "Unavailable";
                    }
                }
                catch (Exception e)
                {
                    // Any failure to create or query the session, including a missing COM
                    // registration, yields the same "Unavailable" text as a null session.
                    result = "Unavailable";
                }

                return result;
            }
        }

        /// <summary>Return the sync session id, should not be accessed without a lock set</summary>
        public String SyncSessionID
        {
            get
            {
                // Ties the identifier to the flag: once the lock has been dropped, for example by
                // doFullSync clearing it at the end of a run, a leftover identifier is wiped and
                // null is returned.
                if (!syncLocked)
                {
                    _syncLockID = null;
                }

                return _syncLockID;
            }
        }

        /// <summary>Locks out OutlookSync until unlocked. Doesn't perform any locking or security, meant only
        /// to inform OutlookService</summary>
        public bool syncLocked 
        { 
            get 
            { 
                // Read without taking _syncLockCS, so callers may see a value that another thread
                // is about to change. Only writes are serialized.
                return _syncLockValue;
            }
            set
            {
                // Writes take the same monitor that doFullSync holds. Because Monitor is
                // reentrant, doFullSync can set the flag from inside its own lock, while other
                // threads block here until the sync finishes.
                lock (_syncLockCS)
                {
                    _syncLockValue = value;
                }
            }
        }

        /// <summary>Provide access to the shared instance of the Sync Service Singleton class.</summary>
        public static OutlookSyncService Instance
        {
            get 
            {
                // Locking on the type makes concurrent first calls agree on one instance: the null
                // check and the creation happen as one step.
                lock (typeof(OutlookSyncService)) //Guarantee thread safe singleton instantiation 
                {
                    if (instance == null)
                        instance = new OutlookSyncService();
                    return instance;
                }
            }
        }

        /// <summary>
        /// Grants or ends a device lease. Locking sets the flag and arms a 15000 ms one-shot timer.
        /// A fresh GUID is made only when no timer exists, so re-locking before expiry keeps the
        /// same identifier and just restarts the countdown. For example, a lock at 0 s returns
        /// identifier A, and a second lock at 10 s returns A again with expiry moved to 25 s.
        /// Unlocking stops and drops the timer, clears the identifier and the flag, and returns
        /// null.
        /// </summary>
        public string lockForDeviceSyncing(bool lockForSync)
        {
            if (lockForSync)
            {
                syncLocked = true;
                if (_syncLockResetTimer != null)
                {
                    // Disabling and then re-enabling with the interval set again restarts the full
                    // 15 second countdown from now instead of continuing the old one.
                    _syncLockResetTimer.Enabled = false;
                    _syncLockResetTimer.Interval = 15000;
                    _syncLockResetTimer.AutoReset = false;
                    _syncLockResetTimer.Enabled = true;
                }
                else
                {
                    // First lock of a lease: AutoReset false makes the timer fire only once, and
                    // the handler tears the lease down itself.
                    _syncLockResetTimer = new System.Timers.Timer(15000);
                    _syncLockResetTimer.AutoReset = false;
                    _syncLockResetTimer.Elapsed += new ElapsedEventHandler(OnLockForDeviceSyncingExpired);
                    _syncLockResetTimer.Enabled = true;
                    // The identifier is created together with the timer, so it lives exactly as
                    // long as this lease.
                    _syncLockID = System.Guid.NewGuid().ToString();
                }
            }
            else
            {
                if (_syncLockResetTimer != null)
                {
                    _syncLockResetTimer.Enabled = false;
                    // Dropping the timer reference means the next lock builds a new timer and
                    // hands out a new identifier.
                    _syncLockResetTimer = null;
                }
                _syncLockID = null;
                syncLocked = false;
            }

            // Returns the live identifier after a lock, or null after an unlock.
            return _syncLockID;
        }

        /// <summary>
        /// Runs on a thread-pool thread when a lease expires without an explicit unlock. It clears
        /// the lease and then starts a sync. The flag must be false before performFullSync is
        /// called, or that call would return at once without syncing.
        /// </summary>
        private void OnLockForDeviceSyncingExpired(object source, ElapsedEventArgs e)
        {
            //Shut the timer off and schedule us for a sync
            _syncLockResetTimer.Enabled = false;
            // Nulling the timer here makes a later lockForDeviceSyncing create a new timer and a
            // new session identifier.
            _syncLockResetTimer = null;
            syncLocked = false;
            _syncLockID = null;
            Logger.Instance.RecordMessage("Sync Session Timed out", Log.MessageType.Informational);

            //If we're asked to do a device sync, that's a nice way of saying we should run our agent... soon - 15 seconds
            performFullSync();
            
        }

        /// <summary>
        /// Non-blocking trigger for a sync. It does nothing while a device lease or another sync
        /// holds the flag, or while the previous sync thread is still alive; otherwise it starts
        /// Run on a new thread. Calls made during those states are dropped, not queued.
        /// </summary>
        public void performFullSync()
        {
            if (syncLocked)
            {
                Logger.Instance.RecordMessage("ElvaTia is on hold while a device finishes syncing", Log.MessageType.Informational);
                return;
            }

            if (_syncThread != null)
            {
                if (_syncThread.IsAlive)
                {
                    return;
                }
            }

            // A background thread does not keep the process alive at exit, so a sync in progress
            // can be cut off when the application closes.
            _syncThread = new Thread(new ThreadStart(Run));
            _syncThread.IsBackground = true;
            _syncThread.Start();
        }

        /// <summary>Event handler that runs when the agent is launched.</summary>
        public void doFullSync(bool waitForTimeStamp)
        {
            // Reset before the lock checks, so a request that is refused still clears any pending
            // loop request.
            reSyncNeeded = false;

            // Cheap check without the monitor, so callers skip waiting on _syncLockCS when a lease
            // or a sync is already visible.
            if (syncLocked)
            {
                return;
            }

            // The whole sync runs inside this monitor; the second check below catches a flag set
            // between the quick check and acquiring the lock.
            lock (_syncLockCS)
            {
                // Setting the flag under the monitor makes this run exclusive: performFullSync and
                // any other doFullSync caller see it and return.
                if (syncLocked)
                {
                    return;
                }
                else
                    syncLocked = true;

                //If we follow a lock - there can be a race condition as outloook takes a second to setup
                if (waitForTimeStamp)
                    Thread.Sleep(1000);

                //Start our sync
                try
                {
                    // If creating the session or logging on fails, the error is logged and the
                    // session is set to null, so the sync passes are skipped but the start and
                    // finish messages are still logged and the flag is still cleared.
                    _rdoSession = RedemptionLoader.new_RDOSession();
                    _rdoSession.Logon(null, null, null, null, null, null);
                }
                catch (Exception e)
                {
                    _rdoSession = null;
                    Logger.Instance.RecordMessage(e, Log.MessageType.Error);
                }

                Logger.Instance.RecordMessage("** Outlook Sync started **", Log.MessageType.Informational);

                if (_rdoSession != null)
                {

                    // The stamp is read once per run, so both passes and every loop turn compare
                    // against the same previous sync time.
                    _todoSyncStamp = readTodoSyncStamp();

                    //try to catch errors so we don't block a device sync session
                    try
                    {
                        do
                        {
                            if (reSyncNeeded)
                            {
                                reSyncNeeded = false;
                            }
                            syncFolders();
                            syncTasks();
                        }
                        while (reSyncNeeded);

                        // The new stamp is written only after both passes finish without an
                        // exception. After a failure the registry keeps the older stamp, so the
                        // next run still treats this run's changes as newer than the last sync.
                        _todoSyncStamp = updateTodoSyncStamp();
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.RecordMessage(e, Log.MessageType.Error);
                    }

                    // Logoff and release run after a failed sync too, because the exception was
                    // caught above. The next run creates a new session.
                    _rdoSession.Logoff();
                    releaseComObject(_rdoSession);
                }

                Logger.Instance.RecordMessage("** Outlook Sync Finished **", Log.MessageType.Informational);

                // Releases the exclusive flag set at the start of the run; this also clears a flag
                // that a device lease set while the sync was running.
                syncLocked = false;
            }
        }

        /// <summary>
        /// Releases an Outlook object. Only COM objects are released, because Mono's
        /// ReleaseComObject throws for any other object.
        /// </summary>
        private static void releaseComObject(object outlookObject)
        {
            // Every RDO object this class takes (folders, items, patterns and sessions) is passed
            // here when the code is done with it.
            if (Marshal.IsComObject(outlookObject))
            {
                Marshal.ReleaseComObject(outlookObject);
            }
        }

        /// <summary>
        /// Thread entry point used by performFullSync. It passes true, so the sync waits one second
        /// before logging on.
        /// </summary>
        private void Run()
        {
            doFullSync(true);
        }

        public void syncFolders()
        {
            Dictionary<string, RDOFolder> outlookFolders = new Dictionary<string, RDOFolder>();
            // Starts at 1 because the default task folder is counted, even though it is not
            // matched to any list in the first loop.
            int outlookFolderCount = 1;
            int todoFolderCount = 0;
            int folderAddedToOutlookCount = 0;
            int folderRemovedFromOutlookCount = 0;
            int folderUpdatedInOutlookCount = 0;
            int folderAddedToTodoCount = 0;
            int folderRemovedFromTodoCount = 0;
            int folderUpdatedInTodoCount = 0;
            int todoDeletedFoldersCount = 0;

            // The default task folder stands for the inbox list. It is put in the map so it gets
            // released with the others, but the second pass skips inbox lists, so no list is ever
            // bound to it here.
            RDOFolder rootFolder = _rdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderTasks);
            // Keys are EntryIDs. The map is the only record of which folders exist in this run,
            // and later lookups by a list's outlookId go through it.
            outlookFolders.Add(rootFolder.EntryID, rootFolder);
            foreach (RDOFolder nRDOFolder in rootFolder.Folders)
            {
                outlookFolders.Add(nRDOFolder.EntryID, nRDOFolder);
                
                //Outlook folders
                outlookFolderCount++;

                //In this case we need to Add this RDOFolder as a TodoList, but need to catch duplicates first
                TodoList todoList = TodoDBManager.Instance.listForOutlookId(nRDOFolder.EntryID);
                if (todoList == null)
                {
                    // The name fallback only accepts a list that is not yet bound. For example,
                    // with a list "Work" bound to folder X, a new Outlook folder "Work" with ID Y
                    // is not matched to it, and a second list named "Work" is created for Y.
                    todoList = TodoDBManager.Instance.listNamed(nRDOFolder.Name);
                    //Do not disturb other lists - changing an existing outlook id can cause multiple outlook tasks to
                    //fold into the wrong todo folder
                    if (todoList != null && todoList.outlookId != null)
                        todoList = null;
                }

                if (todoList == null)
                {
                    // No matching list: a new list is created already bound to this folder, so the
                    // second pass finds its folder and does not create a duplicate.
                    todoList = new TodoList();
                    todoList.name = nRDOFolder.Name;
                    todoList.outlookId = nRDOFolder.EntryID;

                    TodoDBManager.Instance.addList(todoList);
                    //Todo folders
                    folderAddedToTodoCount++;
                }
                else
                {
                    bool updateList = false;

                    // Binding an unbound list found by name. A live list is bound at once. An
                    // archived list is revived only if it has not changed since the last sync, or
                    // if there is no stamp at all.
                    if (todoList.outlookId == null)
                    {
                        if (todoList.isDeleted)
                        {
                            // Example: a list archived locally after the last sync has modDate >
                            // stamp, so it stays deleted and unbound, and the second pass then
                            // deletes nothing, because it has no outlookId.
                            if (todoList.modDate <= _todoSyncStamp || _todoSyncStamp == DateTime.MinValue)
                            {
                                updateList = true;
                                todoList.outlookId = nRDOFolder.EntryID;
                                todoList.isDeleted = false;
                            }
                        }
                        else
                        {
                            updateList = true;
                            todoList.outlookId = nRDOFolder.EntryID;
                        }
                    }

                    if (todoList.name != nRDOFolder.Name)
                    {
                        if (todoList.modDate <= _todoSyncStamp || _todoSyncStamp == DateTime.MinValue)
                        {
                            todoList.name = nRDOFolder.Name;
                            updateList = true;
                        }
                    }

                    // One database write covers a binding change, a revival and a rename together.
                    if (updateList)
                    {
                        TodoDBManager.Instance.updateList(todoList);
                        folderUpdatedInTodoCount++;
                    }
                }
            }

            // Every list returned, archived or live, is visited, so archived lists that still have
            // an Outlook folder can have that folder removed.
            List<TodoList> todoFolders = TodoDBManager.Instance.allLists(true);
            foreach (TodoList nTodoList in todoFolders)
            {
                //Keep track of how many TodoFolders there are
                if (nTodoList.isDeleted)
                {
                    todoDeletedFoldersCount++;
                }
                else
                {
                    todoFolderCount++;
                }

                // The inbox list is represented by the default task folder and is never created,
                // renamed or deleted in Outlook by this pass.
                if (!nTodoList.isInbox)
                {                   
                    RDOFolder outlookFolder = null;
                    // Only folders seen earlier in this run count. A list whose outlookId points
                    // to a folder that is no longer a direct subfolder falls through to the
                    // no-folder branch below.
                    if (nTodoList.outlookId != null && outlookFolders.ContainsKey(nTodoList.outlookId))
                    {
                        outlookFolder = outlookFolders[nTodoList.outlookId];
                    }
                    
                    //Update outlook if the modtimestamp of todo is later than the last sync timestamp
                    if (outlookFolder != null)
                    {
                        // An archived list deletes its Outlook folder whatever its modification
                        // time. The list is then unbound and saved, so later runs no longer look
                        // for that folder.
                        if (nTodoList.isDeleted)
                        {
                            try
                            {
                                // The entry is removed before the folder is deleted, so the
                                // release loop at the end of this method does not touch the
                                // deleted folder.
                                if (outlookFolders.ContainsKey(outlookFolder.EntryID))
                                {
                                    outlookFolders.Remove(outlookFolder.EntryID);
                                }
                                outlookFolder.Delete();
                                releaseComObject(outlookFolder);
                                outlookFolderCount--;
                                folderRemovedFromOutlookCount++;
                                //leave todoDeletedFoldersCount untouched

                                nTodoList.outlookId = null;
                                TodoDBManager.Instance.updateList(nTodoList);
                            }
                            catch (Exception e)
                            {
                                //folder is probably already gone
                                continue;
                            }
                        }
                        else if (nTodoList.modDate > _todoSyncStamp)
                        {
                            if (outlookFolder.Name != nTodoList.name)
                            {
                                outlookFolder.Name = nTodoList.name;
                                outlookFolder.Save();
                                folderUpdatedInOutlookCount++;
                            }
                        }
                    }
                    else if (!nTodoList.isDeleted)
                    {
                        //Add new Todo folders only if they have a modtiem stamp >= the last sync stamp
                        if (nTodoList.modDate > _todoSyncStamp)
                        {
                            int tries = 1;
                            string tryName = nTodoList.name;
                            bool added = false;
                            // Each failed attempt adds a numeric suffix to the last name tried,
                            // not to the original name: "Work" becomes "Work (1)", then "Work (1)
                            // (2)". Since tries starts at 1 and the loop stops once it reaches 20,
                            // there are at most 19 attempts. If all fail, the list is left
                            // unchanged and unbound.
                            while (added == false && tries < 20)
                            {
                                try
                                {
                                    // IPF.Task makes the new subfolder a task folder under the
                                    // default task folder. Only a COMException, here taken as a
                                    // name clash, is retried; other errors end the whole sync run.
                                    outlookFolder = rootFolder.Folders.Add(tryName, "IPF.Task");
                                    outlookFolders.Add(outlookFolder.EntryID, outlookFolder);
                                    nTodoList.outlookId = outlookFolder.EntryID;
                                    // When a suffixed name was used, the list takes that name, so
                                    // the next run finds the names already equal and does not try
                                    // to rename.
                                    if (!nTodoList.name.Equals(tryName))
                                    {
                                        nTodoList.name = tryName;
                                    }

                                    // Saving the binding right away ties the list to the new
                                    // folder; syncTasks then files that list's tasks into it.
                                    TodoDBManager.Instance.updateList(nTodoList);
                                    added = true;
                                    outlookFolderCount++;
                                    folderAddedToOutlookCount++;
                                }
                                catch (COMException err)
                                {
                                    //This name exists
                                    tryName = String.Format("{0} ({1})", tryName, tries++);
                                }
                            }
                        }
                        else
                        {
                            //This is possible after a local copy of the todo list got archived, and it's
                            //tasks got updated to the inbox
                            nTodoList.outlookId = null;
                            // The binding is cleared and saved before the delete, so the archived
                            // record no longer carries an outlookId and later runs do not try to
                            // delete a folder for it.
                            TodoDBManager.Instance.updateList(nTodoList);

                            TodoDBManager.Instance.deleteList(nTodoList.identifier, false);
                            // Moves the count from live lists to removed lists, because the list
                            // was counted as live at the top of this loop turn.
                            todoFolderCount--;
                            folderRemovedFromTodoCount++;
                        }
                    }
                }
            }

            // Releases the root and every subfolder still in the map, including folders created in
            // this run. syncTasks fetches its own fresh folder objects.
            foreach (RDOFolder rootFolderValue in outlookFolders.Values)
            {
                releaseComObject(rootFolderValue);
            }

            {
                // The totals are net counts for this run. Folders and lists added or removed in
                // this pass are already counted in or out.
                Logger.Instance.RecordMessage(String.Format(
                    "Syncing folders done: {0} Outlook folders, {1} Todo lists, {2} Todo deleted lists (archived)",
                    outlookFolderCount, todoFolderCount, todoDeletedFoldersCount), Log.MessageType.Informational);
                
                if (folderAddedToOutlookCount > 0)
                {
                    Logger.Instance.RecordMessage(String.Format("Folders added to Outlook: {0}",
                        folderAddedToOutlookCount), Log.MessageType.Informational);
                }

                if (folderRemovedFromOutlookCount > 0)
                {
                    Logger.Instance.RecordMessage(String.Format("Folders removed from Outlook: {0}",
                        folderRemovedFromOutlookCount), Log.MessageType.Informational);
                }

                if (folderUpdatedInOutlookCount > 0)
                {
                    Logger.Instance.RecordMessage(String.Format("Folders updated in Outlook: {0}",
                        folderUpdatedInOutlookCount), Log.MessageType.Informational);
                }

                if (folderAddedToTodoCount > 0)
                {
                    Logger.Instance.RecordMessage(String.Format("Folders added to Todo: {0}",
                        folderAddedToTodoCount), Log.MessageType.Informational);
                }

                if (folderRemovedFromTodoCount > 0)
                {
                    Logger.Instance.RecordMessage(String.Format("Folders removed from Todo: {0}",
                        folderRemovedFromTodoCount), Log.MessageType.Informational);
                }

                if (folderUpdatedInTodoCount > 0)
                {
                    Logger.Instance.RecordMessage(String.Format("Folders updated in Todo: {0}",
                        folderUpdatedInTodoCount), Log.MessageType.Informational);
                }
            }

        }
        public void syncTasks()
        {

            Dictionary<string, RDOFolder> outlookFolders = new Dictionary<string, RDOFolder>();
            RDOFolder rootFolder = _rdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderTasks);
            outlookFolders.Add(rootFolder.EntryID, rootFolder);
            foreach (RDOFolder nRDOFolder in rootFolder.Folders)
            {
                outlookFolders.Add(nRDOFolder.EntryID, nRDOFolder);
            }

            // Used as a set of EntryIDs seen in Outlook in this run; the values only repeat the
            // keys.
            Dictionary<string, string> foundTasksOutlookIndex = new Dictionary<string, string>();

            int outlookTaskCount = 0;
            int todoTaskCount = 0;
            int todoDeletedTaskCount = 0;
            int taskAddedToOutlookCount = 0;
            int taskRemovedFromOutlookCount = 0;
            int taskUpdatedInOutlookCount = 0;
            int taskAddedToTodoCount = 0;
            int taskRemovedFromTodoCount = 0;
            int taskUpdatedInTodoCount = 0;
            
            // Both indexes are built once from the database before the first pass, so lookups cost
            // no database query for each item.
            Dictionary<string, Task> todoTasksOutlookIndex = TodoDBManager.Instance.allTasksByOutlookId(true);
            Dictionary<string, TodoList> todoListsIndex = TodoDBManager.Instance.allListsByIdentifier(true);

            foreach (RDOFolder aRDOFolder in outlookFolders.Values)
            {
                RDOItems calItems = aRDOFolder.Items;
                ((_IMAPITable)calItems.MAPITable).Columns = OutlookTask.Columns;
                foreach (RDOTaskItem rdoTask in calItems)
                {
                    outlookTaskCount++;
                    // Recorded for every item, whatever happens to it below, so that the second
                    // pass can tell live Outlook items from stale IDs.
                    foundTasksOutlookIndex.Add(rdoTask.EntryID, rdoTask.EntryID);

                    Task aTask = null;
                    if (todoTasksOutlookIndex.ContainsKey(rdoTask.EntryID))
                    {
                        aTask = todoTasksOutlookIndex[rdoTask.EntryID];
                    }

                    DateTime rdoTaskModified = rdoTask.LastModificationTime;
                    // The stamp is kept in UTC, while LastModificationTime is compared here in
                    // local time. For example, a stamp of 14:00 UTC on a machine at UTC+2 becomes
                    // 16:00 local, so an item modified at 15:30 local counts as older.
                    DateTime _todoSyncStampLocal = _todoSyncStamp.ToLocalTime();
                    if (aTask == null)
                    {
                        // An item with no matching task is added to the database as new.
                        // updateTaskWithRDOTask with false calls addTask and skips the
                        // notification lookup.
                        aTask = new Task();
                        updateTaskWithRDOTask(aTask, rdoTask, false);
                        taskAddedToTodoCount++;
                    }
                    else if (rdoTaskModified.CompareTo(_todoSyncStampLocal) > 0)
                    {
                        //Multi device support - only update todo from Outlook if the modTime of the task is later than
                        //the modTime of the task record
                        if (aTask.modDate <= _todoSyncStamp)
                        {
                            updateTaskWithRDOTask(aTask, rdoTask, true);
                            taskUpdatedInTodoCount++;
                        }
                    }
                    else
                    {
                        // Neither side changed content, but the item may have been moved between
                        // folders in Outlook. The two checks below compare the item's current
                        // folder with the folder its task's list points to.
                        bool removeFromTodoAndAddToOutlookAndFolder = false;
                        TodoList todoList = null;
                        if (todoListsIndex.ContainsKey(aTask.todoList))
                        {
                            todoList = todoListsIndex[aTask.todoList];
                        }
                        if (todoList != null)
                        {
                            // The task sits in the inbox list, but the item is in a subfolder.
                            if (todoList.isInbox && aRDOFolder != rootFolder)
                            {
                                removeFromTodoAndAddToOutlookAndFolder = true;
                            }
                            // The task's list is bound to a different folder than the one holding
                            // the item.
                            if (todoList.outlookId != null && !todoList.outlookId.Equals(aRDOFolder.EntryID))
                            {
                                removeFromTodoAndAddToOutlookAndFolder = true;
                            }

                            // A moved item is reloaded only when the task has not changed since
                            // the last sync. updateTaskWithRDOTask then reassigns the task's list
                            // from the item's parent folder.
                            if (removeFromTodoAndAddToOutlookAndFolder && aTask.modDate <= _todoSyncStamp)
                            {
                                updateTaskWithRDOTask(aTask, rdoTask, true);
                                taskUpdatedInTodoCount++;
                            }
                        }
                    }

                    // Each item is released as soon as it has been handled, so COM references do
                    // not pile up across large folders.
                    releaseComObject(rdoTask);
                    releaseComObject(calItems);
                }
            }
            // The indexes are only valid for the first pass. The second pass rereads every task
            // from the database, because the first pass has just changed many of them.
            todoTasksOutlookIndex.Clear();
            todoListsIndex.Clear();
            // Recurring tasks completed in Outlook are handed over in one batch before the second
            // pass reads the database, so that pass works on whatever processCompletedTasks left
            // in the database.
            if (_recurringTasksToProcess.Count > 0)
            {
                TodoDBManager.Instance.processCompletedTasks(_recurringTasksToProcess);
                _recurringTasksToProcess.Clear();
            }

            // Every task from the database, archived or live, goes through the second pass.
            List<Task> todoTasks = TodoDBManager.Instance.allTasks(true);
            foreach (Task aTask in todoTasks)
            {
                bool foundInOutlook = false;
                // A task counts as found only if its ID was seen in Outlook during this run; an ID
                // for an item that has since disappeared counts as not found.
                if (aTask.outlookId != null && foundTasksOutlookIndex.ContainsKey(aTask.outlookId))
                {
                    foundInOutlook = true;
                }

                // No live Outlook item for this task. Archived tasks are only counted. A live task
                // either lost its item in Outlook or never had one.
                if (!foundInOutlook)
                {
                    //Keep track of how many TodoTasks there are
                    if (aTask.isDeleted)
                    {
                        todoDeletedTaskCount++;
                    }
                    else
                    {
                        todoTaskCount++;
                        //This is a stale outlook id
                        if (aTask.outlookId != null)
                        {
                            if (aTask.modDate <= _todoSyncStamp)
                            {
                                aTask.outlookId = null;
                                //Added one last descriptive message to the failure of the task to assign a new outlook id
                                TodoDBManager.Instance.updateTask(aTask, ModId.Outlook, true);

                                //This will delete the todo task if the outlook id is not fixed via validation
                                TodoDBManager.Instance.deleteTask(aTask.identifier, ModId.Outlook);
                                // Moves the count from live tasks to removed tasks; the task was
                                // counted as live just above.
                                todoTaskCount--;
                                taskRemovedFromTodoCount++;
                                continue;

                            }
                            else
                            {
                                aTask.outlookId = null;
                            }
                        }


                        // Picks the target folder. A task in an archived list goes to the inbox
                        // list and the default folder. An inbox task goes to the default folder, a
                        // task in a bound list goes to that list's folder if the folder is in the
                        // map, and any other task goes to the default folder.
                        TodoList todoList = TodoDBManager.Instance.listForIdentifier(aTask.todoList);
                        RDOFolder outlookFolder;

                        if (todoList != null)
                        {
                            if (todoList.isDeleted)
                            {
                                outlookFolder = rootFolder;
                                // The task's own list is moved to the inbox and saved right away,
                                // so that updateRDOTaskWithTask, which reads the list again by
                                // identifier, files the item under the inbox.
                                aTask.todoList = TodoDBManager.Instance.InboxList.identifier;
                                TodoDBManager.Instance.updateTask(aTask, ModId.Outlook, true);

                                taskUpdatedInTodoCount++;
                                
                            }
                            else if (todoList.isInbox)
                            {
                                outlookFolder = rootFolder;
                            }
                            else if (outlookFolders.ContainsKey(todoList.outlookId))
                            {
                                outlookFolder = outlookFolders[todoList.outlookId];

                            }
                            else
                            {
                                outlookFolder = rootFolder;
                            }

                            RDOItems rdoItems = outlookFolder.Items;
                            if (rdoItems != null)
                            {
                                // Creates an empty item in the chosen folder.
                                // updateRDOTaskWithTask fills it, saves it, moves it if its list
                                // requires, and writes the new EntryID back to the task.
                                RDOTaskItem rdoTask = (RDOTaskItem)rdoItems.Add("IPM.Task");
                                updateRDOTaskWithTask(rdoTask, aTask);
                                taskAddedToOutlookCount++;
                                outlookTaskCount++;
                            }
                            else
                            {
                                Logger.Instance.RecordMessage("Unable to locate target Outlook folder for task: " + aTask.name, Log.MessageType.Error);
                            }
                        }
                        else
                        {
                            // A task whose list cannot be found gets no Outlook item. It stays
                            // unbound and is tried again on every run until its list resolves.
                            Logger.Instance.RecordMessage("Unable to locate target Outlook folder for task: " + aTask.name, Log.MessageType.Error);                            
                            continue;
                        }
                    }
                }
                else
                {
                    if (!aTask.isDeleted)
                        todoTaskCount++;

                    // The task is archived locally and its item still exists. The item is deleted
                    // whatever the modification times, and the task is unbound so that the next
                    // run just counts it.
                    if (aTask.isDeleted)
                    {
                        todoDeletedTaskCount++;

                        //Update outlook if the modtimestamp of todo is later than the last sync timestamp
                        try
                        {
                            // If the item cannot be opened or deleted, the error is only logged
                            // and the task keeps its outlookId, so the delete is tried again on
                            // the next run.
                            RDOTaskItem rdoTask = (RDOTaskItem)_rdoSession.GetMessageFromID(aTask.outlookId);
                            if (rdoTask != null)
                            {
                                rdoTask.Delete();

                                if (foundTasksOutlookIndex.ContainsKey(aTask.outlookId))
                                {
                                    // Removes the deleted item from the set, so the set matches
                                    // what is still in Outlook.
                                    foundTasksOutlookIndex.Remove(aTask.outlookId);
                                }
                                aTask.outlookId = null;
                                TodoDBManager.Instance.updateTask(aTask, ModId.Outlook, true);

                                releaseComObject(rdoTask);

                                outlookTaskCount--;
                                taskRemovedFromOutlookCount++;
                                //leave todoDeletedTaskCount untouched
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.RecordMessage(String.Format("Exception updating Outlook task: {0}", e.Message), Log.MessageType.Error);
                        }
                    }
                    //Update outlook if the modtimestamp of todo is later than the last sync timestamp
                    else if (aTask.modDate > _todoSyncStamp)
                    {
                        try
                        {
                            RDOTaskItem rdoTask = (RDOTaskItem)_rdoSession.GetMessageFromID(aTask.outlookId);
                            if (rdoTask != null)
                            {
                                //This can be a local modified date change - so only continue if the modapp was not
                                //outlook
                                if (aTask.modId != ModId.Outlook)
                                {
                                    updateRDOTaskWithTask(rdoTask, aTask);
                                    taskUpdatedInOutlookCount++;
                                }
                                releaseComObject(rdoTask);
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Instance.RecordMessage(String.Format("Exception updating Outlook task: {0}", e.Message), Log.MessageType.Error);
                        }
                    }
                }
            }

            // Releases the folder objects fetched at the start of this method, including the
            // default task folder.
            foreach (RDOFolder aRDOFolder in outlookFolders.Values)
            {
                releaseComObject(aRDOFolder);
            }

            // Net totals for this run: items deleted from Outlook are subtracted from the Outlook
            // count, and items created are added.
            Logger.Instance.RecordMessage(String.Format(
                    "Syncing tasks done: {0} Outlook tasks, {1} Todo tasks, {2} Todo deleted tasks (archived)",
                    outlookTaskCount, todoTaskCount, todoDeletedTaskCount), Log.MessageType.Informational);

            if (taskAddedToOutlookCount > 0)
            {
                Logger.Instance.RecordMessage(String.Format("Tasks added to Outlook: {0}",
                    taskAddedToOutlookCount), Log.MessageType.Informational);
            }

            if (taskRemovedFromOutlookCount > 0)
            {
                Logger.Instance.RecordMessage(String.Format("Tasks removed from Outlook: {0}",
                    taskRemovedFromOutlookCount), Log.MessageType.Informational);
            }

            if (taskUpdatedInOutlookCount > 0)
            {
                Logger.Instance.RecordMessage(String.Format("Tasks updated in Outlook: {0}",
                    taskUpdatedInOutlookCount), Log.MessageType.Informational);
            }

            if (taskAddedToTodoCount > 0)
            {
                Logger.Instance.RecordMessage(String.Format("Tasks added to Todo: {0}",
                    taskAddedToTodoCount), Log.MessageType.Informational);
            }

            if (taskRemovedFromTodoCount > 0)
            {
                Logger.Instance.RecordMessage(String.Format("Tasks removed from Todo: {0}",
                    taskRemovedFromTodoCount), Log.MessageType.Informational);
            }

            if (taskUpdatedInTodoCount > 0)
            {
                Logger.Instance.RecordMessage(String.Format("Tasks updated in Todo: {0}",
                    taskUpdatedInTodoCount), Log.MessageType.Informational);
            }
                
        }

        /// <summary>
        /// Copies one Outlook item's fields into a task, then saves the task with ModId.Outlook:
        /// updateTask when the flag is true, or addTask when it is false. The due date is set
        /// before the recurrence, because the monthly mapping in
        /// setTaskRecurrenceWithRDOTaskRecurrence compares the pattern's day against task.dueDate.
        /// </summary>
        public void updateTaskWithRDOTask(Task aTask, RDOTaskItem rdoTask, bool updateTask)
        {
            // Outlook dates on or after this point are treated as "no date" and stored as
            // DateTime.MinValue, which is how the rest of this class marks an empty date.
            DateTime epochRDOMax = new DateTime(4400, 1, 1);

            Logger.Instance.RecordMessage(String.Format("Updating Todo task from outlook: {0}:{1}", aTask.name, aTask.identifier),
                Log.MessageType.Informational);

            aTask.name = rdoTask.Subject;
            // A task with a time of day keeps its full due date when Outlook's due date falls on
            // the same calendar day. For example, a task due at 09:30 on a given day keeps 09:30
            // if Outlook shows that same day, but if Outlook shows the next day it takes Outlook's
            // date and drops the time.
            if (rdoTask.DueDate < epochRDOMax)
            {
                if (aTask.hasTime)
                {
                    if (!DateTimeUtils.CompareEqualNoTime(aTask.dueDate, rdoTask.DueDate))
                    {
                        aTask.hasTime = false;
                        aTask.dueDate = rdoTask.DueDate;
                    }
                }
                else
                {
                    aTask.dueDate = rdoTask.DueDate;
                    aTask.hasTime = false;
                }
            }
            else
            {
                aTask.dueDate = DateTime.MinValue;
                aTask.hasTime = false;
            }

            if (rdoTask.Complete == true)
            {
                // The recurrence checked here is the one the task held before this call, because
                // the pattern is read from Outlook further down. A recurring task that moves from
                // open to complete is queued for the batch run in syncTasks.
                if (!aTask.isComplete && aTask.recurrence != 0)
                {
                    //If we ignore calling processCompleteTasks it adds 50 - 200 msecs to the todo iteration
                    aTask.completionDate = rdoTask.DateCompleted;
                    _recurringTasksToProcess.Add(aTask.identifier); 
                }
                else
                {
                    // For non-recurring tasks, or tasks already complete, only the completion date
                    // is copied.
                    aTask.completionDate = rdoTask.DateCompleted;
                }
            }
            else
            {
                // An item that is not complete clears the completion date, which reopens a task
                // completed locally.
                aTask.completionDate = DateTime.MinValue;
            }

            if (rdoTask.StartDate < epochRDOMax)
            {
                aTask.startDate = rdoTask.StartDate;
            }
            else
            {
                aTask.startDate = DateTime.MinValue;
            }

            switch (rdoTask.Importance)
            {
                case 2:
                    aTask.priority = 1;
                    break;
                case 1:
                    aTask.priority = 5;
                    break;
                case 0:
                default:
                    aTask.priority = 9;
                    break;
            }

            // Binds the task to this item's EntryID, which is how later runs find it in
            // allTasksByOutlookId.
            aTask.outlookId = rdoTask.EntryID;
            aTask.tags = rdoTask.Categories;

            // A body that is only whitespace clears the note, while any other body is stored
            // untrimmed, exactly as Outlook has it.
            if (rdoTask.Body != null)
            {
                string mes = rdoTask.Body.Trim();
                if (mes.Length > 0)
                {
                    aTask.note = rdoTask.Body;
                }
                else
                {
                    aTask.note = null;
                }
            }
            else
            {
                aTask.note = null;
            }

            // Any task loaded from an existing Outlook item is live, even if it was archived
            // locally.
            aTask.isDeleted = false;

            if (rdoTask.IsRecurring)
            {
                // The recurrence is rebuilt on every load, so a pattern changed in Outlook
                // replaces the stored recurrence code and text.
                RDORecurrencePattern pattern = rdoTask.GetRecurrencePattern();
                setTaskRecurrenceWithRDOTaskRecurrence(aTask, pattern);
                releaseComObject(pattern);
            }
            else
            {
                aTask.recurrence = 0;
                aTask.advancedRecurrence = null;
            }


            //this only supports 1 notification so far
            if (rdoTask.ReminderSet)
            {
                // Only new tasks skip the lookup, since an unsaved task has no notifications yet.
                // When the item has no reminder set, existing notifications are left as they are.
                Notification existingNotification = null;
                if (updateTask)
                {
                    existingNotification = TodoDBManager.Instance.firstNotificationForTaskIdentifier(aTask.identifier);
                }

                if (existingNotification == null)
                {
                    // A new task gets its identifier here, so the notification can refer to it
                    // before addTask stores the task.
                    if (aTask.identifier == null)
                    {
                        aTask.identifier = System.Guid.NewGuid().ToString();
                    }

                    existingNotification = new Notification();
                    existingNotification.taskId = aTask.identifier;
                    existingNotification.triggerDate = rdoTask.ReminderTime;
                    existingNotification.triggerOffset = 0;

                    TodoDBManager.Instance.addNotification(existingNotification);
                }
                else
                {
                    existingNotification.triggerDate = rdoTask.ReminderTime;
                    existingNotification.triggerOffset = 0;
                    TodoDBManager.Instance.updateNotification(existingNotification, true);
                }
            }

            // The item's parent folder decides the list: a folder bound to a list puts the task
            // there, and any other folder, including the default task folder, puts it in the inbox
            // list, which is created if missing.
            RDOFolder rdoFolder = (RDOFolder)rdoTask.Parent;
            TodoList todoList = TodoDBManager.Instance.listForOutlookId(rdoFolder.EntryID);
            if (todoList != null)
            {
                aTask.todoList = todoList.identifier;
            }
            else
            {
                TodoList inboxList = TodoDBManager.Instance.InboxList;
                if (inboxList == null)
                    inboxList = TodoDBManager.Instance.createInboxList();
                
                aTask.todoList = inboxList.identifier;
            }
         
            releaseComObject(rdoFolder);

            // ModId.Outlook marks the change as coming from Outlook, which is what keeps syncTasks
            // from pushing it straight back.
            if (updateTask)
            {
                TodoDBManager.Instance.updateTask(aTask, ModId.Outlook, true);
            }
            else
            {
                TodoDBManager.Instance.addTask(aTask, ModId.Outlook);
            }
        }

        /// <summary>
        /// Writes a task's fields into an Outlook item, saves it, moves it to the folder of the
        /// task's list when it sits elsewhere, and stores the resulting EntryID on the task. Moving
        /// an item gives it a new EntryID, so the ID is taken from the moved copy whenever a move
        /// happens.
        /// </summary>
        public void updateRDOTaskWithTask(RDOTaskItem item, Task aTask)
        {
            Logger.Instance.RecordMessage(String.Format("Updating outlook task from task: {0}:{1}", aTask.name, aTask.identifier),
                Log.MessageType.Informational);

            item.Subject = aTask.name;
            if (aTask.startDate == DateTime.MinValue)
            {
                item.StartDate = DateTime.MinValue;
            }
            else
            {
                item.StartDate = aTask.startDate;
            }
            if (aTask.dueDate == DateTime.MinValue)
            {
                item.DueDate = DateTime.MinValue;
            }
            else
            {
                item.DueDate = aTask.dueDate;
            }
            // A task that is not complete clears both the completed flag and the completion date
            // in Outlook.
            if (!aTask.isComplete)
            {
                item.Complete = false;
                item.DateCompleted = DateTime.MinValue;
            }
            else
            {
                item.DateCompleted = aTask.completionDate;
                item.Complete = true;
            }

            // The reverse of the importance mapping in updateTaskWithRDOTask. Priorities other
            // than 1 and 5 become importance 0, so for example a priority of 3 comes back from
            // Outlook as 9.
            switch (aTask.priority)
            {
                case 1:
                    item.Importance = 2;
                    break;
                case 5:
                    item.Importance = 1;
                    break;
                case 9:
                default:
                    item.Importance = 0;
                    break;
            }

            item.Categories = aTask.tags;

            // An empty or null note clears the item body.
            if (aTask.note == null || aTask.note.Length == 0)
            {
                item.Body = null;
            }
            else
            {
                item.Body = aTask.note;
            }

            // Codes 0 and 100 mean no recurrence in Outlook, so an existing pattern is removed. A
            // failure to clear it is only logged, and the rest of the fields are still saved.
            if (aTask.recurrence == 0 || 
                aTask.recurrence == 100)
            {
                if (item.IsRecurring)
                {
                    try
                    {
                        item.ClearRecurrencePattern();
                    }
                    catch (Exception e)
                    {
                        Logger.Instance.RecordMessage("Error clearing recurrence on task", Log.MessageType.Warning);
                        Logger.Instance.RecordMessage(String.Format("Exception: {0} - {1}", e.Message, e), Log.MessageType.Error);
                    }                    
                }
            }
            else
            {
                // Every other code asks the helpers to fill the item's pattern. A false result is
                // only logged as a warning, and the item is saved either way.
                RDORecurrencePattern pattern = item.GetRecurrencePattern();

                bool isRecurring = setRDOTaskRecurrenceWithTaskRecurrence(pattern, aTask);
                if (isRecurring)
                {
                    Logger.Instance.RecordMessage("Recurrence was set on Outlook task", Log.MessageType.Informational);
                }
                else
                {
                    Logger.Instance.RecordMessage("Recurrence was not set on Outlook task", Log.MessageType.Warning);
                }

                releaseComObject(pattern);
            }

            // Only the first notification is mirrored. A completed task has its reminder turned
            // off, and a task with no notification leaves the item's reminder unchanged.
            Notification notification = TodoDBManager.Instance.firstNotificationForTaskIdentifier(aTask.identifier);
            if (notification != null)
            {
                if (!aTask.isComplete)
                {
                    item.ReminderTime = notification.triggerDate;
                    item.ReminderSet = true;
                }
                else
                {
                    item.ReminderTime = DateTime.MinValue;
                    item.ReminderSet = false;
                }
            }

            // Saving before reading EntryID and Parent makes both refer to the stored item. A new
            // item created by syncTasks is first persisted here.
            item.Save();

            string newOutlookId = item.EntryID;
            TodoList todoList = TodoDBManager.Instance.listForIdentifier(aTask.todoList);
            RDOFolder taskParent = (RDOFolder)item.Parent;
            string taskParentId = taskParent.EntryID;
            releaseComObject(taskParent);

            // Inbox tasks belong in the default task folder; an item found anywhere else is moved
            // there.
            if (todoList.isInbox == true)
            {
                //Move the task to the default task folder - if its not already
                RDOFolder defaultFolder = _rdoSession.GetDefaultFolder(rdoDefaultFolders.olFolderTasks);
                if (!taskParentId.Equals(defaultFolder.EntryID))
                {
                    RDOTaskItem newTask = (RDOTaskItem)item.Move(defaultFolder);
                    newOutlookId = newTask.EntryID;
                }
                releaseComObject(defaultFolder);
            }
            else
            {
                // A task in a bound list is moved to that list's folder when it sits elsewhere. If
                // the folder cannot be opened, the item stays where it is and keeps its current
                // ID.
                if (todoList.outlookId != taskParentId)
                {
                    RDOFolder outlookFolder = null;
                    try
                    {
                        outlookFolder = _rdoSession.GetFolderFromID(todoList.outlookId);
                    }
                    catch (Exception)
                    {
                        outlookFolder = null;
                    }

                    if (outlookFolder != null)
                    {
                        RDOTaskItem newTask = (RDOTaskItem)item.Move(outlookFolder);
                        newOutlookId = newTask.EntryID;
                        releaseComObject(outlookFolder);
                    }

                }
            }

            aTask.outlookId = newOutlookId;
            TodoDBManager.Instance.updateTask(aTask, ModId.Outlook, false);
        }

        /// <summary>
        /// Turns an Outlook recurrence pattern into the task's recurrence code and
        /// advancedRecurrence text, in forms that setRDOTaskRecurrenceWithTaskRecurrence can turn
        /// back into a pattern. Patterns it can't express get code 50 and descriptive text. It
        /// returns true on every path, and its only caller ignores the result.
        /// </summary>
        private bool setTaskRecurrenceWithRDOTaskRecurrence(Task task, RDORecurrencePattern pattern)
        {
            Logger.Instance.RecordMessage(String.Format("Task will recurr: {0}",
                pattern.Description), Log.MessageType.Informational);

            Logger.Instance.RecordMessage(String.Format("Month of year = {0}",
                pattern.MonthOfYear), Log.MessageType.Informational);

            Logger.Instance.RecordMessage(String.Format("Day of month = {0}",
                pattern.DayOfMonth), Log.MessageType.Informational);

            Logger.Instance.RecordMessage(String.Format("Interval = {0}",
                pattern.Interval), Log.MessageType.Informational);

            Logger.Instance.RecordMessage(String.Format("Instance = {0}",
                pattern.Instance), Log.MessageType.Informational);

            switch (pattern.RecurrenceType)
            {
                case rdoRecurrenceType.olRecursDaily:
                    Logger.Instance.RecordMessage("Recurring type is Daily", Log.MessageType.Informational);
                    // A daily pattern with mask 62 covers Monday to Friday (2+4+8+16+32 in the
                    // mapping of rdoDayOfWeekForDateDayOfWeek) and is stored as "Every Weekday".
                    if (pattern.DayOfWeekMask == 62)
                    {
                        Logger.Instance.RecordMessage("Recurring every weekday", Log.MessageType.Informational);
                        task.recurrence = 50;
                        task.advancedRecurrence = String.Format("Every Weekday");
                    }
                    else if (pattern.Interval > 0)
                    {

                        // REgenerate picks 150, and 50 otherwise; the log messages call these
                        // after completion date and after due date. For example, an interval of 3
                        // with REgenerate gives 150 and "Every 3 days".
                        if (pattern.REgenerate)
                        {
                            task.recurrence = 150;
                            Logger.Instance.RecordMessage(String.Format("Recurring every {0} days after completion date", pattern.Interval),
                                Log.MessageType.Informational);
                        }
                        else
                        {
                            task.recurrence = 50;
                            Logger.Instance.RecordMessage(String.Format("Recurring every {0} days after due date", pattern.Interval),
                                Log.MessageType.Informational);
                        }
                        task.advancedRecurrence = String.Format("Every {0} days", pattern.Interval);
                    }
                    else //This case should not happen, but just in case use better options
                    {
                        // Fallback for an interval of zero or less. Code 4 is what
                        // setRecurrencePatternForTaskSimple turns back into daily with interval 1.
                        task.recurrence = 4;
                        task.advancedRecurrence = null;
                        Logger.Instance.RecordMessage(String.Format("Recurring daily", pattern.Interval),
                            Log.MessageType.Informational);
                    }
                    break;
                case rdoRecurrenceType.olRecursWeekly:
                    Logger.Instance.RecordMessage("Recurring type is Weekly", Log.MessageType.Informational);
                    // A plain weekly pattern, with interval 1 and no REgenerate, is kept as a day
                    // list, so the exact weekdays survive.
                    if (pattern.Interval == 1 && pattern.REgenerate == false)
                    {
                        if (pattern.DayOfWeekMask == 62)
                        {
                            task.recurrence = 50;
                            task.advancedRecurrence = String.Format("Every Weekday");
                        }
                        else if (pattern.DayOfWeekMask == 65)
                        {
                            task.recurrence = 50;
                            // Mask 65 is Sunday (1) plus Saturday (64).
                            task.advancedRecurrence = String.Format("Every Weekend");
                        }
                        else
                        {
                            task.recurrence = 50;
                            //Complex weekly recurrence needs to be composed
                            StringBuilder buffer = new StringBuilder();
                            buffer.Append("Every ");

                            if ((pattern.DayOfWeekMask & 2) == 2)
                            {
                                buffer.Append(" Mon");
                            }
                            if ((pattern.DayOfWeekMask & 4) == 4)
                            {
                                buffer.Append(" Tue");
                            }
                            if ((pattern.DayOfWeekMask & 8) == 8)
                            {
                                buffer.Append(" Wed");
                            }
                            if ((pattern.DayOfWeekMask & 16) == 16)
                            {
                                buffer.Append(" Thu");
                            }
                            if ((pattern.DayOfWeekMask & 32) == 32)
                            {
                                buffer.Append(" Fri");
                            }
                            if ((pattern.DayOfWeekMask & 64) == 64)
                            {
                                buffer.Append(" Sat");
                            }
                            if ((pattern.DayOfWeekMask & 1) == 1)
                            {
                                buffer.Append(" Sun");
                            }

                            task.advancedRecurrence = buffer.ToString();
                        }
                    }
                    else if (pattern.Interval > 1)
                    {
                        if (pattern.REgenerate)
                        {
                            task.recurrence = 150;
                            Logger.Instance.RecordMessage(String.Format("Recurring every {0} weeks after completion date", pattern.Interval),
                                Log.MessageType.Informational);
                        }
                        else
                        {
                            task.recurrence = 50;
                            Logger.Instance.RecordMessage(String.Format("Recurring every {0} weeks after due date", pattern.Interval),
                                Log.MessageType.Informational);
                        }
                        task.advancedRecurrence = String.Format("Every {0} weeks", pattern.Interval);
                    }
                    else //This case should not happen, but just in case use better options
                    {
                        // Reached for interval 1 with REgenerate, or an interval below 1. Codes
                        // 101 and 1 map back to weekly on the due date's weekday, with REgenerate
                        // on or off respectively.
                        if (pattern.REgenerate)
                        {
                            task.recurrence = 101;
                        }
                        else
                        {
                            task.recurrence = 1;
                        }
                        task.advancedRecurrence = null;
                        Logger.Instance.RecordMessage(String.Format("Recurring weekly", pattern.Interval),
                            Log.MessageType.Informational);
                    }
                    break;
                case rdoRecurrenceType.olRecursMonthly:
                    Logger.Instance.RecordMessage("Recurring type is Monthly", Log.MessageType.Informational);
                    // A monthly pattern whose day matches the task's due day is stored as a
                    // whole-month interval. This relies on the due date having been set before
                    // updateTaskWithRDOTask reaches the recurrence.
                    if (pattern.DayOfMonth == task.dueDate.Day) //Whole months from the due date
                    {
                        if (pattern.Interval > 0)
                        {
                            if (pattern.REgenerate)
                            {
                                task.recurrence = 150;
                                Logger.Instance.RecordMessage(String.Format("Recurring every {0} months after completion date", pattern.Interval),
                                    Log.MessageType.Informational);
                            }
                            else
                            {
                                task.recurrence = 50;
                                Logger.Instance.RecordMessage(String.Format("Recurring every {0} months after due date", pattern.Interval),
                                    Log.MessageType.Informational);
                            }
                            task.advancedRecurrence = String.Format("Every {0} months", pattern.Interval);
                        }
                        else
                        {
                            // An interval of zero or less falls back to code 2, which maps back to
                            // monthly with interval 1 on the due day.
                            task.recurrence = 2;
                            task.advancedRecurrence = null;
                            Logger.Instance.RecordMessage(String.Format("Recurring monthly", pattern.Interval),
                                Log.MessageType.Informational);
                        }

                    }
                    else
                    {
                        //Do default recurrence since we can't reproduce the wacky monthly recurrence in outlook
                        task.recurrence = 50;
                        // Any other monthly day is not reproduced; the pattern's description is
                        // kept in the text under code 50.
                        task.advancedRecurrence = String.Format("Outlook monthly {0}", pattern.Description);

                        Logger.Instance.RecordMessage("Unsupported Outlook recurrence, flagging to not recur in Todo",
                            Log.MessageType.Informational);
                    }
                    break;
                case rdoRecurrenceType.olRecursMonthNth:
                    {
                        Logger.Instance.RecordMessage("Recurring type is MonthyNth", Log.MessageType.Informational);
                        string dayOfWeek = null;
                        string dayOfMonth = null;
                        // Only interval 1 is spelled out, and only for a mask holding a single
                        // day, because the switch has no case for combined masks such as 62.
                        if (pattern.Interval == 1)
                        {
                            int mask = pattern.DayOfWeekMask;
                            switch (mask)
                            {
                                case 2:
                                    dayOfWeek = "Monday";
                                    break;
                                case 4:
                                    dayOfWeek = "Tuesday";
                                    break;
                                case 8:
                                    dayOfWeek = "Wednesday";
                                    break;
                                case 16:
                                    dayOfWeek = "Thursday";
                                    break;
                                case 32:
                                    dayOfWeek = "Friday";
                                    break;
                                case 64:
                                    dayOfWeek = "Saturday";
                                    break;
                                case 1:
                                    dayOfWeek = "Sunday";
                                    break;
                            }

                            switch (pattern.Instance)
                            {
                                case 1:
                                    dayOfMonth = "1st";
                                    break;
                                case 2:
                                    dayOfMonth = "2nd";
                                    break;
                                case 3:
                                    dayOfMonth = "3rd";
                                    break;
                                case 4:
                                    dayOfMonth = "4th";
                                    break;
                                case 5:
                                    // Instance 5 is written as "last", and
                                    // setRecurrencePatternForTaskAdvancedTheXOfEachMonth maps
                                    // "last" back to instance 5.
                                    dayOfMonth = "last";
                                    break;
                            }

                            if (dayOfMonth != null && dayOfWeek != null)
                            {
                                task.recurrence = 50;
                                // For example, mask 4 with instance 2 gives "The 2nd Tuesday of
                                // the month", which parses back to MonthNth, mask 4, instance 2.
                                task.advancedRecurrence = String.Format("The {0} {1} of the month", dayOfMonth, dayOfWeek);
                            }
                        }

                        // Anything not spelled out, such as another interval or several days in
                        // one mask, gets generic text under code 50.
                        if (dayOfWeek == null || dayOfMonth == null)
                        {
                            task.recurrence = 50;
                            task.advancedRecurrence = "Outlook MonthyNth recurrence";
                        }

                        Logger.Instance.RecordMessage(task.advancedRecurrence, Log.MessageType.Informational);
                    }
                    break;
                case rdoRecurrenceType.olRecursYearly:
                    Logger.Instance.RecordMessage("Recurring type is Yearly", Log.MessageType.Informational);
                    // Yearly intervals are counted in months here. An interval of 12 becomes code
                    // 3, which setRecurrencePatternForTaskSimple writes back with interval 12.
                    if (pattern.Interval == 12)
                    {
                        task.recurrence = 3;
                        task.advancedRecurrence = null;
                        Logger.Instance.RecordMessage("Recurring every year", Log.MessageType.Informational);
                    }
                    else if (pattern.Interval > 12)
                    {
                        // Longer yearly intervals always get code 150, whatever REgenerate holds.
                        // N is the integer quotient, so an interval of 24 gives "Every 2 years"
                        // and 30 also gives 2.
                        task.recurrence = 150;
                        Logger.Instance.RecordMessage(String.Format("Recurring every {0} years after completion date",
                            Math.Floor((double)(pattern.Interval/12))), Log.MessageType.Informational);
                        task.advancedRecurrence = String.Format("Every {0} years", Math.Floor((double)(pattern.Interval / 12)));
                    }
                    else
                    {
                        // Intervals below 12 cannot be written as whole years and are kept as
                        // descriptive text.
                        task.recurrence = 50;
                        task.advancedRecurrence = String.Format("Outlook yearly {0}", pattern.Description);

                        Logger.Instance.RecordMessage("Unsupported Outlook recurrence, flagging to not recur in Todo",
                            Log.MessageType.Informational);
                    }
                    break;
                case rdoRecurrenceType.olRecursYearNth:
                    //Do default recurrence since we can't reproduce the wacky monthly recurrence in outlook
                    task.recurrence = 50;
                    task.advancedRecurrence = String.Format("Outlook yearlyNth {0}", pattern.Description);

                    Logger.Instance.RecordMessage("Unsupported Outlook recurrence, flagging to not recur in Todo",
                        Log.MessageType.Informational);
                    break;
            }

            // Every path returns true; a pattern type with no case leaves the task's previous
            // recurrence values unchanged.
            return true;
        }

        /// <summary>
        /// Dispatches on the task's recurrence code. Codes 50 and 150 are read through the category
        /// that Task.advancedRecurrenceTypeForString reports for the text, and every other code
        /// goes to the fixed table in setRecurrencePatternForTaskSimple. Codes 0 and 100 are
        /// filtered out by updateRDOTaskWithTask before this is called.
        /// </summary>
        private bool setRDOTaskRecurrenceWithTaskRecurrence(RDORecurrencePattern pattern, Task task)
        {
            switch (task.recurrence)
            {
                case 50:
                case 150:
                    int advancedRecurrenceType = Task.advancedRecurrenceTypeForString(task.advancedRecurrence);
                    switch (advancedRecurrenceType)
                    {
                        case 2:
                            return setRecurrencePatternForTaskAdvancedEveryMonTueEtc(task, pattern);
                        case 0:
                            return setRecurrencePatternForTaskAdvancedEveryXDaysWeeksMonths(task, pattern);
                        case 1:
                            return setRecurrencePatternForTaskAdvancedTheXOfEachMonth(task, pattern);
                        // Category 3 cannot be expressed as an Outlook pattern, so false is
                        // returned and the caller only logs a warning.
                        case 3: //Outlook Wacky Monthly - since we cant reproduce this in Outlook we flag it as not recurring
                            return false;
                        default:
                            break;
                    }
                    // An unknown text category ends here and returns false, leaving the pattern as
                    // fetched.
                    break;
                //Easy, these are single recurrence types, so just use 'em
                default:
                    return setRecurrencePatternForTaskSimple(task, pattern);
            }

            return false;
        }

        /// <summary>
        /// Turns a weekday into the single-bit mask used throughout this class: Sunday 1, Monday 2
        /// and so on, doubling up to Saturday 64. These are the values that 62 and 65 are built
        /// from.
        /// </summary>
        private int rdoDayOfWeekForDateDayOfWeek(DayOfWeek dayofWeek)
        {
            switch (dayofWeek)
            {
                case DayOfWeek.Sunday: return 1;
                case DayOfWeek.Monday: return 2;
                case DayOfWeek.Tuesday: return 4;
                case DayOfWeek.Wednesday: return 8;
                case DayOfWeek.Thursday: return 16;
                case DayOfWeek.Friday: return 32;
                case DayOfWeek.Saturday: return 64;
            }
            //Default to Monday
            return 2;
        }

        /// <summary>
        /// Fixed table of codes, in pairs where the higher one adds 100. 1/101 is weekly on the due
        /// weekday, 2/102 monthly on the due day, 3/103 yearly with interval 12 on the due day and
        /// month, 4/104 daily, 5/105 every 2 weeks, 6/106 every 2 months, 7/107 every 6 months and
        /// 8/108 every 3 months. Codes above 100 set REgenerate. For example, 106 with a due day of
        /// 15 gives monthly, interval 2, day 15, with REgenerate on.
        /// </summary>
        private bool setRecurrencePatternForTaskSimple(Task task, RDORecurrencePattern pattern)
        {

            switch (task.recurrence)
            {
                //Weekly Recurrences
                case 1:
                case 101:
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                    pattern.Interval = 1;
                    pattern.DayOfWeekMask = rdoDayOfWeekForDateDayOfWeek(task.dueDate.DayOfWeek);
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage("Seeting recurrence to Weekly", Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}", 
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                //Monthly Recurrences
                case 2:
                case 102:
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthly;
                    pattern.Interval = 1;
                    pattern.DayOfMonth = task.dueDate.Day;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage("Seeting recurrence to Monthly", Log.MessageType.Informational);                    
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}", 
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                //Yearly Recurrences
                case 3:
                case 103:
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursYearly;
                    pattern.Interval = 12;
                    pattern.DayOfMonth = task.dueDate.Day;
                    pattern.MonthOfYear = task.dueDate.Month;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage("Seeting recurrence to Yearly", Log.MessageType.Informational);
                    return true;
                case 4:
                case 104:
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursDaily;
                    pattern.Interval = 1;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage("Seeting recurrence to Daily", Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}", 
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                case 5:
                case 105:
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                    pattern.Interval = 2;
                    pattern.DayOfWeekMask = rdoDayOfWeekForDateDayOfWeek(task.dueDate.DayOfWeek);
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage("Seeting recurrence to Bi-Weekly", Log.MessageType.Informational);
                    return true;
                case 6:
                case 106:
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthly;
                    pattern.Interval = 2;
                    pattern.DayOfMonth = task.dueDate.Day;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage("Seeting recurrence to Bi-Monthly", Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}", 
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                case 7:
                case 107:
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthly;
                    pattern.Interval = 6;
                    pattern.DayOfMonth = task.dueDate.Day;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage("Seeting recurrence to Semi-Annually", Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}",
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                case 8:
                case 108:
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthly;
                    pattern.Interval = 3;
                    pattern.DayOfMonth = task.dueDate.Day;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage("Seeting recurrence to Quarterly", Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}",
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                default:
                    break;
            }
            // Any code not in the table returns false, leaving the pattern as fetched.
            return false;
        }

        /// <summary>
        /// Parses "Every N unit" text split on single spaces. For example, "Every 3 weeks" gives
        /// weekly with interval 3. A count that fails to parse is treated as 1. Singular or plural
        /// units are accepted in any case, and codes above 100 set REgenerate.
        /// </summary>
        private bool setRecurrencePatternForTaskAdvancedEveryXDaysWeeksMonths(Task task, RDORecurrencePattern pattern)
        {
            string[] sep = { " " };
            string[] specificRecurrenceElements = task.advancedRecurrence.Split(sep, StringSplitOptions.None);
            if (specificRecurrenceElements.Length < 1)
            {
                return false;
            }

            if (specificRecurrenceElements[0].Equals("Every", StringComparison.OrdinalIgnoreCase))
            {
                int everyNumber = 0;
                try
                {
                    // The parse and the index read share this try block, so both a non-numeric
                    // count and a missing count fall back to 1.
                    everyNumber = Int32.Parse(specificRecurrenceElements[1]);
                }
                catch (Exception e)
                {
                    everyNumber = 1;
                }

                string everyWhat = specificRecurrenceElements[2];
                if (everyWhat.Equals("Days", StringComparison.OrdinalIgnoreCase) ||
                    everyWhat.Equals("Day", StringComparison.OrdinalIgnoreCase))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursDaily;
                    pattern.Interval = everyNumber;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage(String.Format("Setting to every {0} days", everyNumber), 
                        Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}",
                        pattern.Description), Log.MessageType.Informational);
                    return true;

                }
                else if (everyWhat.Equals("Weeks", StringComparison.OrdinalIgnoreCase) ||
                         everyWhat.Equals("Week", StringComparison.OrdinalIgnoreCase))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                    pattern.Interval = everyNumber;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage(String.Format("Setting to every {0} weeks", everyNumber), 
                        Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}",
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                }
                else if (everyWhat.Equals("Months", StringComparison.OrdinalIgnoreCase) ||
                         everyWhat.Equals("Month", StringComparison.OrdinalIgnoreCase))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthly;
                    pattern.Interval = everyNumber;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage(String.Format("Setting to every {0} months", everyNumber),
                        Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}",
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                }
                else if (everyWhat.Equals("Years", StringComparison.OrdinalIgnoreCase) ||
                         everyWhat.Equals("Year", StringComparison.OrdinalIgnoreCase))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursYearly;
                    // Yearly intervals are stored in months, matching how
                    // setTaskRecurrenceWithRDOTaskRecurrence reads them: "Every 2 years" becomes
                    // 24.
                    pattern.Interval = everyNumber*12;
                    if (task.recurrence > 100)
                    {
                        pattern.REgenerate = true;
                    }
                    else
                    {
                        pattern.REgenerate = false;
                    }
                    Logger.Instance.RecordMessage(String.Format("Setting to every {0} years", everyNumber),
                        Log.MessageType.Informational);
                    Logger.Instance.RecordMessage(String.Format("RDO is set to {0}",
                        pattern.Description), Log.MessageType.Informational);
                    return true;
                }
            }
            // Text that does not start with "Every", or has an unknown unit, returns false.
            return false;
        }


        /// <summary>
        /// Builds a weekly mask by substring search for day abbreviations in leading upper or lower
        /// case. For example, "Every  Mon Wed Fri" gives 2|8|32 = 42. REgenerate is always off for
        /// day lists.
        /// </summary>
        private bool setRecurrencePatternForTaskAdvancedEveryMonTueEtc(Task task, RDORecurrencePattern pattern)
        {
            bool result = false;
            int foundDays = 0;
            if (task.advancedRecurrence.Contains("Mon") || task.advancedRecurrence.Contains("mon"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                foundDays |= 2;
                pattern.REgenerate = false;
                result = true;
            }
            if (task.advancedRecurrence.Contains("Tue") || task.advancedRecurrence.Contains("tue"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                foundDays |= 4;
                pattern.REgenerate = false;
                result = true;
            }
            if (task.advancedRecurrence.Contains("Wed") || task.advancedRecurrence.Contains("wed"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                foundDays |= 8;
                pattern.REgenerate = false;
                result = true;
            }
            if (task.advancedRecurrence.Contains("Thu") || task.advancedRecurrence.Contains("thu"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                foundDays |= 16;
                pattern.REgenerate = false;
                result = true;
            }
            if (task.advancedRecurrence.Contains("Fri") || task.advancedRecurrence.Contains("fri"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                foundDays |= 32;
                pattern.REgenerate = false;
                result = true;
            }
            if (task.advancedRecurrence.Contains("Sat") || task.advancedRecurrence.Contains("sat"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                foundDays |= 64;
                pattern.REgenerate = false;
                result = true;
            }
            if (task.advancedRecurrence.Contains("Sun") || task.advancedRecurrence.Contains("sun"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                foundDays |= 1;
                pattern.REgenerate = false;
                result = true;
            }
            if (task.advancedRecurrence.Contains("Weekday"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                // "Weekday" and "Weekend" replace any mask built so far, and Weekend is checked
                // last, so it wins when both words appear.
                foundDays = 62;
                pattern.REgenerate = false;
                result = true;
            }
            if (task.advancedRecurrence.Contains("Weekend"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursWeekly;
                pattern.Interval = 1;
                foundDays = 65;
                pattern.REgenerate = false;
                result = true;
            }

            // The mask is written only once all checks are done, so each matched day contributes
            // its bit.
            if (result)
            {
                pattern.DayOfWeekMask = foundDays;
            }
            else if (task.advancedRecurrence.Contains("Every Day"))
            {
                pattern.RecurrenceType = rdoRecurrenceType.olRecursDaily;
                pattern.Interval = 1;
                if (task.recurrence > 100)
                {
                    pattern.REgenerate = true;
                }
                else
                {
                    pattern.REgenerate = false;
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Parses "The &lt;ordinal&gt; &lt;weekday&gt; ..." text, such as "The 2nd Tuesday of the
        /// month", into a MonthNth pattern with interval 1. The weekday comes from the third word
        /// and the ordinal from the second. Only "The" as the first word is accepted, and the
        /// result is true if either the day or the ordinal matched.
        /// </summary>
        private bool setRecurrencePatternForTaskAdvancedTheXOfEachMonth(Task task, RDORecurrencePattern pattern)
        {
            string[] sep = { " " };
            string[] specificRecurrenceElements = task.advancedRecurrence.Split(sep, StringSplitOptions.None);
            if (specificRecurrenceElements.Length < 1)
            {
                return false;
            }

            bool result = false;
            if (specificRecurrenceElements[0].Equals("The", StringComparison.OrdinalIgnoreCase))
            {
                //See what day we recur and what day we repeat on
                if (specificRecurrenceElements[2].StartsWith("Mon") || specificRecurrenceElements[2].StartsWith("mon"))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthNth;
                    pattern.DayOfWeekMask = 2;
                    result = true;
                }
                else if (specificRecurrenceElements[2].StartsWith("Tue") || specificRecurrenceElements[2].StartsWith("tue"))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthNth;
                    pattern.DayOfWeekMask = 4;
                    result = true;
                }
                else if (specificRecurrenceElements[2].StartsWith("Wed") || specificRecurrenceElements[2].StartsWith("wed"))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthNth;
                    pattern.DayOfWeekMask = 8;
                    result = true;
                }
                else if (specificRecurrenceElements[2].StartsWith("Thu") || specificRecurrenceElements[2].StartsWith("thu"))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthNth;
                    pattern.DayOfWeekMask = 16;
                    result = true;
                }
                else if (specificRecurrenceElements[2].StartsWith("Fri") || specificRecurrenceElements[2].StartsWith("fri"))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthNth;
                    pattern.DayOfWeekMask = 32;
                    result = true;
                }
                else if (specificRecurrenceElements[2].StartsWith("Sat") || specificRecurrenceElements[2].StartsWith("sat"))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthNth;
                    pattern.DayOfWeekMask = 64;
                    result = true;
                }
                else if (specificRecurrenceElements[2].StartsWith("Sun") || specificRecurrenceElements[2].StartsWith("sun"))
                {
                    pattern.RecurrenceType = rdoRecurrenceType.olRecursMonthNth;
                    pattern.DayOfWeekMask = 1;
                    result = true;
                }
                //Calculate the interval
                pattern.Interval = 1;

                if (specificRecurrenceElements[1].StartsWith("first") || specificRecurrenceElements[1].StartsWith("1st"))
                {
                    pattern.Instance = 1;
                    result = true;
                }
                else if (specificRecurrenceElements[1].StartsWith("second") || specificRecurrenceElements[1].StartsWith("2nd"))
                {
                    pattern.Instance = 2;
                    result = true;
                }
                else if (specificRecurrenceElements[1].StartsWith("third") || specificRecurrenceElements[1].StartsWith("3rd"))
                {
                    pattern.Instance = 3;
                    result = true;
                }
                else if (specificRecurrenceElements[1].StartsWith("fourth") || specificRecurrenceElements[1].StartsWith("4th"))
                {
                    pattern.Instance = 4;
                    result = true;
                }
                else if (specificRecurrenceElements[1].StartsWith("fifth") || specificRecurrenceElements[1].StartsWith("5th"))
                {
                    // "5th", "fifth", "last" and "final" all become instance 5, which is how
                    // "last" was written when the text was built.
                    pattern.Instance = 5;
                    result = true;
                }
                else if (specificRecurrenceElements[1].StartsWith("last") || specificRecurrenceElements[1].StartsWith("final"))
                {
                    pattern.Instance = 5;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the previous sync time from the application's key under HKEY_CURRENT_USER. A
        /// missing key or value, or any error, gives DateTime.MinValue. Against MinValue every
        /// dated change compares as newer, and syncFolders also checks for it explicitly.
        /// </summary>
        public DateTime readTodoSyncStamp()
        {
            DateTime resultStamp = DateTime.MinValue;
            object storedObject;

            try //this section is causing issues, so we will ignore errors to let the sync happen
            {
                RegistryKey key = Registry.CurrentUser;
                key = key.OpenSubKey("Software\\Galrorix\\ElvaTia", true);
                if (key != null)
                {
                    storedObject = key.GetValue(TODO_SYNC_STAMP);
                    if (storedObject != null)
                    {
                        MemoryStream ms = new MemoryStream((byte[])storedObject);
                        BinaryFormatter formatter = new BinaryFormatter();
                        // The binder only lets the stored bytes be read back as a DateTime; any
                        // other type name makes Deserialize throw, which the catch below turns
                        // into MinValue.
                        formatter.Binder = new DateTimeOnlyBinder();
                        DateTime previousSyncStamp = (DateTime)formatter.Deserialize(ms);
                        ms.Close();

                        resultStamp = previousSyncStamp;
                    }
                    key.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.RecordMessage("Error opening Key", Log.MessageType.Error);
                Logger.Instance.RecordMessage(e, Log.MessageType.Error);
                resultStamp = DateTime.MinValue;
            }

            return resultStamp;
        }

        /// <summary>
        /// Stamps the end of a sync with the current time in UTC and stores it serialized under the
        /// same registry value that readTodoSyncStamp reads. The time is returned even if storing
        /// fails, so this run's in-memory stamp moves on while the registry keeps the older value.
        /// </summary>
        public DateTime updateTodoSyncStamp()
        {
            //Store time in unviserval time so comparison validation works.
            DateTime mostRecent = DateTime.Now.ToUniversalTime();

            try
            {
                RegistryKey key = Registry.CurrentUser;
                // CreateSubKey opens the key or creates it, so the first successful sync also
                // creates the key that readTodoSyncStamp looks for.
                key = key.CreateSubKey("Software\\Galrorix\\ElvaTia");

                if (key != null)
                {
                    byte[] nextSyncStamp;
                    MemoryStream ms = new MemoryStream();
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The DateTime is serialized with BinaryFormatter, which matches what
                    // readTodoSyncStamp expects to read back through its binder.
                    formatter.Serialize(ms, mostRecent);

                    nextSyncStamp = ms.ToArray();
                    key.SetValue(TODO_SYNC_STAMP, nextSyncStamp, RegistryValueKind.Binary);
                    ms.Close();
                    key.Close();
                }
            }
            catch (Exception e)
            {
                Logger.Instance.RecordMessage("Error storing time stamp", Log.MessageType.Error);
                Logger.Instance.RecordMessage(e, Log.MessageType.Error);
            }

            return mostRecent;
        }

        /// <summary>Only lets the stored sync stamp be read back as a DateTime</summary>
        private sealed class DateTimeOnlyBinder : SerializationBinder
        {
            /// <summary>
            /// Accepts only the full type name of DateTime; any other name throws
            /// SerializationException, which ends the read in readTodoSyncStamp with its MinValue
            /// fallback.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(DateTime).FullName)
                {
                    return typeof(DateTime);
                }
                throw new SerializationException("Unexpected type in sync stamp");
            }
        }
    }

}
