using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.IO;
using System.Web;
using System.Reflection;

namespace ElvaTia
{
    /// <summary >
    /// The TodoSyncHandler Class
    /// Implements the Todo Sync Service between the Outlook sync service
    /// and the mobile device.
    /// </summary >
    class TodoSyncHandler : GalrorixRequestHandler
    {
        /// <summary>
        /// Protocol version sent as elvatiaprotocolversion by getVersionInfo, getAccountInfo and
        /// startSyncSession. endSyncSession does not include it, so changing this value changes
        /// what clients see from those three calls only.
        /// </summary>
        private const string kElvaTiaProtcolVersion = "2.2.0";

        /// <summary>
        /// Static, so one value is shared by every handler instance and every request.
        /// handleGetCalendars raises it. handleEndSyncSession and handleSyncSessionDone clear it
        /// just before calling performFullSync, so a session that never lists calendars ends
        /// without that full sync.
        /// </summary>
        private static bool syncIsNeeded;

        /// <summary>
        /// The HandleRequestWithParameters method
        /// Parses all of the URL parameters and performs the requested service
        /// based on the parameter "method".
        /// </summary >
        /// <param name="parameters">the url parameters </param >
        /// <param name="tw">the stream to stream the result back to the request
        /// </param >
        public override void HandleRequestWithParameters(Dictionary<string,string> parameters, TextWriter tw)
        {

            // The whole dispatch sits inside one catch-all. An exception from any handler is
            // logged and swallowed, and nothing more is written to tw. The client gets whatever
            // was already written, which is usually nothing, because handlers build the full reply
            // in a StringBuilder and write it once at the end.
            try
            {
                // A null from getParameter is how every handler detects a missing parameter. The
                // checks throughout compare against null only, so a parameter sent with an empty
                // value is treated as present.
                string methodValue = getParameter(parameters, "method");
                if (methodValue == null)
                {
                    // With no method there is nothing to dispatch. The reply is the header
                    // followed by the missing-parameter error formatted with the name "method",
                    // and the same failure is logged as an error.
                    StringBuilder errString = new StringBuilder();
                    errString.Append(kProtocolXMLReturnHeader);
                    errString.AppendFormat(kProtocolErrorParameterMissing, "method");
                    Logger.Instance.RecordMessage("Invalid Request missing parameter 'method'",Log.MessageType.Error);
                    tw.WriteLine(errString.ToString());
                    return;
                }

                // Handle Pairing and Authentication
                if (methodValue.Equals("requestPairing"))
                {
                    // Pairing is handled before validateRequest, so a device that is not yet
                    // authorized can reach it. authHandler receives tw, and the reply is left to
                    // it.
                    this.authHandler.handleParingRequest(parameters, tw);
                    return;
                }
                
                if (methodValue.Equals("getVersionInfo"))
                {
                    // getVersionInfo is answered with no authorization and no session. A client
                    // can therefore read the protocol version before it has paired.
                    this.handleGetVersionInfo(parameters, tw);
                    return;
                }
    
                // Validate that the device is authorized
                if (! this.authHandler.validateRequest(parameters, tw))
                {
                    // validateRequest is given tw. When it fails, this method returns without
                    // writing anything more, so any error reply comes from authHandler.
                    return;
                }
                
                // Validate the Request as long as it isn't 'startSyncSession' which will supply the sessionid
                if (! methodValue.Equals("startSyncSession") && ! methodValue.Equals("getAccountInfo") && ! this.validateSessionID(parameters, tw))
                {
                    // startSyncSession is exempt because it creates the session ID, and
                    // getAccountInfo is exempt so it works outside a session. Every other name
                    // needs a sessionid equal to the current SyncSessionID, including names that
                    // would fall to the final else. For example, an unknown method sent without a
                    // valid session gets the session error, not the unsupported-method error.
                    return;
                }

                // Names are matched with string.Equals, which is ordinal and case-sensitive.
                // "GetTasks" matches nothing, passes the session check, and ends in the
                // unsupported-method reply.
                if (methodValue.Equals("startSyncSession"))
                {
                    this.handleStartSyncSession(parameters, tw);
                }
                else if (methodValue.Equals("getAccountInfo"))
                {
                    this.handleGetAccountInfo(parameters, tw);
                }
                else if (methodValue.Equals("getTasks"))
                {
                    this.handleGetTasks(parameters, tw);
                }
                else if (methodValue.Equals("getDeleted"))
                {
                    this.handleGetDeletedTasks(parameters, tw);
                }
                else if (methodValue.Equals("createTask"))
                {
                    this.handleCreateTask(parameters, tw);
                }
                else if (methodValue.Equals("updateTask"))
                {
                    this.handleUpdateTask(parameters, tw);
                }
                else if (methodValue.Equals("deleteTask"))
                {
                    this.handleDeleteTask(parameters, tw);
                }
                else if (methodValue.Equals("getCalendars"))
                {
                    this.handleGetCalendars(parameters, tw);
                }
                else if (methodValue.Equals("deleteCalendar"))
                {
                    this.handleDeleteCalendar(parameters, tw);
                }
                else if (methodValue.Equals("updateCalendar"))
                {
                    this.handleUpdateCalendar(parameters, tw);
                }
                else if (methodValue.Equals("createCalendar"))
                {
                    this.handleCreateCalendar(parameters, tw);
                }
                else if (methodValue.Equals("getContexts"))
                {
                    this.handleGetContexts(parameters, tw);
                }
                else if (methodValue.Equals("deleteContext"))
                {
                    this.handleDeleteContext(parameters, tw);
                }
                else if (methodValue.Equals("updateContext"))
                {
                    this.handleUpdateContext(parameters, tw);
                }
                else if (methodValue.Equals("createContext"))
                {
                    this.handleCreateContext(parameters, tw);
                }
                else if (methodValue.Equals("getNotifications"))
                {
                    this.handleGetNotifications(parameters, tw);
                }
                else if (methodValue.Equals("getDeletedNotifications"))
                {
                    this.handleGetDeletedNotifications(parameters, tw);
                }
                else if (methodValue.Equals("createNotification"))
                {
                    this.handleCreateNotification(parameters, tw);
                }
                else if (methodValue.Equals("updateNotification"))
                {
                    this.handleUpdateNotification(parameters, tw);
                }
                else if (methodValue.Equals("deleteNotification"))
                {
                    this.handleDeleteNotification(parameters, tw);
                }
                else if (methodValue.Equals("endSyncSession"))
                {
                    // Both closing calls release the device lock and may run the deferred full
                    // sync. endSyncSession also returns fresh timestamps and a session ID, while
                    // syncSessionDone returns only a result.
                    this.handleEndSyncSession(parameters, tw);
                }
                else if (methodValue.Equals("syncSessionDone"))
                {
                    this.handleSyncSessionDone(parameters, tw);
                }
                else
                {
                    // Here the header and the error are written with two separate WriteLine calls,
                    // so this reply spans two lines. Other replies hold both parts in a single
                    // StringBuilder.
                    tw.WriteLine(kProtocolXMLReturnHeader);
                    tw.WriteLine(kProtocolErrorUnsupportedMethod);
                    return;
                }
            }
            catch (Exception e)
            {
                // Only the log records the failure; no error element is sent to the client.
                Logger.Instance.RecordMessage("Uncaught Exception handling request", Log.MessageType.Error);
                Logger.Instance.RecordMessage(e, Log.MessageType.Error);
            }
        }

        /// <summary>
        /// The handleGetTasks method
        /// Returns the tasks from the mail folders
        /// </summary >
        private void handleGetTasks(Dictionary<string,string> parameters, TextWriter tw)
        {
            // The task list is built completely in memory and written once at the end. A failure
            // partway through therefore sends no partial list.
            StringBuilder returnString = new StringBuilder();

            // The inbox list is needed below to report inbox tasks under calendar "0". If the
            // store has none, createInboxList is called, so inboxList holds the new list from then
            // on.
            TodoList inboxList = TodoDBManager.Instance.InboxList;
            if (inboxList == null)
            {
                inboxList = TodoDBManager.Instance.createInboxList();
            }       
            
            // Fill in the Optional Parameters
            DateTime modAfterValue = DateTime.MinValue;
            // DateTime.MinValue means "no filter" for both dates. The filtering itself happens
            // inside tasksModifiedSince.
            DateTime compAfterValue = DateTime.MinValue;
            bool compOnlyValue = false;
            
            String paramValue = getParameter(parameters, "modafter");
            if (paramValue!=null)
            {
                // modafter and compafter are parsed as ISO 8601 strings. Whatever
                // DateTimeUtils.FromISO8601String throws on bad input reaches the dispatcher's
                // catch-all, and the client gets no reply.
                modAfterValue =  DateTimeUtils.FromISO8601String(paramValue);
            }
            
            paramValue= getParameter(parameters, "compafter");
            if (paramValue != null)
            {
                compAfterValue = DateTimeUtils.FromISO8601String(paramValue);
            }
            
            // Only the exact string "1" sets the flag. Values such as "true", "yes" or "01" leave
            // it false.
            paramValue = getParameter(parameters, "notcomp");
            if (paramValue != null)
            {
                if (paramValue=="1")
                {
                    compOnlyValue = true;
                }
            }
            
            // The three values go straight through. For example, a request with only notcomp=1
            // calls tasksModifiedSince(MinValue, MinValue, true).
            List<Task> tasks = TodoDBManager.Instance.tasksModifiedSince(modAfterValue, compAfterValue, compOnlyValue);
            
            // return all of the tasks using the XML response
            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<tasks>");
            // Each task becomes one <task> element. Text fields and identifiers are HTML-encoded
            // so that characters such as < and & cannot break the XML. Integer fields are written
            // unencoded because digits need no escaping.
            foreach (Task t in tasks)
            {
                // Start the task element
                returnString.Append("<task>");
                returnString.AppendFormat("<uid>{0}</uid>", HttpUtility.HtmlEncode(t.identifier));

                if (t.todoList != null)
                {
                    if (!inboxList.identifier.Equals(t.todoList))
                    {
                        returnString.AppendFormat("<calendar>{0}</calendar>", HttpUtility.HtmlEncode(t.todoList));
                    }
                    else
                    {
                        returnString.Append("<calendar>0</calendar>");
                    }
                }
                else
                {
                    returnString.Append("<calendar>0</calendar>");
                }

                // A null context is sent as "0", while an empty-string context is sent as an empty
                // element.
                if (t.context != null)
                {
                    returnString.AppendFormat("<context>{0}</context>", HttpUtility.HtmlEncode(t.context));
                }
                else
                {
                    returnString.Append("<context>0</context>");
                }

                returnString.AppendFormat("<priority>{0}</priority>", t.priority);
                

                // Boolean flags are sent as 1 or 0.
                if (t.hasTime)
                {
                    returnString.Append("<has_due_time>1</has_due_time>");
                }
                else
                {
                    returnString.Append("<has_due_time>0</has_due_time>");
                }

                if (t.starred)
                {
                    returnString.Append("<starred>1</starred>");
                }
                else
                {
                    returnString.Append("<starred>0</starred>");
                }

                // DateTime.MinValue marks an unset date. Due, start and modification dates are
                // emitted only when set, so a missing element means no date.
                if (t.dueDate != DateTime.MinValue)
                {
                    returnString.AppendFormat("<duedate>{0}</duedate>",HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(t.dueDate)));
                }

                if (t.startDate != DateTime.MinValue)
                {                    
                    returnString.AppendFormat("<startdate>{0}</startdate>", HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(t.startDate)));
                }

                // Completion is not stored as a separate flag. iscompleted is derived from whether
                // completionDate is set, and completeddate appears only alongside iscompleted=1.
                if (t.completionDate != DateTime.MinValue)
                {
                    returnString.Append("<iscompleted>1</iscompleted>");
                    returnString.AppendFormat("<completeddate>{0}</completeddate>", HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(t.completionDate)));
                }
                else
                {
                    returnString.Append("<iscompleted>0</iscompleted>");
                }
                
                if (t.modDate != DateTime.MinValue)
                {                    
                    returnString.AppendFormat("<moddate>{0}</moddate>", HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(t.modDate)));
                }

                if (t.name != null)
                {
                    returnString.AppendFormat("<title>{0}</title>", HttpUtility.HtmlEncode(t.name));
                }

                // notes, rep_advanced, tag, status and type_data are skipped when null or empty.
                // title, parent_task, location_alert and expansion_properties are skipped only
                // when null, so an empty title still produces <title></title>.
                if (t.note != null && t.note.Length > 0)
                {
                    returnString.AppendFormat("<notes>{0}</notes>", HttpUtility.HtmlEncode(t.note));
                }

                // repeat, type, sort_order and priority are always written. A task with no
                // recurrence therefore shows <repeat>0</repeat> rather than omitting the element.
                returnString.AppendFormat("<repeat>{0}</repeat>", t.recurrence);
                if (t.advancedRecurrence != null && t.advancedRecurrence.Length > 0)
                {
                    returnString.AppendFormat("<rep_advanced>{0}</rep_advanced>", HttpUtility.HtmlEncode(t.advancedRecurrence));
                }
                
                // The tags value goes out whole in a single <tag> element; splitting it into
                // separate tags is left to the reader.
                if (t.tags != null && t.tags.Length > 0)
                {
                    returnString.AppendFormat("<tag>{0}</tag>", HttpUtility.HtmlEncode(t.tags));
                }
                
                if (t.status != null && t.status.Length > 0)
                {
                    returnString.AppendFormat("<status>{0}</status>", HttpUtility.HtmlEncode(t.status));
                }
                
                returnString.AppendFormat("<type>{0}</type>", t.type);
                if (t.typeData != null && t.typeData.Length > 0)
                {
                    returnString.AppendFormat("<type_data>{0}</type_data>", HttpUtility.HtmlEncode(t.typeData));
                }
                
                returnString.AppendFormat("<sort_order>{0}</sort_order>", t.sortOrder);

                if (t.parentTask != null)
                {
                    returnString.AppendFormat("<parent_task>{0}</parent_task>", HttpUtility.HtmlEncode(t.parentTask));
                }

                if (t.locationAlert != null)
                {
                    returnString.AppendFormat("<location_alert>{0}</location_alert>", HttpUtility.HtmlEncode(t.locationAlert));
                }

                if (t.expansionProperties != null)
                {
                    returnString.AppendFormat("<expansion_properties>{0}</expansion_properties>", HttpUtility.HtmlEncode(t.expansionProperties));
                }

                returnString.Append("</task>");
            }             
            // After the task elements comes the store's last task modification time. It is
            // formatted with ToTimeStampString, not the ISO 8601 format used for the per-task
            // dates.
            DateTime lastModDate = TodoDBManager.Instance.lastModifiedTaskDate();
            returnString.AppendFormat("<lasttaskedit>{0}</lasttaskedit>",HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastModDate)));
            returnString.Append("</tasks>");
            tw.WriteLine(returnString.ToString());
            // Which log line is used depends on the notcomp flag; either way, only the count of
            // returned tasks is recorded.
            if (compOnlyValue)
            {
                Logger.Instance.RecordMessage(String.Format("getTasks returned {0} tasks",tasks.Count),Log.MessageType.Informational);
            }
            else
            {
                Logger.Instance.RecordMessage(String.Format("getTasks (completed) returned {0} tasks",tasks.Count),Log.MessageType.Informational);
            }
        }

        /// <summary>
        /// The handleGetDeletedTasks method
        /// Returns the deleted tasks from the mail folders
        /// </summary >
        private void handleGetDeletedTasks(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();
            
            TodoList inboxList = TodoDBManager.Instance.InboxList;
            if (inboxList == null)
            {
                inboxList = TodoDBManager.Instance.createInboxList();
            }       

            // Fill in the Optional Parameters
            DateTime afterValue = DateTime.MinValue;
          
            String paramValue = getParameter(parameters, "after");
            // Unlike getTasks, the cutoff is required here. Without after, the reply is a
            // missing-parameter error and the store is not queried.
            if (paramValue==null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"after");
                tw.WriteLine(returnString.ToString());
                return;
            }
            afterValue =  DateTimeUtils.FromISO8601String(paramValue); 
                         
            // The cutoff is passed as parsed, so the result is every task the store lists as
            // deleted after that time.
            List<Task> deletedTasks = TodoDBManager.Instance.tasksDeletedSince(afterValue);
            
            // return all of the tasks using the XML response
            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<deleted>");
            foreach (Task t in deletedTasks)
            {
                // Start the task element
                returnString.Append("<task>");
                // Deleted entries are keyed by an <id> element, not the <uid> used in getTasks.
                returnString.AppendFormat("<id>{0}</id>", HttpUtility.HtmlEncode(t.identifier));

                if (t.modDate != DateTime.MinValue)
                {                    
                    // Both placeholders use index {0}, so moddate and stamp always carry the same
                    // ISO 8601 time. The pair is omitted when modDate is unset.
                    returnString.AppendFormat("<moddate>{0}</moddate><stamp>{0}</stamp>", HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(t.modDate)));
                }

                returnString.Append("</task>");
            }
            // lastDeletedTaskDate takes no cutoff, so lastdelete does not depend on the after
            // value the client sent.
            DateTime lastDeleteDate = TodoDBManager.Instance.lastDeletedTaskDate();
            returnString.AppendFormat("<lastdelete>{0}</lastdelete>",HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDeleteDate)));
            returnString.Append("</deleted>");
            tw.WriteLine(returnString.ToString());
            Logger.Instance.RecordMessage(String.Format("getDeletedTasks returned {0} tasks",deletedTasks.Count),Log.MessageType.Informational);
        }

        /// <summary>
        /// createTask and updateTask share one routine and differ only in the isUpdate flag.
        /// </summary>
        private void handleCreateTask(Dictionary<string,string> parameters, TextWriter tw)
        {
            handleCreateOrUpdateTask(parameters, tw, false);
        }

        private void handleUpdateTask(Dictionary<string,string> parameters, TextWriter tw)
        {
            handleCreateOrUpdateTask(parameters, tw, true);
        }

        /// <summary>
        /// The handleCreateOrUpdateTask method
        /// Implements the 'createTask' and 'updateTask' requests
        /// </summary >
        private void handleCreateOrUpdateTask(Dictionary<string,string> parameters, TextWriter tw, bool isUpdate)
        {
            // Parameters are read in a fixed order, and each is assigned to the Task as soon as it
            // is read. A missing title, calendar or priority returns an error at that point. On
            // update, the loaded Task already carries the fields read before the failure, but no
            // save call is made.
            StringBuilder returnString = new StringBuilder();

            // The inbox is the fallback list when the sent calendar identifier matches no list.
            TodoList inboxList = TodoDBManager.Instance.InboxList;
            if (inboxList == null)
            {
                inboxList = TodoDBManager.Instance.createInboxList();
            }
            
            Task taskToSave = null;
            
            // Get the UID if it is supplied
            String paramValue;
            // uid is tried first and guid second, so when both are sent, uid wins.
            paramValue = getParameter(parameters, "uid");
            if (paramValue == null)
            {
                paramValue = getParameter(parameters, "guid");
                if (paramValue == null)
                {
                    // For update requests, this is an error because we don't know what task to update
                    if (isUpdate)
                    {
                        // An update without either identifier is rejected with a uid
                        // missing-parameter error. A create carries on with paramValue null.
                        returnString.Append(kProtocolXMLReturnHeader);
                        returnString.AppendFormat(kProtocolErrorParameterMissing,"uid");
                        tw.WriteLine(returnString.ToString());
                        return;
                    }
                    // For creates, it is allowed to not supply this parameter
                }
            }
            
            // Retrieve and/or Create the Task depending on isUpdate
            if (isUpdate)
            {
                // On update the task is loaded by identifier and then overwritten field by field.
                // Any optional field not sent in this request is cleared rather than kept. For
                // example, an update that omits notes sets note to null, and one that omits
                // duedate sets dueDate to MinValue.
                taskToSave = TodoDBManager.Instance.taskForIdentifier(paramValue);
                if (taskToSave == null)
                {
                    returnString.Append(kProtocolXMLReturnHeader);
                    // When the task is missing, the error names it by the title parameter. If the
                    // title is also absent, the missing-title error is sent instead.
                    paramValue = getParameter(parameters, "title");
                    if (paramValue == null)
                    {
                        returnString.AppendFormat(kProtocolErrorParameterMissing,"title");
                    }
                    else
                    {
                        returnString.AppendFormat(kProtocolErrorTaskNotFound,paramValue);                        
                    }
                    tw.WriteLine(returnString.ToString());
                    return;
                }
            }
            else
            {
                // A create starts from a new Task, and the uid or guid read above is not copied
                // onto it. The reply later carries whatever identifier the Task holds once addTask
                // returns.
                taskToSave = new Task();
            }
            
            // Get the title                
            paramValue = getParameter(parameters, "title");                
            // Every path requires a title; without it nothing is saved.
            if (paramValue == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"title");
                tw.WriteLine(returnString.ToString());
                return;
            }
            taskToSave.name = paramValue;

            // Get Calendar            
            paramValue = getParameter(parameters, "calendar");                
            if (paramValue == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"calendar");
                tw.WriteLine(returnString.ToString());
                return;
            }
            else
            {
                // The calendar must be sent, but an identifier that matches no list is not an
                // error: the task is filed in the inbox. A task that getTasks reported under
                // calendar 0 therefore returns to the inbox, unless some list actually has the
                // identifier "0".
                TodoList calendar = TodoDBManager.Instance.listForIdentifier(paramValue);
                if (calendar != null)
                {
                    taskToSave.todoList = paramValue;
                }
                else
                {
                    taskToSave.todoList =inboxList.identifier;
                }
            }

            // Get priority
            int lprio = 0;
            paramValue = getParameter(parameters, "priority");                
            if (paramValue == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"priority");
                tw.WriteLine(returnString.ToString());
                return;
            }
            else
            {
                // priority must be present, but a value that does not parse as a 32-bit integer is
                // accepted as 0. "abc" raises FormatException and "3000000000" raises
                // OverflowException, and both are caught here.
                try
                {
                    lprio = Convert.ToInt32(paramValue);
                }
                catch (Exception)
                {
                    lprio = 0;
                }
            }
            taskToSave.priority = lprio;
            
            // Get CompletedDate (optional)
            paramValue = getParameter(parameters, "completeddate");
            if (paramValue != null)
            {
                // completeddate is the only completion input. Sending it makes getTasks report
                // iscompleted=1; omitting it sets MinValue, which marks the task as not completed.
                DateTime compdate =  DateTimeUtils.FromISO8601String(paramValue);
                taskToSave.completionDate = compdate;
            }
            else
            {
                taskToSave.completionDate = DateTime.MinValue;
            }

            // Get DueDate (optional)
            paramValue = getParameter(parameters, "duedate");
            if (paramValue != null)
            {
                DateTime duedate =  DateTimeUtils.FromISO8601String(paramValue);
                taskToSave.dueDate = duedate;
            }
            else
            {
                taskToSave.dueDate = DateTime.MinValue;
            }
            
            // lprio is a scratch integer reused for every numeric field, so it is reset to 0
            // before each parse. Without this reset, a missing has_due_time would inherit the
            // priority value parsed above.
            lprio=0;
            paramValue = getParameter(parameters, "has_due_time");                
            if (paramValue != null)
            {
                try
                {
                    lprio = Convert.ToInt32(paramValue);
                }
                catch (Exception)
                {
                    lprio = 0;
                }
            }
            // Any non-zero integer means true: "1" and "2" both set hasTime. "0", a missing value
            // and unparseable text such as "yes" all leave it false.
            taskToSave.hasTime = (lprio == 0) ? false : true;
            
            // Get StartDate (optional)
            paramValue = getParameter(parameters, "startdate");
            if (paramValue != null)
            {
                DateTime startDate =  DateTimeUtils.FromISO8601String(paramValue);
                taskToSave.startDate = startDate;
            }
            else
            {
                taskToSave.startDate = DateTime.MinValue;
            }                        

            // Get notes (optional)
            paramValue = getParameter(parameters, "notes");
            // notes is stored as sent, null when absent. getTasks leaves out null or empty notes.
            taskToSave.note = paramValue;

            // Get repeat        
            lprio=0;
            paramValue = getParameter(parameters, "repeat");                
            if (paramValue != null)
            {
                try
                {
                    lprio = Convert.ToInt32(paramValue);
                }
                catch (Exception)
                {
                    lprio = 0;
                }
            }
            // repeat becomes 0 when absent or unparseable, and getTasks then reports
            // <repeat>0</repeat>.
            taskToSave.recurrence = lprio;            
            
            // Get rep_advanced (optional)
            paramValue = getParameter(parameters, "rep_advanced");
            // The string fields from here down are copied without checks. For example, a context
            // value is not looked up, so an unknown context identifier is stored as given.
            taskToSave.advancedRecurrence = paramValue;
            

            // Get context (optional)
            paramValue = getParameter(parameters, "context");
            taskToSave.context = paramValue;
            

            // Get tag (optional)
            paramValue = getParameter(parameters, "tag");
            taskToSave.tags = paramValue;

            // Get status (optional)
            paramValue = getParameter(parameters, "status");
            taskToSave.status = paramValue;
            
            // Get type (optional)
            lprio=0;
            paramValue = getParameter(parameters, "type");                
            if (paramValue != null)
            {
                try
                {
                    lprio = Convert.ToInt32(paramValue);
                }
                catch (Exception)
                {
                    lprio = 0;
                }
            }
            // type follows the same rule as the other integers: absent or unparseable becomes 0.
            taskToSave.type = lprio;
            
            // Get starred (optional)
            lprio=0;
            paramValue = getParameter(parameters, "starred");                
            if (paramValue != null)
            {
                try
                {
                    lprio = Convert.ToInt32(paramValue);
                }
                catch (Exception)
                {
                    lprio = 0;
                }
            }
            // starred uses the same non-zero rule as has_due_time.
            taskToSave.starred = (lprio == 0) ? false : true;
            
            // Get type_data (optional)
            paramValue = getParameter(parameters, "type_data");
            taskToSave.typeData = paramValue;

            // Get sortorder (optional)
            lprio=0;
            paramValue = getParameter(parameters, "sort_order");                
            if (paramValue != null)
            {
                try
                {
                    lprio = Convert.ToInt32(paramValue);
                }
                catch (Exception)
                {
                    lprio = 0;
                }
            }
            // sort_order falls back to 0, the same value getTasks reports for a task created
            // without one.
            taskToSave.sortOrder = lprio;

            // Get parent_task (optional)
            paramValue = getParameter(parameters, "parent_task");
            // The parent task identifier is stored without checking that such a task exists.
            taskToSave.parentTask = paramValue;
            

            // Get location_alert (optional)
            paramValue = getParameter(parameters, "location_alert");
            taskToSave.locationAlert = paramValue;
            

            // Get expansion_properties (optional)
            paramValue = getParameter(parameters, "expansion_properties");
            taskToSave.expansionProperties = paramValue;
                                      
            // Save the Task
            returnString.Append(kProtocolXMLReturnHeader);
            // The header is appended once here, and each branch then appends either a result or an
            // error element.
            if (isUpdate)
            {                
                if (TodoDBManager.Instance.updateTask(taskToSave,ModId.TodoiPhone,true))
                {
                    Logger.Instance.RecordMessage(string.Format("Updated a Task named: {0}:{1}",taskToSave.name,taskToSave.identifier),Log.MessageType.Informational);
                    returnString.AppendFormat(kProtocolResult,1);
                }
                else
                {
                    returnString.Append(kProtocolErrorUpdatingTask);
                }
            }
            else
            {
                if (TodoDBManager.Instance.addTask(taskToSave,ModId.TodoiPhone))
                {
                    Logger.Instance.RecordMessage(string.Format("Created new Task named: {0}:{1}",taskToSave.name,taskToSave.identifier),Log.MessageType.Informational);
                    // A successful add answers with the task identifier, which the client needs to
                    // address this task in later updateTask, deleteTask or createNotification
                    // calls.
                    returnString.AppendFormat(kProtocolResult,taskToSave.identifier);
                } 
                else
                {
                    returnString.Append(kProtocolErrorAddingTask);
                }
            }
            
            // Return
            tw.WriteLine(returnString.ToString());
            return;
        }

        /// <summary>
        /// The handleDeleteTask method
        /// Implements the 'deleteTask'  request
        /// </summary >
        private void handleDeleteTask(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();
            
            // Get the UID 
            String paramValue;
            // Same uid-then-guid lookup as in task updates. Missing both is a uid
            // missing-parameter error, and nothing is deleted.
            paramValue = getParameter(parameters, "uid");
            if (paramValue == null)
            {
                paramValue = getParameter(parameters, "guid");
                if (paramValue == null)
                {
                    returnString.Append(kProtocolXMLReturnHeader);
                    returnString.AppendFormat(kProtocolErrorParameterMissing,"uid");
                    tw.WriteLine(returnString.ToString());
                    return;
                }
            }
                                                  
            // Delete the Task
            if (TodoDBManager.Instance.deleteTask(paramValue,ModId.TodoiPhone))
            {
                // A failed delete is reported as result 0, not as a protocol error element, so the
                // client has to check the value.
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolResult,"1");        
            }
            else
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolResult,"0");
            }
            
            // Return
            tw.WriteLine(returnString.ToString());
            return;
        }

        /// <summary>
        /// The handleGetCalendars method
        /// Returns the lists
        /// </summary >
        private void handleGetCalendars(Dictionary<string,string> parameters, TextWriter tw)
        {
            syncIsNeeded = true; // we flag that next time we need to do a sync, because during an iPhone sync the last modified date is interesting 
            // Setting the flag here means any session that lists calendars ends with
            // performFullSync in handleEndSyncSession or handleSyncSessionDone, even if nothing
            // was changed.
            StringBuilder returnString = new StringBuilder();
            TodoList inboxList = TodoDBManager.Instance.InboxList;
            if (inboxList == null)
            {
                inboxList = TodoDBManager.Instance.createInboxList();
            }     
            
            // Get the lists  
            List<TodoList> calendars = TodoDBManager.Instance.allLists(false);
            
            // write it out
            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<calendars>");
            foreach (TodoList c in calendars)
            {
                // Start the calendar element
                // Ignore the Inbox
                if (c.identifier != null && ! c.isInbox)
                {
                    returnString.Append("<calendar>");
                    returnString.AppendFormat("<uid>{0}</uid>", HttpUtility.HtmlEncode(c.identifier));
                    returnString.AppendFormat("<title>{0}</title>", HttpUtility.HtmlEncode(c.name));
                    
                    // The title is always written, even if empty. color is included only when
                    // non-empty, and sort_order is always present.
                    if (c.color != null && c.color.Length > 0)
                    {
                        returnString.AppendFormat("<color>{0}</color>", HttpUtility.HtmlEncode(c.color));
                    }
                    returnString.AppendFormat("<sort_order>{0}</sort_order>", c.sortOrder);
                    returnString.Append("</calendar>");
                }
            }
            // lastlistedit is the store's last list modification time, in the same timestamp
            // format as lasttaskedit.
            DateTime lastModDate = TodoDBManager.Instance.lastModifiedListDate();
            returnString.AppendFormat("<lastlistedit>{0}</lastlistedit>",HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastModDate)));
            returnString.Append("</calendars>");
            tw.WriteLine(returnString.ToString());
            // The logged count is the size of the full list from allLists, including the inbox and
            // any entries the loop skipped.
            Logger.Instance.RecordMessage(String.Format("getCalendars returned {0} lists",calendars.Count),Log.MessageType.Informational);
        }

        /// <summary>
        /// The handleDeleteCalendar method
        /// Implements the 'deleteCalendar'  request
        /// </summary >
        private void handleDeleteCalendar(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();
            
            // Get the UID
            String paramValue;
            // uid is preferred and guid is the fallback. Missing both is a uid missing-parameter
            // error, and nothing is deleted.
            paramValue = getParameter(parameters, "uid");
            if (paramValue == null)
            {
                paramValue = getParameter(parameters, "guid");
                if (paramValue == null)
                {
                    returnString.Append(kProtocolXMLReturnHeader);
                    returnString.AppendFormat(kProtocolErrorParameterMissing,"uid");
                    tw.WriteLine(returnString.ToString());
                    return;
                }
            }
            
            // get the list
            TodoList todoList = TodoDBManager.Instance.listForIdentifier(paramValue);
                                                   
            // Delete the List

            if (TodoDBManager.Instance.deleteList(paramValue,true)) 
            {
                // deleteList is called with true. As with tasks, a failed delete is reported as
                // result 0, not as an error element.
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolResult,"1");
            }
            else
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolResult,"0");
            }
            
            // Return
            tw.WriteLine(returnString.ToString());
            return;
        }

        /// <summary>
        /// The handleUpdateCalendar method
        /// Implements the 'updateCalendar'  request
        /// </summary >
        private void handleUpdateCalendar(Dictionary<string,string> parameters, TextWriter tw)
        {
            // Updating a list goes through the shared routine with isUpdate true.
            handleCreateOrUpdateCalendar(parameters, tw, true);
        }

        /// <summary>
        /// The handleCreateCalendar method
        /// Implements the 'createCalendar'  request
        /// </summary >
        private void handleCreateCalendar(Dictionary<string,string> parameters, TextWriter tw)
        {
            handleCreateOrUpdateCalendar(parameters, tw, false);
        }

        /// <summary>
        /// The handleCreateOrUpdateCalendar method
        /// The backend method for the 'createCalendar' and 'updateCalendar' requests
        /// </summary >
        private void handleCreateOrUpdateCalendar(Dictionary<string,string> parameters, TextWriter tw, bool isUpdate)
        {
            StringBuilder returnString = new StringBuilder();
            TodoList listToSave = new TodoList();
            
            // Get the UID if it is supplied
            String paramValue;
            // Same uid-then-guid lookup as for tasks. Only an update needs an identifier.
            paramValue = getParameter(parameters, "uid");
            if (paramValue == null)
            {
                paramValue = getParameter(parameters, "guid");
                if (paramValue == null)
                {
                    // For update requests, this is an error because we don't know what list to update
                    if (isUpdate)
                    {
                        returnString.Append(kProtocolXMLReturnHeader);
                        returnString.AppendFormat(kProtocolErrorParameterMissing,"uid");
                        tw.WriteLine(returnString.ToString());
                        return;
                    }
                }
            }
            
            // Retrieve and/or Create the List depending on isUpdate
            if (isUpdate && paramValue != null)
            {
                // On update the stored list is loaded, and a missing list is answered with the
                // updating-list error rather than a not-found error. The paramValue != null test
                // is always true here, because an update without an identifier has already
                // returned.
                listToSave = TodoDBManager.Instance.listForIdentifier(paramValue);
                if (listToSave == null)
                {
                    returnString.Append(kProtocolXMLReturnHeader);
                    returnString.Append(kProtocolErrorUpdatingList);
                    tw.WriteLine(returnString.ToString());
                    return;
                }
            }
            
            if (paramValue != null)
            {
                listToSave.identifier = paramValue;
            }
            
            // Get the title                
            paramValue = getParameter(parameters, "title");                
            // title is required on both paths, and it becomes the list name.
            if (paramValue == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"title");
                tw.WriteLine(returnString.ToString());
                return;
            }
            listToSave.name = paramValue;

            // Get color                
            paramValue = getParameter(parameters, "color");                
            // color is overwritten even when absent, so an update that omits it clears the stored
            // color to null.
            listToSave.color = paramValue;

            // Get SortOrder
            int lsortOrder = 0;
            // A sort_order that is missing, or that fails Convert.ToInt32 (for example "x" or
            // "3000000000"), becomes 0.
            paramValue = getParameter(parameters, "sort_order");
            if (paramValue != null)
            {
                try
                {
                    lsortOrder = Convert.ToInt32(paramValue);
                }
                catch (Exception)
                {
                    lsortOrder = 0;
                }
            }
            listToSave.sortOrder = lsortOrder;
                        
            // Save the List
            returnString.Append(kProtocolXMLReturnHeader);
            if (isUpdate)
            {                
                // A successful update answers with result 1; a failed one with the updating-list
                // error.
                if (TodoDBManager.Instance.updateList(listToSave))
                {
                    returnString.AppendFormat(kProtocolResult, 1);
                }
                else
                {
                    returnString.Append(kProtocolErrorUpdatingList);
                }
            }
            else
            {
                if (TodoDBManager.Instance.addList(listToSave))
                {
                    // A successful add answers with the list identifier: the one the client sent,
                    // or the one the list holds after addList.
                    returnString.AppendFormat(kProtocolResult,listToSave.identifier);                    
                } 
                else
                {
                    returnString.Append(kProtocolErrorAddingList);
                }
            }
            
            // Return
            tw.WriteLine(returnString.ToString());
            return;
        }


        /// <summary>
        /// The handleGetContexts method
        /// Returns the contexts
        /// </summary >
        private void handleGetContexts(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();
            
            // Contexts are always returned in full. There is no modified-after filter as there is
            // for tasks and notifications.
            List<Context> contexts = TodoDBManager.Instance.allContexts();
            
            // write it out
            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<contexts>");
            foreach (Context c in contexts)
            {
                // Start the context element
                if (c.identifier != null)
                {
                    // Contexts with a null identifier are skipped. mod_date is written for every
                    // context, even when it is DateTime.MinValue, whereas task dates are left out
                    // when unset.
                    returnString.Append("<context>");
                    returnString.AppendFormat("<uid>{0}</uid>", HttpUtility.HtmlEncode(c.identifier));
                    returnString.AppendFormat("<name>{0}</name>", HttpUtility.HtmlEncode(c.name));
                    returnString.AppendFormat("<mod_date>{0}</mod_date>", HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(c.modDate)));
                    
                    if (c.color != null && c.color.Length > 0)
                    {
                        returnString.AppendFormat("<color>{0}</color>", HttpUtility.HtmlEncode(c.color));
                    }
                    returnString.AppendFormat("<sort_order>{0}</sort_order>", c.sortOrder);
                    returnString.Append("</context>");
                }
            }
            // lastcontextedit is the store's last context modification time, formatted like the
            // other edit stamps.
            DateTime lastModDate = TodoDBManager.Instance.lastModifiedContextDate();
            returnString.AppendFormat("<lastcontextedit>{0}</lastcontextedit>",HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastModDate)));            
            returnString.Append("</contexts>");
            tw.WriteLine(returnString.ToString());
            Logger.Instance.RecordMessage(String.Format("getContexts returned {0} contexts",contexts.Count),Log.MessageType.Informational);
        }

        /// <summary>
        /// The handleDeleteContext method
        /// Implements the 'deleteContext'  request
        /// </summary >
        private void handleDeleteContext(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();
            
            // Get the UID
            String paramValue;
            // Same uid-then-guid lookup as the other delete calls; missing both is a uid
            // missing-parameter error.
            paramValue = getParameter(parameters, "uid");
            if (paramValue == null)
            {
                paramValue = getParameter(parameters, "guid");
                if (paramValue == null)
                {
                    returnString.Append(kProtocolXMLReturnHeader);
                    returnString.AppendFormat(kProtocolErrorParameterMissing,"uid");
                    tw.WriteLine(returnString.ToString());
                    return;
                }
            }
                                                   
            // Delete the Context
            if (TodoDBManager.Instance.deleteContext(paramValue,true)) 
            {
                // deleteContext is called with true, and a failed delete is reported as result 0.
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolResult,"1");
            }
            else
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolResult,"0");
            }
            
            // Return
            tw.WriteLine(returnString.ToString());
            return;
        }

        /// <summary>
        /// The handleUpdateContext method
        /// Implements the 'updateContext'  request
        /// </summary >
        private void handleUpdateContext(Dictionary<string,string> parameters, TextWriter tw)
        {
            // Updating a context goes through the shared routine with isUpdate true.
            handleCreateOrUpdateContext(parameters, tw, true);
        }

        /// <summary>
        /// The handleCreateContext method
        /// Implements the 'createContext'  request
        /// </summary >
        private void handleCreateContext(Dictionary<string,string> parameters, TextWriter tw)
        {
            handleCreateOrUpdateContext(parameters, tw, false);
        }

        /// <summary>
        /// The handleCreateOrUpdateContext method
        /// The backend method for the 'createContext' and 'updateContext' requests
        /// </summary >
        private void handleCreateOrUpdateContext(Dictionary<string,string> parameters, TextWriter tw, bool isUpdate)
        {
            StringBuilder returnString = new StringBuilder();
            // Both create and update start from a new Context, and the stored context is never
            // loaded. updateContext receives only the identifier, name, color and sort order sent
            // in this request, and any other context data is left to updateContext.
            Context contextToSave = new Context();
            
            // Get the UID if it is supplied
            String paramValue;
            // uid is preferred and guid is the fallback; only an update requires one.
            paramValue = getParameter(parameters, "uid");
            if (paramValue == null)
            {
                paramValue = getParameter(parameters, "guid");
                if (paramValue == null)
                {
                    // For update requests, this is an error because we don't know what context to update
                    if (isUpdate)
                    {
                        returnString.Append(kProtocolXMLReturnHeader);
                        returnString.AppendFormat(kProtocolErrorParameterMissing,"uid");
                        tw.WriteLine(returnString.ToString());
                        return;
                    }
                }
            }
            
            if (paramValue != null)
            {
                // As with lists, the identifier is set when sent on either path, so a create may
                // pick it.
                contextToSave.identifier = paramValue;
            }
            
            // Get the name                
            paramValue = getParameter(parameters, "name");                
            // Contexts take their label from a parameter called name, whereas tasks and lists use
            // title.
            if (paramValue == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"name");
                tw.WriteLine(returnString.ToString());
                return;
            }
            contextToSave.name = paramValue;

            
            // Get color                
            paramValue = getParameter(parameters, "color");                
            // An absent color becomes null.
            contextToSave.color = paramValue;
            
            // Get SortOrder
            int lsortOrder = 0;
            // sort_order becomes 0 when missing or when Convert.ToInt32 throws.
            paramValue = getParameter(parameters, "sort_order");
            if (paramValue != null)
            {
                try
                {
                    lsortOrder = Convert.ToInt32(paramValue);
                }
                catch (Exception)
                {
                    lsortOrder = 0;
                }
            }
            contextToSave.sortOrder = lsortOrder;
                        
            // Save the Context
            returnString.Append(kProtocolXMLReturnHeader);
            if (isUpdate)
            {                
                // A successful update answers with result 1; a failed one with the
                // updating-context error.
                if (TodoDBManager.Instance.updateContext(contextToSave))
                {
                    returnString.AppendFormat(kProtocolResult, 1);
                }
                else
                {
                    returnString.Append(kProtocolErrorUpdatingContext);
                }
            }
            else
            {
                if (TodoDBManager.Instance.addContext(contextToSave))
                {
                    // A successful add answers with the context identifier.
                    returnString.AppendFormat(kProtocolResult,contextToSave.identifier);
                } 
                else
                {
                    returnString.Append(kProtocolErrorAddingContext);
                }
            }
            
            // Return
            tw.WriteLine(returnString.ToString());
            return;
        }

        /// <summary>
        /// The handleGetNotifications method
        /// Returns the notifications from the mail folders
        /// </summary >
        private void handleGetNotifications(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();

            TodoList inboxList = TodoDBManager.Instance.InboxList;
            if (inboxList == null)
            {
                inboxList = TodoDBManager.Instance.createInboxList();
            }       
            
            // Fill in the Optional Parameters
            DateTime modAfterValue = DateTime.MinValue;
            DateTime compAfterValue = DateTime.MinValue;
            bool compOnlyValue = false;
            
            // The filter parameters mirror getTasks: modafter and compafter are ISO 8601 with
            // MinValue meaning no filter, and notcomp counts only when it is exactly "1".
            String paramValue = getParameter(parameters, "modafter");
            if (paramValue!=null)
            {
                modAfterValue =  DateTimeUtils.FromISO8601String(paramValue);
            }
            
            paramValue= getParameter(parameters, "compafter");
            if (paramValue != null)
            {
                compAfterValue = DateTimeUtils.FromISO8601String(paramValue);
            }
            
            paramValue = getParameter(parameters, "notcomp");
            if (paramValue != null)
            {
                if (paramValue=="1")
                {
                    compOnlyValue = true;
                }
            }
            
            // The three values go unchanged to notificationsModifiedSince, which does the
            // filtering.
            List<Notification> notifications = TodoDBManager.Instance.notificationsModifiedSince(modAfterValue, compAfterValue, compOnlyValue);
            
            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<notifications>");
            foreach (Notification n in notifications)
            {
                // Start the Notification element
                returnString.Append("<notification>");
                // taskId is emitted only when set. triggerDate is written for every notification,
                // even when it is DateTime.MinValue.
                returnString.AppendFormat("<uid>{0}</uid>", HttpUtility.HtmlEncode(n.identifier));

                if (n.taskId != null)
                {
                    returnString.AppendFormat("<taskId>{0}</taskId>", HttpUtility.HtmlEncode(n.taskId));
                }

                returnString.AppendFormat("<triggerDate>{0}</triggerDate>", HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(n.triggerDate)));
                
                // An offset of exactly 0.0 is omitted, so a missing triggerOffset element means no
                // offset.
                if (n.triggerOffset != 0.0)
                {
                    // The offset is not HTML-encoded. Its decimal separator is a dot on every locale,
                    // as createNotification reads it.
                    returnString.AppendFormat(CultureInfo.InvariantCulture, "<triggerOffset>{0}</triggerOffset>",n.triggerOffset);
                }

                // soundName is included only when non-null, and moddate only when set.
                if (n.soundName !=null)
                {
                    returnString.AppendFormat("<soundName>{0}</soundName>", HttpUtility.HtmlEncode(n.soundName));
                }
                if (n.modDate != DateTime.MinValue)
                {                    
                    returnString.AppendFormat("<moddate>{0}</moddate>", HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(n.modDate)));
                }
                
                returnString.Append("</notification>");
            }
            // lastnotificationedit is the store's last notification modification time.
            DateTime lastModDate = TodoDBManager.Instance.lastModifiedNotificationDate();
            returnString.AppendFormat("<lastnotificationedit>{0}</lastnotificationedit>",HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastModDate)));            
            returnString.Append("</notifications>");
            tw.WriteLine(returnString.ToString());
            Logger.Instance.RecordMessage(String.Format("getNotifications returned {0} notifications",notifications.Count),Log.MessageType.Informational);
        }

        /// <summary>
        /// The handleGetDeletedNotifications method
        /// Returns the deleted notifications from the mail folders
        /// </summary >
        private void handleGetDeletedNotifications(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();
            
            DateTime afterValue = DateTime.MinValue;
          
            String paramValue = getParameter(parameters, "after");
            // The after cutoff is required, as it is for deleted tasks; without it the reply is a
            // missing-parameter error.
            if (paramValue==null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"after");
                tw.WriteLine(returnString.ToString());
                return;
            }
            afterValue =  DateTimeUtils.FromISO8601String(paramValue); 
                         
            // Every notification the store lists as deleted after the cutoff is returned.
            List<Notification> deletedNotifications  = TodoDBManager.Instance.notificationsDeletedSince(afterValue);
            
            // return all of the notifications using the XML response
            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<deleted>");
            foreach (Notification n in deletedNotifications)
            {
                // Start the notification element
                returnString.Append("<notification>");
                // Entries use <id> plus an optional moddate. Unlike deleted tasks, there is no
                // stamp element.
                returnString.AppendFormat("<id>{0}</id>", HttpUtility.HtmlEncode(n.identifier));

                if (n.modDate != DateTime.MinValue)
                {                    
                    returnString.AppendFormat("<moddate>{0}</moddate>", HttpUtility.HtmlEncode(DateTimeUtils.ToISO8601String(n.modDate)));
                }

                returnString.Append("</notification>");
            }
            // lastnotificationdelete does not depend on the after cutoff, because
            // lastDeletedNotificationDate takes no argument.
            DateTime lastDeleteDate = TodoDBManager.Instance.lastDeletedNotificationDate();
            returnString.AppendFormat("<lastnotificationdelete>{0}</lastnotificationdelete>",HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDeleteDate)));
            returnString.Append("</deleted>");
            tw.WriteLine(returnString.ToString());
            Logger.Instance.RecordMessage(String.Format("getDeletedNotifications returned {0} tasks",deletedNotifications.Count),Log.MessageType.Informational);
        }

        /// <summary>
        /// createNotification and updateNotification share one routine and differ only in isUpdate.
        /// </summary>
        private void handleCreateNotification(Dictionary<string,string> parameters, TextWriter tw)
        {
            handleCreateOrUpdateNotification(parameters, tw, false);
        }

        private void handleUpdateNotification(Dictionary<string,string> parameters, TextWriter tw)
        {
            handleCreateOrUpdateNotification(parameters, tw, true);
        }

        /// <summary>
        /// The handleCreateOrUpdateNotification method
        /// Implements the 'createNotification' and 'updateNotification' requests
        /// </summary >
        private void handleCreateOrUpdateNotification(Dictionary<string,string> parameters, TextWriter tw, bool isUpdate)
        {
            StringBuilder returnString = new StringBuilder();

            TodoList inboxList = TodoDBManager.Instance.InboxList;
            if (inboxList == null)
            {
                inboxList = TodoDBManager.Instance.createInboxList();
            }
            
            Notification notificationToSave = null;
            
            // Get the UID if it is supplied
            String paramValue;
            // Only uid is read here. Unlike tasks, lists and contexts, there is no guid fallback,
            // so an update sent with guid alone is rejected.
            paramValue = getParameter(parameters, "uid");
            if (paramValue == null)
            {
                // For update requests, this is an error because we don't know what notification to update
                if (isUpdate)
                {
                    returnString.Append(kProtocolXMLReturnHeader);
                    returnString.AppendFormat(kProtocolErrorParameterMissing,"uid");
                    tw.WriteLine(returnString.ToString());
                    return;
                }
                // For creates, it is allowed to not supply this parameter
            }           
            
            // Retrieve and/or Create the Notification depending on isUpdate
            if (isUpdate)
            {
                // An update loads the stored notification. A missing one is answered with the
                // updating-notification error, and the reply does not name the identifier.
                notificationToSave = TodoDBManager.Instance.notificationForIdentifier(paramValue);
                if (notificationToSave == null)
                {
                    returnString.Append(kProtocolXMLReturnHeader);
                    returnString.Append(kProtocolErrorUpdatingNotification);           
                    tw.WriteLine(returnString.ToString());
                    return;
                }
            }
            else
            {
                notificationToSave = new Notification();
            }
            
            // Get the taskId
            paramValue = getParameter(parameters, "taskId");                
            // taskId is required on both paths.
            if (paramValue == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"taskId");
                tw.WriteLine(returnString.ToString());
                return;
            }

            // The task must exist. A taskId matching no task is rejected with the task-not-found
            // error formatted with that identifier, so this method never saves a notification for
            // an unknown task.
            Task t = TodoDBManager.Instance.taskForIdentifier(paramValue);
            if (t == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorTaskNotFound, paramValue);
                tw.WriteLine(returnString.ToString());
                return;
            }

            // Set the Task
            notificationToSave.taskId = paramValue;            
      
            // Get triggerDate
            paramValue = getParameter(parameters, "triggerDate");                
            // triggerDate is required and is parsed as ISO 8601.
            if (paramValue == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"triggerDate");
                tw.WriteLine(returnString.ToString());
                return;
            }

            DateTime notificationTime =  DateTimeUtils.FromISO8601String(paramValue);
            notificationToSave.triggerDate = notificationTime;
            
            // Get alert offset (optional)
            double ldouble = 0.0;
            paramValue = getParameter(parameters, "triggerOffset");
            if (paramValue != null)
            {
                try
                {
                    // The offset is parsed with the invariant culture, so "-300.5" becomes -300.5
                    // on any system locale. Text that fails to parse becomes 0.0, which
                    // getNotifications then leaves out.
                    ldouble = Convert.ToDouble(paramValue, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    ldouble = 0.0;
                }
            }
            notificationToSave.triggerOffset = ldouble;
            
            // Get sound name (optional)
            paramValue = getParameter(parameters, "soundName");
            // soundName is copied as sent; an update that omits it sets it to null.
            notificationToSave.soundName = paramValue;
            
            // Save the Notification
            returnString.Append(kProtocolXMLReturnHeader);
            if (isUpdate)
            {                
                // updateNotification is called with true. Success answers with result 1; failure
                // with the updating-notification error.
                if (TodoDBManager.Instance.updateNotification(notificationToSave,true))
                {
                    returnString.AppendFormat(kProtocolResult,1);
                }
                else
                {
                    returnString.Append(kProtocolErrorUpdatingNotification);
                }
            }
            else
            {
                if (TodoDBManager.Instance.addNotification(notificationToSave))
                {
                    // A successful add answers with the notification identifier.
                    returnString.AppendFormat(kProtocolResult,notificationToSave.identifier);
                } 
                else
                {
                    returnString.Append(kProtocolErrorAddingNotification);
                }
            }
            
            // Return
            tw.WriteLine(returnString.ToString());
            return;
        }

        /// <summary>
        /// The handleDeleteNotification method
        /// Implements the 'deleteNotification'  request
        /// </summary >
        private void handleDeleteNotification(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();
            
            // Get the UID 
            String paramValue;
            // Only uid is accepted here, with no guid fallback; without it the reply is a
            // missing-parameter error.
            paramValue = getParameter(parameters, "uid");
            if (paramValue == null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolErrorParameterMissing,"uid");
                tw.WriteLine(returnString.ToString());
                return;
            }
            
            // Delete the Notification
            if (TodoDBManager.Instance.deleteNotification(paramValue,ModId.TodoiPhone))
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolResult,"1");        
            }
            else
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.AppendFormat(kProtocolResult,"0");
            }
            
            // Return
            tw.WriteLine(returnString.ToString());
            return;
        }

        /// <summary>
        /// Closes a session with a final snapshot, in this order: stamp the device, call
        /// lockForDeviceSyncing(true) for the ID sent in the reply, write the reply, release the
        /// lock, and only then run the deferred full sync. The client therefore has its answer
        /// before performFullSync starts.
        /// </summary>
        private void handleEndSyncSession(Dictionary<string,string> parameters, TextWriter tw)
        {
            StringBuilder returnString = new StringBuilder();
            string deviceUDID = getParameter(parameters, "deviceUDID");
            string appID = getParameter(parameters, "appID");
            // The device's last sync time is recorded only when both deviceUDID and appID are sent
            // and getDevice finds a match. Otherwise the session still closes normally.
            if ((deviceUDID != null) && (appID != null))
            {
                Device device = AppSettings.sharedInstance.getDevice(deviceUDID, appID);
                if (device != null)
                {
                    // The stamp is taken in UTC before updateAuthorizedDevices and
                    // notifyDeviceChanged are called, so both see the new value.
                    device.lastSyncStamp = DateTime.Now.ToUniversalTime();
                    AppSettings.sharedInstance.updateAuthorizedDevices();
                    AppSettings.sharedInstance.notifyDeviceChanged(device);
                }
            }
            
            // The lock is taken here only to get the ID for the reply. The same lock is released
            // with false once the reply has been written.
            string lockID = OutlookSyncService.Instance.lockForDeviceSyncing(true);
            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<session>");

            returnString.AppendFormat("<sessionid>{0}</sessionid>",
                                      HttpUtility.HtmlEncode(lockID));

            // The six store timestamps use the same order and element names as in startSyncSession
            // and getAccountInfo, so the client can compare them with the values it received when
            // the session began.
            DateTime lastDate = TodoDBManager.Instance.lastDeletedTaskDate();
            returnString.AppendFormat("<lastdelete>{0}</lastdelete>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedTaskDate();
            returnString.AppendFormat("<lasttaskedit>{0}</lasttaskedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedListDate();
            returnString.AppendFormat("<lastlistedit>{0}</lastlistedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedContextDate();
            returnString.AppendFormat("<lastcontextedit>{0}</lastcontextedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedNotificationDate();
            returnString.AppendFormat("<lastnotificationedit>{0}</lastnotificationedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));
            
            lastDate = TodoDBManager.Instance.lastDeletedNotificationDate();
            returnString.AppendFormat("<lastnotificationdelete>{0}</lastnotificationdelete>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));
            
            // Send the sync version system info
            // so we can know what versions out in the world are talking
            // to our TodoService
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string verString = ver.ToString();

            string aVer = verString.Substring(0, verString.LastIndexOf(".")); 
            string aRev = verString.Substring(verString.LastIndexOf(".") + 1);            
            // The platform fields are the OS version string and the Outlook product code reported
            // by OutlookSyncService.
            string winVer = Environment.OSVersion.ToString();                    
            string outlookString = string.Format("Outlook: {0}", OutlookSyncService.Instance.OutlookProductCode);

            returnString.AppendFormat("<elvatiaversion>{0}</elvatiaversion>",aVer);
            returnString.AppendFormat("<elvatiarevision>{0}</elvatiarevision>",aRev);
            returnString.AppendFormat("<elvatiaplatform>{0}</elvatiaplatform>",winVer);
            returnString.AppendFormat("<elvatiaplatformservice>{0}</elvatiaplatformservice>",outlookString);

            returnString.Append("</session>");            
            tw.WriteLine(returnString.ToString());

            Logger.Instance.RecordMessage("endSyncSession called",Log.MessageType.Informational);

            // Reset the Lock
            OutlookSyncService.Instance.lockForDeviceSyncing(false);

            // The flag is cleared before performFullSync, so a sync that throws is not retried at
            // the end of the next session. The exception is logged as a failure and does not
            // affect the reply, which has already been written.
            if (syncIsNeeded)
            {
                syncIsNeeded = false;
                try
                {
                    OutlookSyncService.Instance.performFullSync();
                }
                catch (Exception e)
                {
                    Logger.Instance.RecordMessage("Exception when attemping to perform a full sync to outlook", Log.MessageType.Failure);
                    Logger.Instance.RecordMessage(e, Log.MessageType.Failure);
                }
            }

        }
        
        /// <summary>
        /// A lighter closing call. It does the same device stamp, lock release and deferred sync as
        /// handleEndSyncSession, but takes no lock and replies with just result 1.
        /// </summary>
        private void handleSyncSessionDone(Dictionary<string,string> parameters, TextWriter tw)
        {
            string deviceUDID = getParameter(parameters, "deviceUDID");
            string appID = getParameter(parameters, "appID");
            if ((deviceUDID != null) && (appID != null))
            {
                Device device = AppSettings.sharedInstance.getDevice(deviceUDID, appID);
                if (device != null)
                {
                    device.lastSyncStamp = DateTime.Now.ToUniversalTime();
                    AppSettings.sharedInstance.updateAuthorizedDevices();
                    AppSettings.sharedInstance.notifyDeviceChanged(device);
                }
            }
            
            StringBuilder returnString = new StringBuilder();
            returnString.Append(kProtocolXMLReturnHeader);

            returnString.Append("<result>1</result>");
            
            tw.WriteLine(returnString.ToString());

            Logger.Instance.RecordMessage("syncSessionDone called",Log.MessageType.Informational);

            // Reset the Lock
            OutlookSyncService.Instance.lockForDeviceSyncing(false);

            if (syncIsNeeded)
            {
                syncIsNeeded = false;
                try
                {
                    OutlookSyncService.Instance.performFullSync();
                }
                catch (Exception e)
                {
                    Logger.Instance.RecordMessage("Exception when attemping to perform a full sync to outlook", Log.MessageType.Failure);
                    Logger.Instance.RecordMessage(e, Log.MessageType.Failure);
                }
            }
        }

        /// <summary>
        /// The handleGetVersionInfo method
        /// Returns the protocol version, version and revision of the sync service.
        /// </summary>
        private void handleGetVersionInfo(Dictionary<string,string> parameters, TextWriter tw)
        {
            // Reachable without authorization or a session. It reports the protocol version
            // constant and the assembly version, split at the last dot into version and revision,
            // with no platform details.
            StringBuilder returnString = new StringBuilder();

            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<versionInfo>");

            // Version              
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string verString = ver.ToString();

            string aVer = verString.Substring(0, verString.LastIndexOf(".")); 
            string aRev = verString.Substring(verString.LastIndexOf(".") + 1);       

            returnString.AppendFormat("<elvatiaprotocolversion>{0}</elvatiaprotocolversion>",kElvaTiaProtcolVersion);
            returnString.AppendFormat("<elvatiaversion>{0}</elvatiaversion>",aVer);
            returnString.AppendFormat("<elvatiarevision>{0}</elvatiarevision>",aRev);

            returnString.Append("</versionInfo>");            
            tw.WriteLine(returnString.ToString());

        }

        private void handleGetAccountInfo(Dictionary<string, string> parameters, TextWriter tw)
        {
            // Let's do a full sync now if we don't have a lock
            // this will setup a lock for iPhone
            // if there is one already held for iPhone
            // this will wait until the lock is released
            string lockID = OutlookSyncService.Instance.SyncSessionID;
            // A full sync runs only when no session lock is held. While a session is open, the
            // reply reflects the store as it stands.
            if (lockID == null)
            {
                try
                {
                    // The one-second pause runs only if doFullSync returns without throwing.
                    // Either way, the method goes on to build the reply.
                    OutlookSyncService.Instance.doFullSync(false);
                    System.Threading.Thread.Sleep(1000);
                }
                catch (Exception e)
                {
                    Logger.Instance.RecordMessage("Exception when attemping to perform a full sync to outlook", Log.MessageType.Failure);
                    Logger.Instance.RecordMessage(e, Log.MessageType.Failure);
                }
            }
            
            StringBuilder returnString = new StringBuilder();

            returnString.Append(kProtocolXMLReturnHeader);
            // The reply carries the same timestamps and version details as startSyncSession,
            // wrapped in <account> instead of <session> and without a sessionid. A client can
            // therefore check for changes without opening a session.
            returnString.Append("<account>");

            DateTime lastDate = TodoDBManager.Instance.lastDeletedTaskDate();
            returnString.AppendFormat("<lastdelete>{0}</lastdelete>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedTaskDate();
            returnString.AppendFormat("<lasttaskedit>{0}</lasttaskedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedListDate();
            returnString.AppendFormat("<lastlistedit>{0}</lastlistedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedContextDate();
            returnString.AppendFormat("<lastcontextedit>{0}</lastcontextedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedNotificationDate();
            returnString.AppendFormat("<lastnotificationedit>{0}</lastnotificationedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));
            
            lastDate = TodoDBManager.Instance.lastDeletedNotificationDate();
            returnString.AppendFormat("<lastnotificationdelete>{0}</lastnotificationdelete>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));
            
            // Send the sync version system info
            // so we can know what versions out in the world are talking
            // to our TodoService
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string verString = ver.ToString();

            string aVer = verString.Substring(0, verString.LastIndexOf(".")); 
            string aRev = verString.Substring(verString.LastIndexOf(".") + 1);            
            string winVer = Environment.OSVersion.ToString();                    
            string outlookString = string.Format("Outlook: {0}", OutlookSyncService.Instance.OutlookProductCode);

            returnString.AppendFormat("<elvatiaprotocolversion>{0}</elvatiaprotocolversion>",kElvaTiaProtcolVersion);
            returnString.AppendFormat("<elvatiaversion>{0}</elvatiaversion>",aVer);
            returnString.AppendFormat("<elvatiarevision>{0}</elvatiarevision>",aRev);
            returnString.AppendFormat("<elvatiaplatform>{0}</elvatiaplatform>",winVer);
            returnString.AppendFormat("<elvatiaplatformservice>{0}</elvatiaplatformservice>",outlookString);

            returnString.Append("</account>");            
            tw.WriteLine(returnString.ToString());
        }
        
        /// <summary>
        /// The handleStartSyncSession method
        /// </summary>
        private void handleStartSyncSession(Dictionary<string,string> parameters, TextWriter tw)
        {
            // see if there were any changes we need to wait for
            // to be applied to outlook
            try
            {
                // This full sync and its one-second pause run on every start request, including
                // one refused below because a session is already open.
                OutlookSyncService.Instance.doFullSync(false);
                System.Threading.Thread.Sleep(1000);
            }
            catch (Exception e)
            {
                Logger.Instance.RecordMessage("Exception when attemping to perform a full sync to outlook", Log.MessageType.Failure);
                Logger.Instance.RecordMessage(e, Log.MessageType.Failure);
            }

            StringBuilder returnString = new StringBuilder();

            // see if we already have a lock            
            string lockID = OutlookSyncService.Instance.SyncSessionID;
            // Only one session can exist at a time. Any current SyncSessionID, whoever holds it,
            // makes this request fail with the session-not-available error until endSyncSession or
            // syncSessionDone releases the lock.
            if (lockID != null)
            {
                returnString.Append(kProtocolXMLReturnHeader);
                returnString.Append(kProtocolErrorSyncSessionNotAvailable);
                tw.WriteLine(returnString.ToString());
                return;
            }
            
            // The ID returned when the lock is taken becomes the sessionid the client must send
            // with every later request; validateSessionID compares it with SyncSessionID.
            lockID = OutlookSyncService.Instance.lockForDeviceSyncing(true);
            
            returnString.Append(kProtocolXMLReturnHeader);
            returnString.Append("<session>");

            returnString.AppendFormat("<sessionid>{0}</sessionid>",
                                      HttpUtility.HtmlEncode(lockID));

            DateTime lastDate = TodoDBManager.Instance.lastDeletedTaskDate();
            returnString.AppendFormat("<lastdelete>{0}</lastdelete>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedTaskDate();
            returnString.AppendFormat("<lasttaskedit>{0}</lasttaskedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedListDate();
            returnString.AppendFormat("<lastlistedit>{0}</lastlistedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedContextDate();
            returnString.AppendFormat("<lastcontextedit>{0}</lastcontextedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));

            lastDate = TodoDBManager.Instance.lastModifiedNotificationDate();
            returnString.AppendFormat("<lastnotificationedit>{0}</lastnotificationedit>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));
            
            lastDate = TodoDBManager.Instance.lastDeletedNotificationDate();
            returnString.AppendFormat("<lastnotificationdelete>{0}</lastnotificationdelete>",
                                        HttpUtility.HtmlEncode(DateTimeUtils.ToTimeStampString(lastDate)));
            
            // Send the sync version system info
            // so we can know what versions out in the world are talking
            // to our TodoService
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string verString = ver.ToString();

            string aVer = verString.Substring(0, verString.LastIndexOf(".")); 
            string aRev = verString.Substring(verString.LastIndexOf(".") + 1);            
            string winVer = Environment.OSVersion.ToString();                    
            string outlookString = string.Format("Outlook: {0}", OutlookSyncService.Instance.OutlookProductCode);

            returnString.AppendFormat("<elvatiaprotocolversion>{0}</elvatiaprotocolversion>",kElvaTiaProtcolVersion);
            returnString.AppendFormat("<elvatiaversion>{0}</elvatiaversion>",aVer);
            returnString.AppendFormat("<elvatiarevision>{0}</elvatiarevision>",aRev);
            returnString.AppendFormat("<elvatiaplatform>{0}</elvatiaplatform>",winVer);
            returnString.AppendFormat("<elvatiaplatformservice>{0}</elvatiaplatformservice>",outlookString);

            returnString.Append("</session>");            
            tw.WriteLine(returnString.ToString());            
        }

        /// <summary>
        /// The validateSessionID method
        /// Validate that the 'sessionid' parameter is
        /// valid.
        /// </summary>
        private bool validateSessionID(Dictionary<string,string> parameters, TextWriter tw)
        {
            // Returns false after writing an error reply, or true without writing anything, so the
            // dispatcher simply stops on false.
            String paramValue;
            paramValue = getParameter(parameters, "sessionid");                    
            if (paramValue == null)
            {
                StringBuilder errString = new StringBuilder();
                errString.Append(kProtocolXMLReturnHeader);
                errString.AppendFormat(kProtocolErrorParameterMissing, "sessionid");
                tw.WriteLine(errString.ToString());
                return false;
            }
            else
            {
                string currentSessionID = OutlookSyncService.Instance.SyncSessionID;                
                // The match is exact and case-sensitive. With no session open, SyncSessionID is
                // null and every sessionid is rejected with the invalid-session error.
                if (currentSessionID == null || ! currentSessionID.Equals(paramValue))
                {

                    StringBuilder returnString = new StringBuilder();
                    returnString.Append(kProtocolXMLReturnHeader);
                    returnString.Append(kProtocolErrorSyncSessionInvalid);
                    tw.WriteLine(returnString.ToString());
                    return false;
                }                
            }

            OutlookSyncService.Instance.lockForDeviceSyncing(true); // make sure the lock is kept fresh
            
            return true;
        }
    }
}
