/*
 * Stores lists, contexts, tasks and notifications in one SQLite file through a single shared
 * connection, and computes the next occurrence of recurring tasks once they are completed. On
 * first access, Instance opens the file; if the current file is missing, it first upgrades an
 * older file into place, and it creates the four tables only when no file exists after that. Every
 * data method takes dbLock, builds SQL from the fixed column lists, and turns rows back into
 * objects through the FromReader helpers, which read columns by position. Deletes mostly set a
 * flag and a new mod_date, which the Since and lastModified/lastDeleted queries use to report
 * changes. processCompletedTasks drives recurrence: it completes children, inserts a copy of the
 * finished task, moves the children between the copy and the original, and advances the original's
 * dates.
 */
using System.Data.SQLite;
using System.Data.Common;
using System.Runtime.InteropServices;
using System.IO;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using ElvaTia;

namespace ElvaTia
{
    /// <summary>
    /// The constructor is private, so the only way to get an instance is the Instance property.
    /// Constructing an instance opens, migrates or creates the database at once.
    /// </summary>
    public class TodoDBManager
    {
        /// <summary>
        /// The current file name. initDatabase opens this path, and migrateOldDBIfNeeded copies an
        /// older file to this name before upgrading the copy in place.
        /// </summary>
        private const string kGalrorixTodoDB = "GalrorixTodo_v5.sqlitedb";
        /// <summary>
        /// Older file names, probed newest first by migrateOldDBIfNeeded. The first one found
        /// decides which ALTER and CREATE steps run on the copy.
        /// </summary>
        private const string kGalrorixTodoDBv4 = "GalrorixTodo_v4.sqlitedb";
        private const string kGalrorixTodoDBv3 = "GalrorixTodo_v3.sqlitedb";        
        private const string kGalrorixTodoDBv2 = "GalrorixTodo_v2.sqlitedb";
        private const string kGalrorixTodoDBv1 = "GalrorixTodo_v1.sqlitedb";

        /// <summary>
        /// Created on first use by Instance while it holds a lock on the type, so concurrent first
        /// callers get one manager and one open connection.
        /// </summary>
        private static TodoDBManager instance;
        /// <summary>
        /// The one connection every method uses, set in initDatabase. If the factory lookup fails,
        /// the field stays null; if only Open fails, it is set but not open. In both cases the
        /// error is only logged.
        /// </summary>
        private SQLiteConnection dbConnection;
        /// <summary>
        /// Serialises every statement and transaction on dbConnection. It is a Monitor lock, which
        /// the thread holding it can enter again. moveTasksToUnfiledFromList depends on this when
        /// it reads InboxList while already inside the lock.
        /// </summary>
        private object dbLock = new object();

        /// <summary>
        /// Column order for task SELECTs. taskFromReader reads by position: index 0 is identifier,
        /// 11 is mod_id, 24 is starred and 26 is expansion_properties. Adding or reordering a name
        /// here needs the same change there. Every name must exist in the table, which is why
        /// migration adds starred, location_alert and expansion_properties to older files.
        /// </summary>
        private const string kDBTaskTableRows = "identifier,list,context,priority,deleted,read_only,due_date_has_time,due_date,start_date,completion_date,mod_date,mod_id,name,note,recurrence,advanced_recurrence,tags,status,type,type_data,parent,sort_order,outlook_id,toodledo_id,starred,location_alert,expansion_properties";
        /// <summary>
        /// Column order for list SELECTs, read by position in listFromReader: 3 is mod_date, 4 is
        /// deleted, 5 is read_only and 9 is toodledo_id.
        /// </summary>
        private const string kDBListTableRows = "identifier,type,name,mod_date,deleted,read_only,color,sort_order,outlook_id,toodledo_id";
        /// <summary>
        /// Column order for context SELECTs, read by position in contextFromReader. The contexts
        /// table also has a deleted column. WHERE clauses filter on it, but it is not in this list
        /// and is never read into a Context.
        /// </summary>
        private const string kDBContextTableRows = "identifier,name,mod_date,color,sort_order,outlook_id,toodledo_id";
        /// <summary>
        /// Column order for notification SELECTs, read by position in notificationFromReader: 2 is
        /// mod_date, 4 is triggerdate, 5 is triggeroffset and 6 is sound.
        /// </summary>
        private const string kDBNotificationTableRows = "identifier,task_id,mod_date,deleted,triggerdate,triggeroffset,sound";

        /// <summary>
        /// One bit per weekday, Monday through Sunday in rising powers of two.
        /// _processRecurrenceForTaskAdvancedEveryMonTueEtc ORs them into a mask and tests each
        /// candidate day against it.
        /// </summary>
        private const int MON_SELECTION = 0x1;
        private const int TUE_SELECTION = 0x2;
        private const int WED_SELECTION = 0x4;
        private const int THU_SELECTION = 0x8;
        private const int FRI_SELECTION = 0x10;
        private const int SAT_SELECTION = 0x20;
        private const int SUN_SELECTION = 0x40;
        /// <summary>
        /// The Monday to Friday bits together: 0x1+0x2+0x4+0x8+0x10 = 0x1F.
        /// </summary>
        private const int WEEKDAY_SELECTION = 0x1F;
        /// <summary>
        /// The Saturday and Sunday bits together: 0x20+0x40 = 0x60.
        /// </summary>
        private const int WEEKEND_SELECTION = 0x60;

        private TodoDBManager()
        {
            // All opening work happens here, so the first read of Instance pays for any migration
            // or table creation.
            this.initDatabase();
        }

        /// <summary>
        /// Builds the file path, upgrades an older file when the current one is missing, then opens
        /// the connection. It creates the tables only for a file that did not exist before opening.
        /// </summary>
        private void initDatabase() {

            bool createNew = false;
            
            // Obtain the Windows user application data directory
            String appDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
            appDataFolder = Path.Combine(appDataFolder, "Galrorix Todo");
            // The folder must exist before File.Copy during migration and before SQLite opens the
            // path, so it is created first.
            if (!Directory.Exists(appDataFolder)) {
                Directory.CreateDirectory(appDataFolder);
            }
            
            // This path is rebuilt the same way inside migrateOldDBIfNeeded. Both places must
            // agree on folder and file name, or migration writes a file that is never opened.
            String databasePath = Path.Combine(appDataFolder, kGalrorixTodoDB);
            
            // Check if an older version exists and can be copied, perform data migration
            if (!File.Exists(databasePath)) {
                this.migrateOldDBIfNeeded();
            }
            
            // Checked again after migration. A successful migration leaves the current file in
            // place, so createNew stays false and the upgraded tables are kept. If nothing was
            // found, or migration failed and deleted its copy, the file is absent and the schema
            // is created below.
            if (!File.Exists(databasePath)) {
                createNew = true;
            }

            try {
            
                // Instantiate the database
                DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.SQLite");
                // The provider is looked up by its invariant name, so System.Data.SQLite must be
                // registered where the program runs. The cast is needed because the rest of the
                // class uses the SQLite-specific command, reader and transaction types.
                this.dbConnection = (SQLiteConnection)factory.CreateConnection();
                this.dbConnection.ConnectionString = "Data Source=" + databasePath;
				// createNew was decided before this call because opening a missing path can itself
				// create the file, and after that an existence check could not tell new from old.
				this.dbConnection.Open();
            
                if (createNew) {
                    // createDatabase expects an empty file. On a file that already has these
                    // tables, the first CREATE TABLE would throw, the transaction would roll back,
                    // and the error would land in the catch below.
                    this.createDatabase();
                }
                              
            } catch (Exception ex) {
				// Every failure from factory lookup to table creation ends here. Instance still
				// returns the manager, and the failure shows only in the log.
				Logger.Instance.RecordMessage("Error loading DB", Log.MessageType.Error);
                Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
            }
        }
        
        /// <summary>
        /// Copies the newest older file to the current name and brings the copy up to the current
        /// schema. The older file is removed only after every step has committed. Run it only when
        /// the current file is absent: File.Copy will not overwrite, and the failure path deletes
        /// databasePath.
        /// </summary>
        private void migrateOldDBIfNeeded() {
            // Takes dbLock so migration cannot overlap other database work. Its only caller,
            // initDatabase, runs it during construction.
            lock(this.dbLock) {
                // At most one of these flags becomes true, naming the version found. If none does,
                // the method returns, so past that point exactly one is set and it chooses which
                // upgrade blocks run.
                bool oldVersionv4 = false;
                bool oldVersionv3 = false;
                bool oldVersionv2 = false;
                
                // Obtain the Windows user application data directory
                String appDataFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                appDataFolder = Path.Combine(appDataFolder, "Galrorix Todo");
                if (!Directory.Exists(appDataFolder)) {
                   Directory.CreateDirectory(appDataFolder);
                }

                String databasePath = Path.Combine(appDataFolder, kGalrorixTodoDB);
                // Holds the path of whichever older file the probe below finds, so afterwards it
                // may be the v3 or v2 path despite its name.
                String oldv4DatabasePath = Path.Combine(appDataFolder, kGalrorixTodoDBv4);
                
                // Takes the newest old file present, trying v4, then v3, then v2.
                // kGalrorixTodoDBv1 is never used here.
                oldVersionv4 = System.IO.File.Exists(oldv4DatabasePath);
                if (!oldVersionv4) {
                    oldv4DatabasePath = Path.Combine(appDataFolder, kGalrorixTodoDBv3);                        
                    oldVersionv3 = System.IO.File.Exists(oldv4DatabasePath);
                    if (!oldVersionv3) {
                        oldv4DatabasePath = Path.Combine(appDataFolder, kGalrorixTodoDBv2);
                        oldVersionv2 = System.IO.File.Exists(oldv4DatabasePath);                        
                        if (!oldVersionv2) {
                            return; // nothing to migrate
                        }
                    }
                }
                
                SQLiteConnection connection = null;
                bool upgraded = false;
                try {
                    
                    // false makes the copy fail if the target exists. The caller rules that out by
                    // checking for the current file first.
                    System.IO.File.Copy(oldv4DatabasePath, databasePath, false);
                    
                    // Instantiate the Database
                    DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.SQLite");
                    connection = (SQLiteConnection)factory.CreateConnection();
                    connection.ConnectionString = "Data Source=" + databasePath;
                    connection.Open();
                    
                    // The steps build on each other. A v2 file gets starred, the notifications
                    // table and the two newest task columns; a v3 file gets the table and the two
                    // columns; a v4 file gets only the two columns. Each step commits on its own,
                    // but a failure in a later step still discards the whole copy in the catch.
                    if(oldVersionv2) {
                        using(SQLiteTransaction transaction = connection.BeginTransaction()) {   
                            // add starred column
                            SQLiteCommand command = new SQLiteCommand("ALTER TABLE tasks ADD COLUMN starred INTEGER;", connection);
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                    
                    if(oldVersionv2 || oldVersionv3) {
                        // The notifications schema here must match the one in createDatabase and
                        // kDBNotificationTableRows, or migrated files would fail the notification
                        // SELECTs.
                        using(SQLiteTransaction transaction = connection.BeginTransaction()) {   
                            // add notifications table
                            SQLiteCommand command = new SQLiteCommand("CREATE TABLE notifications(identifier TEXT PRIMARY KEY, task_id TEXT, mod_date DOUBLE, deleted INTEGER, triggerdate DOUBLE, triggeroffset INTEGER, sound TEXT);", connection);
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                    
                    // True on every path that reaches this point, since the early return is the
                    // only way all three flags stay false.
                    if (oldVersionv2 || oldVersionv3 || oldVersionv4) {
                        using(SQLiteTransaction transaction = connection.BeginTransaction()) {   
                            // add location_alert and expansion_properties columns
                            SQLiteCommand command = new SQLiteCommand("ALTER TABLE tasks ADD COLUMN location_alert TEXT;", connection);
                            command.ExecuteNonQuery();                            
                            command = new SQLiteCommand("ALTER TABLE tasks ADD COLUMN expansion_properties TEXT;", connection);
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }                        
                    }
                    
                    // Closed before the old file is deleted and before initDatabase opens its own
                    // connection to the same path.
                    connection.Close();
                    // Set before the old file is deleted, so a failure while deleting it keeps the
                    // finished upgrade instead of discarding it in the catch.
                    upgraded = true;
                    System.IO.File.Delete(oldv4DatabasePath);
                    
                } catch (Exception ex) {
                    Logger.Instance.RecordMessage("Error migrating DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    // A half-upgraded copy is not kept: the old file stays, and a new store is created.
                    if (!upgraded) {
                        // The copy's connection is closed before the delete, since a file still
                        // held open by this connection may not be deletable.
                        if (connection != null) {
                            connection.Close();
                        }
                        System.IO.File.Delete(databasePath);
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates all four tables in one transaction, so either the whole schema exists or none of
        /// it does. The columns match what migration produces from older files and must stay in
        /// step with the TableRows lists.
        /// </summary>
        private void createDatabase()
        {
            lock(this.dbLock){
            
                using(SQLiteTransaction transaction = this.dbConnection.BeginTransaction())
                {                        
                    String command = "CREATE TABLE contexts(identifier TEXT PRIMARY KEY, name TEXT, mod_date DOUBLE, deleted INTEGER, color TEXT, sort_order INTEGER, outlook_id TEXT, toodledo_id TEXT);";
                    SQLiteCommand aCommand = new SQLiteCommand(command, this.dbConnection);
                    aCommand.ExecuteNonQuery();
                    command = "CREATE TABLE lists(identifier TEXT PRIMARY KEY, type INTEGER, name TEXT, mod_date DOUBLE, deleted INTEGER, read_only INTEGER, color TEXT, sort_order INTEGER, outlook_id TEXT, toodledo_id TEXT);";
                    aCommand = new SQLiteCommand(command, this.dbConnection);
                    aCommand.ExecuteNonQuery();
                    // tasks has 27 columns, in the same names and order as kDBTaskTableRows. For
                    // taskFromReader, only the order of the SELECT list matters.
                    command = "CREATE TABLE tasks(identifier TEXT PRIMARY KEY, list TEXT, context TEXT, priority INTEGER, deleted INTEGER, read_only INTEGER, due_date_has_time INTEGER, due_date DOUBLE, start_date DOUBLE, completion_date DOUBLE, mod_date DOUBLE, mod_id INTEGER, name TEXT, note TEXT, recurrence INTEGER, advanced_recurrence TEXT, tags TEXT, status TEXT, type INTEGER, type_data TEXT, parent TEXT, sort_order INTEGER, outlook_id TEXT, toodledo_id TEXT, starred INTEGER, location_alert TEXT, expansion_properties TEXT);";                       
                    aCommand = new SQLiteCommand(command, this.dbConnection);
                    aCommand.ExecuteNonQuery();
                    command = "CREATE TABLE notifications(identifier TEXT PRIMARY KEY, task_id TEXT, mod_date DOUBLE, deleted INTEGER, triggerdate DOUBLE, triggeroffset INTEGER, sound TEXT);";
                    aCommand = new SQLiteCommand(command, this.dbConnection);
                    aCommand.ExecuteNonQuery();
                    // If any CREATE throws, Commit is never reached and disposing the transaction
                    // rolls back the tables already created.
                    transaction.Commit();
                }
            }
        }
        
        public void init() 
        {
        }


        // Destructor
        ~TodoDBManager()
        {
            // Closes the shared connection when the singleton is finalised; Dispose does nothing
            // when the connection's own finalizer has already run.
            if (this.dbConnection != null) {
                this.dbConnection.Dispose();
            }
        }

  /// <summary>
  /// Returns the one manager, constructing it on first access. Construction opens or creates the
  /// database while the type lock is held, so other threads asking for Instance wait until that
  /// finishes.
  /// </summary>
  public static TodoDBManager Instance
        {
            get 
            {
                // Every read of Instance takes this lock, not only the first one.
                lock(typeof(TodoDBManager)) 
                {
                    if (instance == null)
                    {
                        instance = new TodoDBManager();
                    }
                    return instance;
                }
            }
        }
    
        /// <summary>
        /// Each read goes to the database through createInboxList, which inserts an inbox row when
        /// none exists. Reading this property can therefore write.
        /// </summary>
        public TodoList InboxList {
            get {
                TodoList answer = this.createInboxList();
                return answer;
            }
        }
            
       // We assume the list of lists will always be small enough to store in memory (maybe a few thousand max)
       public List<TodoList> allLists(bool includeDeleted) 
       {
            // When includeDeleted is false, only rows whose deleted is NULL or 0 are returned.
            // NULL must count as live because addList never writes the deleted column.
            List<TodoList> answer = new List<TodoList>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM lists", kDBListTableRows);
                    if (!includeDeleted) 
                    {
                        aSB.Append(" WHERE (deleted IS NULL OR deleted = 0)");
                    }

                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    // On a query error the catch logs, and the method returns whatever rows were
                    // read before the error, possibly none.
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            TodoList aList = listFromReader(dr);
                            answer.Add(aList);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error reaing lists in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public Dictionary<string, TodoList> allListsByIdentifier(bool includeDeleted) 
        {
            // When an identifier appears on more than one row, the first row seen is kept unless a
            // later row is live, in which case the later row replaces it. With rows A deleted then
            // A live, the live row wins; with A live then A deleted, the live row stays.
            Dictionary<string, TodoList> answer = new Dictionary<string, TodoList>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM lists", kDBListTableRows);
                    if (!includeDeleted) 
                    {
                        aSB.Append(" WHERE (deleted IS NULL OR deleted = 0)");
                    }

                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            TodoList aList = listFromReader(dr);
                            if (!answer.ContainsKey(aList.identifier)) 
                            {
                                answer.Add(aList.identifier, aList);
                            }
                            else
                            {
                                if(!aList.isDeleted)
                                {
                                    answer[aList.identifier] = aList;
                                }
                                
                            }
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error reaing lists in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public List<TodoList> listsWithChangesSince(DateTime aDate)
        {
            // Returns live lists whose mod_date is strictly after aDate. DateTime.MinValue turns
            // the date filter off and returns every live list.
            List<TodoList> answer = new List<TodoList>();
            lock(this.dbLock)
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM lists WHERE (deleted IS NULL OR deleted = 0)", kDBListTableRows);
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        // Writers store the timestamp of DateTime.Now.ToUniversalTime(), so aDate
                        // should be UTC for this comparison to line up with stored values.
                        aSB.AppendFormat(" mod_date>{0}", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            TodoList aList = listFromReader(dr);
                            answer.Add(aList);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error in listsDeletedSince in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public List<TodoList> listsDeletedSince(DateTime aDate)
        {
            // Returns lists with deleted = 1 whose mod_date is after aDate. deleteList stamps
            // mod_date at deletion, so the date filter finds lists deleted since then.
            List<TodoList> answer = new List<TodoList>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM lists WHERE (deleted = 1)", kDBListTableRows);
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        aSB.AppendFormat(" mod_date>{0}", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            TodoList aList = listFromReader(dr);
                            answer.Add(aList);
                        }
                    }
                } catch(Exception ex) 
                {
                   // Errors here go only to the console, not to the Logger.
                   System.Console.WriteLine("Exception in listsDeletedSince reading lists in db: " + ex.Message);
                }
            }
            return answer;
        }

        public bool addList(TodoList list)
        {
            // Inserts a new row stamped with the current UTC time. A null identifier is replaced
            // by a new GUID string, and the caller's object keeps it so the list can be referenced
            // afterwards. The deleted column is not written and stays NULL, which the live filters
            // treat as not deleted.
            if(list==null)
            {
                return false;
            }
            if(list.identifier==null)
            {
                list.identifier = Guid.NewGuid().ToString();
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    // The using block disposes the transaction. If ExecuteNonQuery throws, Commit
                    // is skipped and disposal rolls the insert back before the catch returns
                    // false.
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            // An identifier that already exists violates the PRIMARY KEY. The
                            // insert then throws, nothing is written and the method returns false.
                            command.CommandText = "INSERT INTO lists (identifier,type,name,mod_date,read_only,color,sort_order,outlook_id,toodledo_id) VALUES (@identifier,@type,@name,@mod_date,@read_only,@color,@sort_order,@outlook_id,@toodledo_id)";                                
					        SQLiteParameter param = new SQLiteParameter();		                    
					        command.Parameters.AddWithValue("@identifier", list.identifier);
					        command.Parameters.AddWithValue("@type", list.type);
					        command.Parameters.AddWithValue("@name", list.name);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@read_only", list.isReadOnly);
					        command.Parameters.AddWithValue("@color", list.color);
					        command.Parameters.AddWithValue("@sort_order", list.sortOrder);
					        command.Parameters.AddWithValue("@outlook_id", list.outlookId);
					        command.Parameters.AddWithValue("@toodledo_id", list.toodledoId);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error in addList in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Sets a list's deleted flag after first handling its tasks: they are either moved to the
        /// inbox or flagged deleted. The inbox itself cannot be deleted. The check reads InboxList,
        /// which creates an inbox if none exists yet.
        /// </summary>
        public bool deleteList(String identifier, bool moveTasksToUnfiled)
        {
            if(identifier == null)
            {
                return false;
            }
            if (identifier.Equals(InboxList.identifier))
            {
                return false;
            }
            // The task step commits in its own transaction before the list update. If the later
            // update fails, the tasks stay moved or deleted while the list stays live.
            if (moveTasksToUnfiled) 
            {
                moveTasksToUnfiledFromList(identifier);
            }
            else
            {
                deleteAllTasksInList(identifier);
            }
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            // Only deleted and mod_date change. Name, type and sync ids stay, so
                            // listsDeletedSince can still report which list went away.
                            command.CommandText = "UPDATE lists SET deleted=@deleted,mod_date=@mod_date WHERE identifier=@identifier";                                
					        SQLiteParameter param = new SQLiteParameter();
					        command.Parameters.AddWithValue("@deleted", 1);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@identifier", identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error in deleteList in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        public bool updateList(TodoList list) 
        {
            if(list==null)
            {
                return false;
            }
            if(list.identifier==null)
            {
                return false;
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE lists SET type=@type,name=@name,mod_date=@mod_date,read_only=@read_only,color=@color,sort_order=@sort_order,outlook_id=@outlook_id,toodledo_id=@toodledo_id,deleted=@deleted WHERE identifier=@identifier";                                
					        SQLiteParameter param = new SQLiteParameter();
					        command.Parameters.AddWithValue("@type", list.type);
					        command.Parameters.AddWithValue("@name", list.name);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@read_only", list.isReadOnly);
					        command.Parameters.AddWithValue("@color", list.color);
					        command.Parameters.AddWithValue("@sort_order", list.sortOrder);
					        command.Parameters.AddWithValue("@outlook_id", list.outlookId);
					        command.Parameters.AddWithValue("@toodledo_id", list.toodledoId);
					        command.Parameters.AddWithValue("@deleted", list.isDeleted);
					        command.Parameters.AddWithValue("@identifier", list.identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error in updateList in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        public TodoList listNamed(String name)
        {
            // Matches name exactly and includes deleted lists. If several rows share the name, the
            // first row the query returns is used. null means no match or a query error.
            TodoList answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM lists WHERE name=@name", kDBListTableRows);

                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@name", name);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = listFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error in listNamed in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public TodoList listForIdentifier(String identifier)
        {
            // Includes deleted lists, so callers must check isDeleted when only live lists count.
            // null means no row or a query error.
            TodoList answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM lists WHERE identifier=@identifier", kDBListTableRows);

                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@identifier", identifier);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = listFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error in listForIdentifier in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public TodoList listForOutlookId(String outlookId)
        {
            // Matches on outlook_id, deleted lists included. The first row is used if several
            // share the id.
            TodoList answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM lists WHERE outlook_id=@outlook_id", kDBListTableRows);

                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@outlook_id", outlookId);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = listFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error in listForOutlookId in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        // Return the inbox
        public TodoList getInboxList() 
        {
            // The inbox is the list whose type is 1, as createInboxList stores it. Deleted rows
            // are not excluded, and only the first matching row is returned.
            TodoList answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM lists WHERE type=@type", kDBListTableRows);

                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    // Bound as a parameter, so the value compares against the INTEGER type column.
                    aCommand.Parameters.AddWithValue("@type", 1);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = listFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error getting inbox in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;        
        }

        // Create the inbox list
        public TodoList createInboxList() 
        {
            // if not found create a new one;
            TodoList answer = this.getInboxList();
            // If addList fails, the unsaved object is still returned, carrying the GUID that
            // addList assigned before its insert attempt.
            if (answer == null) 
            {
                answer = new TodoList();
                answer.name = "Inbox";
                answer.type = 1;
                this.addList(answer);
            }
            return answer;
        }
        
        /// <summary>
        /// Removes every list row outright, the inbox included; the next InboxList read recreates
        /// it. Tasks are untouched and keep their list identifiers.
        /// </summary>
        public bool deleteAllLists() 
        {
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "DELETE FROM lists";                                
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    System.Console.WriteLine("Exception in deleteAllLists removing the lists in db: " + ex.Message);
                    return false;
                }
            }
            return true;
        }

        public List<Context> allContexts() 
        {
            // Live contexts only. addContext never writes deleted, so new contexts have NULL there
            // and pass the filter.
            List<Context> answer = new List<Context>();
            lock(this.dbLock) 
            {
                try 
                {
                    String sql = String.Format("SELECT {0} FROM contexts WHERE (deleted IS NULL OR deleted = 0)", kDBContextTableRows);
                    SQLiteCommand aCommand = new SQLiteCommand(sql, this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Context aContext = contextFromReader(dr);
                            answer.Add(aContext);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error getting allContexts in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public List<Context> contextsWithChangesSince(DateTime aDate)
        {
            // Returns live contexts whose mod_date is after aDate. MinValue disables the date
            // filter.
            List<Context> answer = new List<Context>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM contexts WHERE (deleted IS NULL OR deleted = 0)", kDBContextTableRows);
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        aSB.AppendFormat(" mod_date>{0}", DateTimeUtils.ToUnixTimeStamp(aDate));                        
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Context aContext = contextFromReader(dr);
                            answer.Add(aContext);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error getting contextsWithChangesSince in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public List<Context> contextsDeletedSince(DateTime aDate)
        {
            // Returns contexts with deleted = 1 and a later mod_date. deleteContext stamps
            // mod_date when it sets the flag.
            List<Context> answer = new List<Context>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM contexts WHERE (deleted = 1)", kDBContextTableRows);
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        aSB.AppendFormat(" mod_date>{0}", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Context aContext = contextFromReader(dr);
                            answer.Add(aContext);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error getting contextsDeletedSince in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public bool addContext(Context context)
        {
            // As with lists, a missing identifier is filled with a new GUID on the caller's
            // object. deleted is left NULL, which counts as live.
            if(context==null)
            {
                return false;
            }
            if(context.identifier==null)
            {
                context.identifier = Guid.NewGuid().ToString();
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "INSERT INTO contexts (identifier,name,mod_date,color,sort_order,outlook_id,toodledo_id) VALUES (@identifier,@name,@mod_date,@color,@sort_order,@outlook_id,@toodledo_id)";                                
					        SQLiteParameter param = new SQLiteParameter();		                    
					        command.Parameters.AddWithValue("@identifier", context.identifier);
					        command.Parameters.AddWithValue("@name", context.name);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@color", context.color);
					        command.Parameters.AddWithValue("@sort_order", context.sortOrder);
					        command.Parameters.AddWithValue("@outlook_id", context.outlookId);
					        command.Parameters.AddWithValue("@toodledo_id", context.toodledoId);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling addContext in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        public bool deleteContext(String identifier, bool moveTasksToUnfiled)
        {
            // When moveTasksToUnfiled is false, tasks keep referencing this context's identifier,
            // and only the context row is flagged deleted. When true, the task update commits
            // separately before the flag is set.
            if(identifier == null)
            {
                return false;
            }
            if (moveTasksToUnfiled)
            {
                moveTasksToUnfiledFromContext(identifier);
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE contexts SET deleted=@deleted,mod_date=@mod_date WHERE identifier=@identifier";                                
					        SQLiteParameter param = new SQLiteParameter();
					        command.Parameters.AddWithValue("@deleted", 1);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@identifier", identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling deleteContext in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        public bool updateContext(Context context) 
        {            
            // Unlike updateList, this does not write deleted, so deleteContext is the only method
            // here that changes that flag. mod_date is always reset to now.
            if(context==null)
            {
                return false;
            }
            if(context.identifier==null)
            {
                return false;
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE contexts SET name=@name,mod_date=@mod_date,color=@color,sort_order=@sort_order,outlook_id=@outlook_id,toodledo_id=@toodledo_id WHERE identifier=@identifier";                                
					        command.Parameters.AddWithValue("@name", context.name);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@color", context.color);
					        command.Parameters.AddWithValue("@sort_order", context.sortOrder);
					        command.Parameters.AddWithValue("@outlook_id", context.outlookId);
					        command.Parameters.AddWithValue("@toodledo_id", context.toodledoId);
					        command.Parameters.AddWithValue("@identifier", context.identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling updateContext in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
  public Context contextForIdentifier(String identifier)
        {
            // Includes deleted contexts. null means no row or a query error.
            Context answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM contexts WHERE identifier=@identifier", kDBContextTableRows);

                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@identifier", identifier);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = contextFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling contextForIdentifier in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public Context contextForSyncId(String syncId)
        {
            // syncId is compared with outlook_id only, not toodledo_id.
            Context answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM contexts WHERE outlook_id=@sync_id", kDBContextTableRows);

                    SQLiteCommand aCommand = new SQLiteCommand(dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@sync_id", syncId);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = contextFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling contextForSyncId in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public bool deleteAllContexts() 
        {
            // Removes every context row outright. Tasks keep their context identifiers.
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "DELETE FROM contexts";                                
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling deleteAllContexts in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }

        public List<Task> allTasks(bool includeDeleted) 
        {
            // With includeDeleted false, only tasks whose deleted is NULL or 0 are returned. A
            // read failure stops the loop and returns the rows read so far.
            List<Task> answer = new List<Task>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks", kDBTaskTableRows);
                    if (!includeDeleted) 
                    {
                        aSB.Append(" WHERE (deleted IS NULL OR deleted = 0)");
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Task aTask = taskFromReader(dr);
                            answer.Add(aTask);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling allTasks in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

       public Dictionary<string, Task> allTasksByOutlookId(bool includeDeleted) 
       {
            // Tasks with a null or empty outlookId are skipped. For a repeated outlookId, a later
            // live row replaces the earlier one and a later deleted row does not, the same rule as
            // allListsByIdentifier.
            Dictionary<string, Task> answer = new Dictionary<string, Task>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks", kDBTaskTableRows);
                    if (!includeDeleted) 
                    {
                        aSB.Append(" WHERE (deleted IS NULL OR deleted = 0)");
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Task aTask = taskFromReader(dr);
                            if (aTask.outlookId != null && aTask.outlookId.Length > 0)
                            {
                                if (!answer.ContainsKey(aTask.outlookId))
                                {
                                    answer.Add(aTask.outlookId, aTask);
                                }
                                else
                                {
                                    if(!aTask.isDeleted)
                                    {
                                        answer[aTask.outlookId] = aTask;
                                    }
                                }
                            }
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling allTasks in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public List<Task> tasksModifiedSince(DateTime aDate, DateTime completionDate, bool uncompleted)
        {
            // Always drops deleted tasks, then applies one completion filter: uncompleted takes
            // priority, then a completionDate bound, else only completed tasks. Example:
            // uncompleted false, completionDate and aDate both MinValue gives WHERE (deleted IS
            // NULL OR deleted = 0) AND (completion_date!=0).
            List<Task> answer = new List<Task>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks WHERE (deleted IS NULL OR deleted = 0)", kDBTaskTableRows);
                    if (uncompleted) 
                    {
                        aSB.Append(" AND (completion_date IS NULL OR completion_date=0)");
                    }
                    else if (completionDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        aSB.AppendFormat(" (completion_date>{0})", DateTimeUtils.ToUnixTimeStamp(completionDate));
                    }
                    else
                    {
                        // In SQL, NULL != 0 is not true, so this keeps only tasks with a nonzero
                        // stored completion date. Uncompleted tasks, stored as NULL, drop out.
                        aSB.Append(" AND (completion_date!=0)");
                    }
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        // Applies to every completion mode. With aDate MinValue, no modification
                        // bound is added.
                        aSB.AppendFormat(" (mod_date>{0})", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Task aTask = taskFromReader(dr);
                            answer.Add(aTask);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling tasksModifiedSince in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public List<Task> tasksWithChangesSince(DateTime aDate)
        {
            // No deleted filter, so tasks deleted after aDate are included among the changes.
            // MinValue returns every row.
            List<Task> answer = new List<Task>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks", kDBTaskTableRows);
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" WHERE");
                        aSB.AppendFormat(" (mod_date>{0})", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Task aTask = taskFromReader(dr);
                            answer.Add(aTask);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling tasksWithChangesSince in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public List<Task> tasksWithChangesSinceNotModifiedBy(DateTime aDate, ModId modId)
        {
            // Includes deleted tasks. Rows whose mod_id is NULL are also excluded, because NULL !=
            // x is not true in SQL.
            List<Task> answer = new List<Task>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks", kDBTaskTableRows);
                    aSB.Append(" WHERE");
                    // The enum is formatted as its integer, matching how addTask, deleteTask and
                    // updateTask store mod_id.
                    aSB.AppendFormat(" (mod_id != {0})", (int)modId);
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        aSB.AppendFormat(" (mod_date>{0})", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Task aTask = taskFromReader(dr);
                            answer.Add(aTask);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling tasksWithChangesSinceNotModifiedBy in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }
        
        public List<Task> tasksDeletedSince(DateTime aDate)
        {
            // Returns tasks with deleted = 1 whose mod_date is after aDate. deleteTask and
            // deleteAllTasksInList both stamp mod_date when setting the flag.
            List<Task> answer = new List<Task>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks WHERE (deleted = 1)", kDBTaskTableRows);
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        aSB.AppendFormat(" mod_date>{0}", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Task aTask = taskFromReader(dr);
                            answer.Add(aTask);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling tasksDeletedSince in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }
        

        public bool addTask(Task task, ModId modId)
        {
            // mod_date is always the current UTC time and task.modDate is ignored. mod_id records
            // modId. A missing identifier is filled with a new GUID on the caller's object.
            if(task == null)
            {
                return false;
            }
            if (task.identifier == null)
            {
                task.identifier = Guid.NewGuid().ToString();
            }

            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "INSERT INTO tasks (identifier,list,context,priority,deleted,read_only,due_date_has_time,due_date,start_date,completion_date,mod_date,mod_id,name,note,recurrence,advanced_recurrence,tags,status,type,type_data,parent,sort_order,outlook_id,toodledo_id,starred,location_alert,expansion_properties) VALUES " + 
 " (@identifier,@list,@context,@priority,@deleted,@read_only,@due_date_has_time,@due_date,@start_date,@completion_date,@mod_date,@mod_id,@name,@note,@recurrence,@advanced_recurrence,@tags,@status,@type,@type_data,@parent,@sort_order,@outlook_id,@toodledo_id,@starred,@location_alert,@expansion_properties)";                                
					        SQLiteParameter param = new SQLiteParameter();		                    
					        command.Parameters.AddWithValue("@identifier", task.identifier);
					        command.Parameters.AddWithValue("@list", task.todoList);
					        command.Parameters.AddWithValue("@context", task.context);
					        command.Parameters.AddWithValue("@priority", task.priority);
					        command.Parameters.AddWithValue("@deleted", task.isDeleted);
					        command.Parameters.AddWithValue("@read_only", task.isReadOnly);
					        command.Parameters.AddWithValue("@due_date_has_time", task.hasTime);
					        command.Parameters.AddWithValue("@starred", task.starred);

					        // An unset DateTime.MinValue date is stored as NULL. taskFromReader
					        // skips NULL columns, so the date comes back unset.
					        if (task.dueDate != DateTime.MinValue) 
					        {
					            command.Parameters.AddWithValue("@due_date", DateTimeUtils.ToUnixTimeStamp(task.dueDate));
					        }
					        else 
					        {
					            command.Parameters.AddWithValue("@due_date", null);
					        }
					        if (task.startDate != DateTime.MinValue) 
					        {
					            command.Parameters.AddWithValue("@start_date", DateTimeUtils.ToUnixTimeStamp(task.startDate));
					        }
					        else
					        {
					            command.Parameters.AddWithValue("@start_date", null);
					        }					        
					        // Both MinValue and MaxValue count as no completion here and are
					        // stored as NULL.
					        if (task.completionDate != DateTime.MinValue && task.completionDate != DateTime.MaxValue) 
					        {
					            command.Parameters.AddWithValue("@completion_date", DateTimeUtils.ToUnixTimeStamp(task.completionDate));
					        }
					        else
					        {
					            command.Parameters.AddWithValue("@completion_date", null);
					        }
					        
					        
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@mod_id", (int)modId);
					        command.Parameters.AddWithValue("@name", task.name);
					        command.Parameters.AddWithValue("@note", task.note);
					        command.Parameters.AddWithValue("@recurrence", task.recurrence);
					        command.Parameters.AddWithValue("@advanced_recurrence", task.advancedRecurrence);
					        command.Parameters.AddWithValue("@tags", task.tags);
					        command.Parameters.AddWithValue("@status", task.status);
					        command.Parameters.AddWithValue("@type", task.type);
					        command.Parameters.AddWithValue("@type_data", task.typeData);
					        command.Parameters.AddWithValue("@parent", task.parentTask);
					        command.Parameters.AddWithValue("@sort_order", task.sortOrder);
					        command.Parameters.AddWithValue("@outlook_id", task.outlookId);
					        command.Parameters.AddWithValue("@toodledo_id", task.toodledoId);
					        command.Parameters.AddWithValue("@location_alert", task.locationAlert);
					        command.Parameters.AddWithValue("@expansion_properties", task.expansionProperties);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling addTask in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Flags the task deleted and stamps mod_date and mod_id, so tasksDeletedSince and
        /// lastDeletedTaskDate report it. Child tasks and notifications are not touched.
        /// removeTaskEntry is the version that removes the row.
        /// </summary>
        public bool deleteTask(String identifier, ModId modId)
        {
            if(identifier == null)
            {
                return false;
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE tasks SET deleted=@deleted,mod_date=@mod_date,mod_id=@mod_id WHERE identifier=@identifier";                                
					        command.Parameters.AddWithValue("@deleted", 1);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@mod_id", (int)modId);
					        command.Parameters.AddWithValue("@identifier", identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling deleteTask in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        public bool updateTask(Task task, ModId modId, bool updateModTime) 
        {

            // Writes every column from the task, so the object must be fully loaded, for example
            // from taskForIdentifier. Only completionDate MinValue is stored as NULL here, while
            // addTask also treats MaxValue as none. The affected-row count is not checked.
            Logger.Instance.RecordMessage(String.Format("updateTask called for task {0} and updateModTime is {1}", task.identifier, updateModTime), Log.MessageType.Informational);

            if(task==null)
            {
                return false;
            }
            if(task.identifier==null)
            {
                return false;
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE tasks SET list=@list,context=@context,priority=@priority,deleted=@deleted,read_only=@read_only,due_date_has_time=@due_date_has_time,due_date=@due_date,start_date=@start_date,completion_date=@completion_date,mod_date=@mod_date,mod_id=@mod_id,name=@name,note=@note,recurrence=@recurrence,advanced_recurrence=@advanced_recurrence,tags=@tags,status=@status,type=@type,type_data=@type_data,parent=@parent,sort_order=@sort_order,outlook_id=@outlook_id,toodledo_id=@toodledo_id,starred=@starred,location_alert=@location_alert,expansion_properties=@expansion_properties WHERE identifier=@identifier";                                
					        SQLiteParameter param = new SQLiteParameter();
					        command.Parameters.AddWithValue("@list", task.todoList);
					        command.Parameters.AddWithValue("@context", task.context);
					        command.Parameters.AddWithValue("@priority", task.priority);
					        command.Parameters.AddWithValue("@deleted", task.isDeleted);
					        command.Parameters.AddWithValue("@read_only", task.isReadOnly);
					        command.Parameters.AddWithValue("@due_date_has_time", task.hasTime);
					        command.Parameters.AddWithValue("@starred", task.starred);
					        if (task.dueDate != DateTime.MinValue) 
					        {
					            command.Parameters.AddWithValue("@due_date", DateTimeUtils.ToUnixTimeStamp(task.dueDate));
					        }
					        else 
					        {
					            command.Parameters.AddWithValue("@due_date", null);
					        }
					        if (task.startDate != DateTime.MinValue) 
					        {
					            command.Parameters.AddWithValue("@start_date", DateTimeUtils.ToUnixTimeStamp(task.startDate));
					        }
					        else
					        {
					            command.Parameters.AddWithValue("@start_date", null);
					        }					        
					        if (task.completionDate != DateTime.MinValue) 
					        {
					            command.Parameters.AddWithValue("@completion_date", DateTimeUtils.ToUnixTimeStamp(task.completionDate));
					        }
					        else
					        {
					            command.Parameters.AddWithValue("@completion_date", null);
					        }
					        
					        DateTime newModDate;
					        // Every call inside this class passes true, so recurrence processing
					        // always moves mod_date forward and the Since queries pick those tasks
					        // up.
					        if (updateModTime) 
					        { 
					            newModDate = DateTime.Now.ToUniversalTime();
					        } 
					        else 
					        {
					            newModDate = task.modDate;
					        }
					        Logger.Instance.RecordMessage(String.Format("Modifying task ModDate from {0} to {1}", task.modDate, newModDate), Log.MessageType.Informational);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(newModDate));
					        command.Parameters.AddWithValue("@mod_id", (int)modId);
					        command.Parameters.AddWithValue("@name", task.name);
					        command.Parameters.AddWithValue("@note", task.note);
					        command.Parameters.AddWithValue("@recurrence", task.recurrence);
					        command.Parameters.AddWithValue("@advanced_recurrence", task.advancedRecurrence);
					        command.Parameters.AddWithValue("@tags", task.tags);
					        command.Parameters.AddWithValue("@status", task.status);
					        command.Parameters.AddWithValue("@type", task.type);
					        command.Parameters.AddWithValue("@type_data", task.typeData);
					        command.Parameters.AddWithValue("@parent", task.parentTask);
					        command.Parameters.AddWithValue("@sort_order", task.sortOrder);
					        command.Parameters.AddWithValue("@outlook_id", task.outlookId);
					        command.Parameters.AddWithValue("@toodledo_id", task.toodledoId);
					        command.Parameters.AddWithValue("@location_alert", task.locationAlert);
					        command.Parameters.AddWithValue("@expansion_properties", task.expansionProperties);
					        command.Parameters.AddWithValue("@identifier", task.identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    // Errors here go only to the console, not to the Logger.
                    Console.WriteLine("Exception in updateTask adding the task in db: " + ex.Message);
                    return false;
                }
            }
            return true;
        }
        
        public Task taskForIdentifier(String identifier) 
        {
            // Includes deleted tasks. null means no row or a query error.
            Task answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks WHERE identifier=@identifier", kDBTaskTableRows);
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@identifier", identifier);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = taskFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling listForIdentifier in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
                
            return answer;
        }

        public Task taskForOutlookId(String outlookId)
        {
            // Matches outlook_id; the first row wins if several share it, deleted rows included.
            Task answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks WHERE outlook_id=@outlook_id", kDBTaskTableRows);
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@outlook_id", outlookId);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = taskFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling taskForOutlookId in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }
        
        public Task taskForToodledoId(String toodledoId)
        {
            // Matches toodledo_id; the first row wins if several share it, deleted rows included.
            Task answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks WHERE toodledo_id=@toodledo_id", kDBTaskTableRows);
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@toodledo_id", toodledoId);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = taskFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling taskForToodledoId in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }
        
        public bool deleteAllTasks() 
        {
            // Removes every task row outright. Notifications referring to those tasks remain.
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "DELETE FROM tasks";                                
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling deleteAllTasks in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        public bool removeTaskEntry(String identifier)
        {
            // Removes the row itself. Unlike deleteTask, this leaves nothing for tasksDeletedSince
            // or lastDeletedTaskDate to report.
            if(identifier == null)
            {
                return false;
            }

            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "DELETE FROM tasks WHERE identifier=@identifier";                      
					        command.Parameters.AddWithValue("@identifier", identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling removeTaskEntry in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        public DateTime lastDeletedTaskDate()
        {
            // Returns the newest mod_date among deleted tasks. MinValue comes back when there is
            // none, when the value is NULL, or when it is 0 or less, matching how the readers
            // treat nonpositive timestamps as unset.
            DateTime theAnswer = DateTime.MinValue;
            lock(this.dbLock) 
            {
                try 
                {
                    String sql = "SELECT mod_date FROM tasks WHERE (deleted = 1) ORDER BY mod_date DESC LIMIT 1";
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = sql;
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if (dr.Read() && !dr.IsDBNull(0))
                        {
                            double timeStamp = dr.GetDouble(0);
                            if (timeStamp > 0.0)
                            {
                                theAnswer = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                            }
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling lastDeletedTaskDate in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return theAnswer;
        }

        public DateTime lastDeletedNotificationDate()
        {
            // The same newest-timestamp rule as lastDeletedTaskDate, applied to deleted
            // notifications.
            DateTime theAnswer = DateTime.MinValue;
            lock(this.dbLock) 
            {
                try 
                {
                    String sql = "SELECT mod_date FROM notifications WHERE (deleted = 1) ORDER BY mod_date DESC LIMIT 1";
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = sql;
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if (dr.Read() && !dr.IsDBNull(0))
                        {
                            double timeStamp = dr.GetDouble(0);
                            if (timeStamp > 0.0)
                            {
                                theAnswer = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                            }
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling lastDeletedTaskDate in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return theAnswer;
        }
        
        public DateTime lastModifiedNotificationDate()
        {
            // Newest mod_date among live notifications, or MinValue when there is none.
            DateTime theAnswer = DateTime.MinValue;
            lock(this.dbLock) 
            {
                try 
                {
                    String sql = "SELECT mod_date FROM notifications WHERE (deleted IS NULL OR deleted = 0) ORDER BY mod_date DESC LIMIT 1";
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = sql;
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if (dr.Read() && !dr.IsDBNull(0))
                        {
                            double timeStamp = dr.GetDouble(0);
                            if (timeStamp > 0.0)
                            {
                                theAnswer = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                            }
                        }
                    }                    
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling lastModifiedNotificationDate in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return theAnswer;
        }
        

        public DateTime lastModifiedTaskDate()
        {
            // Newest mod_date among live tasks. Deletions are tracked separately by
            // lastDeletedTaskDate.
            DateTime theAnswer = DateTime.MinValue;
            lock(this.dbLock) 
            {
                try 
                {
                    String sql = "SELECT mod_date FROM tasks WHERE (deleted IS NULL OR deleted = 0) ORDER BY mod_date DESC LIMIT 1";
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = sql;
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if (dr.Read() && !dr.IsDBNull(0))
                        {
                            double timeStamp = dr.GetDouble(0);
                            if (timeStamp > 0.0)
                            {
                                theAnswer = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                            }
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling lastModifiedTaskDate in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return theAnswer;
        }
        
        public DateTime lastModifiedListDate()
        {
            // No deleted filter, so a deleted list's mod_date counts. Since deleteList stamps
            // mod_date, a deletion moves this date forward too.
            DateTime theAnswer = DateTime.MinValue;
            lock(this.dbLock) 
            {
                try 
                {
                    String sql = "SELECT mod_date FROM lists ORDER BY mod_date DESC LIMIT 1";
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = sql;
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if (dr.Read() && !dr.IsDBNull(0))
                        {
                            double timeStamp = dr.GetDouble(0);
                            if (timeStamp > 0.0)
                            {
                                theAnswer = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                            }
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling lastModifiedListDate in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return theAnswer;
        }
        
        
        public DateTime lastModifiedContextDate()
        {
            // No deleted filter. deleteContext stamps mod_date, so deleting a context also moves
            // this date forward.
            DateTime theAnswer = DateTime.MinValue;
            lock(this.dbLock) 
            {
                try 
                {
                    String sql = "SELECT mod_date FROM contexts ORDER BY mod_date DESC LIMIT 1";
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = sql;
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if (dr.Read() && !dr.IsDBNull(0))
                        {
                            double timeStamp = dr.GetDouble(0);
                            if (timeStamp > 0.0)
                            {
                                theAnswer = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                            }
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling lastModifiedContextDate in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return theAnswer;
        }
        
        // This will reset the list for any tasks with this list identifier back to the inbox
        public bool moveTasksToUnfiledFromList(String identifier) 
        {
            // Moves every task whose list equals identifier, deleted ones included, and leaves
            // mod_id as it was. The inbox identifier is read while dbLock is held. If no inbox
            // exists, createInboxList inserts one at that point.
            if(identifier == null)
            {
                return false;
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE tasks SET list=@newlist,mod_date=@mod_date WHERE list=@oldlist";                                
					        SQLiteParameter param = new SQLiteParameter();
					        command.Parameters.AddWithValue("@newlist", this.InboxList.identifier);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@oldlist", identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling moveTasksToUnfiledFromList in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        public bool deleteAllTasksInList(String identifier)
        {
            // Flags every task in the list as deleted and clears outlook_id and toodledo_id. After
            // that, taskForOutlookId, taskForToodledoId and allTasksByOutlookId no longer find
            // them.
            if(identifier == null)
            {
                return false;
            }

            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE tasks SET deleted=@deleted,mod_date=@mod_date,outlook_id=@outlook_id,toodledo_id=@toodledo_id WHERE list=@oldlist";                                
					        SQLiteParameter param = new SQLiteParameter();
					        command.Parameters.AddWithValue("@deleted", 1);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@outlook_id", null);
					        command.Parameters.AddWithValue("@toodledo_id", null);
					        command.Parameters.AddWithValue("@oldlist", identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling moveTasksToUnfiledFromList in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
        
        public bool moveTasksToUnfiledFromContext(String identifier) 
        {
            // Sets context to NULL for every task using this context, deleted ones included, and
            // bumps mod_date. list and mod_id stay.
            if(identifier == null)
            {
                return false;
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE tasks SET context=NULL,mod_date=@mod_date WHERE context=@oldContext";                                
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@oldContext", identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling moveTasksToUnfiledFromContext in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }

        public void processCompletedTasks(List<String> identifiers) 
        {
            // Each identifier is reloaded from the database, so the stored completionDate drives
            // the work, not any in-memory copy. Unknown identifiers are skipped. identifiers must
            // not be null, since foreach over null throws.
            foreach(String identifier in identifiers) 
            {
                Task t = this.taskForIdentifier(identifier);
                if(t!=null) 
                {
                    this._processCompletedTask(t);
                }
            }
        }

        
 public bool addNotification(Notification notification)
        {
            // mod_date is always now, and a missing identifier gets a new GUID on the caller's
            // object. triggerDate is converted without the MinValue check that the task dates get.
            if(notification == null)
            {
                return false;
            }
            if (notification.identifier == null)
            {
                notification.identifier = Guid.NewGuid().ToString();
            }

            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "INSERT INTO notifications (identifier,task_id,mod_date,deleted,triggerdate,triggeroffset,sound) VALUES " + 
 " (@identifier,@task_id,@mod_date,@deleted,@triggerdate,@triggeroffset,@sound)";                                
					        SQLiteParameter param = new SQLiteParameter();		                    
					        command.Parameters.AddWithValue("@identifier", notification.identifier);
					        command.Parameters.AddWithValue("@task_id", notification.taskId);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@deleted", notification.isDeleted);
					        command.Parameters.AddWithValue("@triggerdate", DateTimeUtils.ToUnixTimeStamp(notification.triggerDate));
					        command.Parameters.AddWithValue("@triggeroffset", notification.triggerOffset);
					        command.Parameters.AddWithValue("@sound", notification.soundName);                            
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling addNotification in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }


        public bool updateNotification(Notification notification, bool updateModTime) 
        {
            // Overwrites every column, deleted included, so the object must be complete. An
            // unknown identifier still returns true, because the row count is not checked.
            if(notification==null)
            {
                return false;
            }
            if(notification.identifier==null)
            {
                return false;
            }
            
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE notifications SET task_id=@task_id,mod_date=@mod_date,deleted=@deleted,triggerdate=@triggerdate,triggeroffset=@triggeroffset,sound=@sound WHERE identifier=@identifier";                                
					        SQLiteParameter param = new SQLiteParameter();
					        command.Parameters.AddWithValue("@task_id", notification.taskId);
					        // Passing false keeps the notification's own modDate, as updateTask does.
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(updateModTime ? DateTime.Now.ToUniversalTime() : notification.modDate));
					        command.Parameters.AddWithValue("@deleted", notification.isDeleted);
					        command.Parameters.AddWithValue("@triggerdate", DateTimeUtils.ToUnixTimeStamp(notification.triggerDate));
					        command.Parameters.AddWithValue("@triggeroffset", notification.triggerOffset);
					        command.Parameters.AddWithValue("@sound", notification.soundName);
					        command.Parameters.AddWithValue("@identifier", notification.identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    // Errors here go only to the console, not to the Logger.
                    System.Console.WriteLine("Exception in updateNotification updating in db: " + ex.Message);
                    return false;
                }
            }
            return true;
        }
                      
        public bool deleteNotification(String identifier, ModId modId)
        {
            // Flags the notification deleted and stamps mod_date, which
            // lastDeletedNotificationDate and notificationsDeletedSince report.
            if(identifier == null)
            {
                return false;
            }
            lock(this.dbLock) 
            {
                try
                {
                    SQLiteTransaction aTxn = this.dbConnection.BeginTransaction();
                    using(aTxn) 
                    {                        
                        using (SQLiteCommand command = new SQLiteCommand(dbConnection))
                        {
                            command.CommandText = "UPDATE notifications SET deleted=@deleted,mod_date=@mod_date WHERE identifier=@identifier";                                
					        command.Parameters.AddWithValue("@deleted", 1);
					        command.Parameters.AddWithValue("@mod_date", DateTimeUtils.ToUnixTimeStamp(DateTime.Now.ToUniversalTime()));
					        command.Parameters.AddWithValue("@identifier", identifier);
					        command.ExecuteNonQuery();                            
                        }
                        aTxn.Commit();
                    }
                }catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling deleteNotification in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                    return false;
                }
            }
            return true;
        }
        
         public Notification firstNotificationForTaskIdentifier(String identifier) 
        {            
            // Returns the earliest live notification for the task by triggerdate. In SQLite's
            // ascending order, rows with NULL triggerdate come first.
            Notification answer = null;
            lock(this.dbLock) 
            {            	
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM notifications WHERE task_id=@task_id AND (deleted IS NULL OR deleted = 0) ORDER BY triggerdate LIMIT 1", kDBNotificationTableRows);
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@task_id", identifier);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = notificationFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling firstNotificationForTaskIdentifier in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }                
            return answer;
        }

        public Notification notificationForIdentifier(String identifier)
        {
            // Includes deleted notifications. null means no row or a query error.
            Notification answer = null;
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM notifications WHERE identifier=@identifier", kDBNotificationTableRows);
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@identifier", identifier);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        if(dr.Read()) 
                        {
                            answer = notificationFromReader(dr);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling listForIdentifier in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
                
            return answer;
        }
        
        public List<Notification> notificationsModifiedSince(DateTime aDate, DateTime completionDate, bool uncompleted)
        {
            // Returns live notifications whose task is live and passes the same completion filter
            // as tasksModifiedSince, optionally changed after aDate. Example: uncompleted true and
            // aDate MinValue give ... AND (task_id IN (SELECT identifier FROM tasks WHERE (deleted
            // IS NULL OR deleted = 0) AND (completion_date IS NULL OR completion_date=0))).
            List<Notification> answer = new List<Notification>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM notifications WHERE (deleted IS NULL OR deleted = 0)", kDBNotificationTableRows);
                    aSB.Append(" AND (task_id IN (SELECT identifier FROM tasks WHERE (deleted IS NULL OR deleted = 0)");
                    if (uncompleted) 
                    {
                        aSB.Append(" AND (completion_date IS NULL OR completion_date=0)");
                    }
                    else if (completionDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        aSB.AppendFormat(" (completion_date>{0})", DateTimeUtils.ToUnixTimeStamp(completionDate));
                    }
                    else
                    {
                        aSB.Append(" AND (completion_date!=0)");
                    }
                    // Closes the subquery and the IN group opened above. Every completion branch
                    // appends inside them, so the parentheses always balance.
                    aSB.Append("))");
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        // Outside the subquery, so mod_date here is the notification's own column,
                        // not the task's.
                        aSB.AppendFormat(" (mod_date>{0})", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Notification aNotification = notificationFromReader(dr);
                            answer.Add(aNotification);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling tasksModifiedSince in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        public List<Notification> notificationsDeletedSince(DateTime aDate)
        {
            // Returns notifications with deleted = 1 changed after aDate, whatever the state of
            // their tasks.
            List<Notification> answer = new List<Notification>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM notifications WHERE (deleted = 1)", kDBNotificationTableRows);
                    if (aDate != DateTime.MinValue) 
                    {
                        aSB.Append(" AND");
                        aSB.AppendFormat(" mod_date>{0}", DateTimeUtils.ToUnixTimeStamp(aDate));
                    }
                    SQLiteCommand aCommand = new SQLiteCommand(aSB.ToString(), this.dbConnection);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Notification aNotification = notificationFromReader(dr);
                            answer.Add(aNotification);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling notificationsDeletedSince in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }

        // Private
        private TodoList listFromReader(SQLiteDataReader dr) 
        {
            TodoList answer;
            try 
            {
                answer = new TodoList();
                if(!dr.IsDBNull(0)) 
                {
                    answer.identifier = dr.GetString(0);
                }
                if(!dr.IsDBNull(1)) 
                {
                    answer.type = dr.GetInt32(1);
                }
                if(!dr.IsDBNull(2)) 
                {
                    answer.name = dr.GetString(2);
                }
                if(!dr.IsDBNull(3)) 
                {
                    double timeStamp = dr.GetDouble(3);
                    if (timeStamp > 0.0) 
                    {
                        answer.modDate = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                    }
                }
                if(!dr.IsDBNull(4)) 
                {
                    answer.isDeleted = dr.GetBoolean(4);
                }
                if(!dr.IsDBNull(5)) 
                {
                    answer.isReadOnly = dr.GetBoolean(5);
                }
                if(!dr.IsDBNull(6)) 
                {
                    answer.color = dr.GetString(6);
                }
                if(!dr.IsDBNull(7)) 
                {
                    answer.sortOrder = dr.GetInt32(7);
                }
                if(!dr.IsDBNull(8)) 
                {
                    answer.outlookId = dr.GetString(8);
                }
                if(!dr.IsDBNull(9)) 
                {
                    answer.toodledoId = dr.GetString(9);
                }
            } catch(Exception ex) 
            {
                answer = null;
                Logger.Instance.RecordMessage("Error calling listFromReader in DB", Log.MessageType.Error);
                Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
            }
            return answer; 
        }

        private Context contextFromReader(SQLiteDataReader dr) 
        {
            // Reads in kDBContextTableRows order, which has no deleted column, so a Context read
            // here never reflects the deleted flag. Any failure returns null.
            Context answer;
            try 
            {
                answer = new Context();
                if(!dr.IsDBNull(0)) 
                {
                    answer.identifier = dr.GetString(0);
                }
                if(!dr.IsDBNull(1)) 
                {
                    answer.name = dr.GetString(1);
                }
                if(!dr.IsDBNull(2)) 
                {
                    double timeStamp = dr.GetDouble(2);
                    if (timeStamp > 0.0) 
                    {
                        answer.modDate = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                    }
                }
                if(!dr.IsDBNull(3)) 
                {
                    answer.color = dr.GetString(3);
                }
                if(!dr.IsDBNull(4)) 
                {
                    answer.sortOrder = dr.GetInt32(4);
                }
                if(!dr.IsDBNull(5)) 
                {
                    answer.outlookId = dr.GetString(5);
                }
                if(!dr.IsDBNull(6)) 
                {
                    answer.toodledoId = dr.GetString(6);
                }
            } catch(Exception ex) 
            {
                answer = null;
                Logger.Instance.RecordMessage("Error calling contextFromReader in DB", Log.MessageType.Error);
                Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
            }
            return answer; 
        }
        
        private Notification notificationFromReader(SQLiteDataReader dr) 
        {
            // Reads in kDBNotificationTableRows order. A triggerdate of 0 or less is left unset,
            // and triggeroffset is read with GetDouble. Any failure returns null.
            Notification answer;
            try 
            {
                answer = new Notification();
                if(!dr.IsDBNull(0)) 
                {
                    answer.identifier = dr.GetString(0);
                }
                if(!dr.IsDBNull(1)) 
                {
                    answer.taskId = dr.GetString(1);
                }
                if(!dr.IsDBNull(2)) 
                {
                    double timeStamp = dr.GetDouble(2);
                    if (timeStamp > 0.0) 
                    {
                        answer.modDate = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                    }
                }
                if(!dr.IsDBNull(3)) 
                {
                    answer.isDeleted = dr.GetBoolean(3);
                }
                if(!dr.IsDBNull(4)) 
                {
                    double timeStamp = dr.GetDouble(4);
                    if (timeStamp > 0.0) 
                    {
                        answer.triggerDate = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                    }
                }
                if(!dr.IsDBNull(5)) 
                {
                    answer.triggerOffset = dr.GetDouble(5);
                }
                if(!dr.IsDBNull(6)) 
                {
                    answer.soundName = dr.GetString(6);
                }
            } catch(Exception ex) 
            {
                answer = null;
                Logger.Instance.RecordMessage("Error calling taskFromReader in DB", Log.MessageType.Error);
                Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
            }
            return answer; 
        }
        
        private Task taskFromReader(SQLiteDataReader dr)
        {
            // Reads in kDBTaskTableRows order. Dates stored as NULL or as 0 or less are left at
            // the Task defaults, and addTask and updateTask store unset dates as NULL. Any failure
            // returns null, so a single bad column loses the whole task.
            Task answer;
            try 
            {
                answer = new Task();
                if(!dr.IsDBNull(0)) 
                {
                    answer.identifier = dr.GetString(0);
                }
                if(!dr.IsDBNull(1)) 
                {
                    answer.todoList = dr.GetString(1);
                }
                if(!dr.IsDBNull(2)) 
                {
                    answer.context = dr.GetString(2);
                }
                if(!dr.IsDBNull(3)) 
                {
                    answer.priority = dr.GetInt32(3);
                }
                if(!dr.IsDBNull(4)) 
                {
                    answer.isDeleted = dr.GetBoolean(4);
                }
                if(!dr.IsDBNull(5)) 
                {
                    answer.isReadOnly = dr.GetBoolean(5);
                }
                if(!dr.IsDBNull(6)) {
                    answer.hasTime = dr.GetBoolean(6);
                }
                if(!dr.IsDBNull(7)) {
                    double timeStamp = dr.GetDouble(7);
                    if (timeStamp > 0.0) 
                    {
                        answer.dueDate = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                    }
                } 
                if(!dr.IsDBNull(8)) 
                {
                    double timeStamp = dr.GetDouble(8);
                    if (timeStamp > 0.0) 
                    {
                        answer.startDate = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                    }
                }               
                if(!dr.IsDBNull(9)) 
                {
                    double timeStamp = dr.GetDouble(9);
                    if (timeStamp > 0.0) 
                    {
                        answer.completionDate = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                    }
                }
                if(!dr.IsDBNull(10)) 
                {
                    double timeStamp = dr.GetDouble(10);
                    if (timeStamp > 0.0) 
                    {
                        answer.modDate = DateTimeUtils.FromUnixTimeStamp(timeStamp);
                    }
                }
                if(!dr.IsDBNull(11)) 
                {
                    // The stored integer is cast straight to ModId, so a number outside the enum's
                    // named values still produces a ModId.
                    answer.modId = (ModId)dr.GetInt32(11);
                }
                if(!dr.IsDBNull(12)) 
                {
                    answer.name = dr.GetString(12);
                }
                if(!dr.IsDBNull(13)) 
                {
                    answer.note = dr.GetString(13);
                }
                if(!dr.IsDBNull(14)) 
                {
                    answer.recurrence = dr.GetInt32(14);
                }
                if(!dr.IsDBNull(15)) 
                {
                    answer.advancedRecurrence = dr.GetString(15);
                }
                if(!dr.IsDBNull(16)) 
                {
                    answer.tags = dr.GetString(16);
                }
                if(!dr.IsDBNull(17)) 
                {
                    answer.status = dr.GetString(17);
                }
                if(!dr.IsDBNull(18)) 
                {
                    answer.type = dr.GetInt32(18);
                }
                if(!dr.IsDBNull(19)) 
                {
                    answer.typeData = dr.GetString(19);
                }
                if(!dr.IsDBNull(20)) 
                {
                    answer.parentTask = dr.GetString(20);
                }
                if(!dr.IsDBNull(21)) 
                {
                    answer.sortOrder = dr.GetInt32(21);
                }
                if(!dr.IsDBNull(22)) 
                {
                    answer.outlookId = dr.GetString(22);
                }
                if(!dr.IsDBNull(23)) 
                {
                    answer.toodledoId = dr.GetString(23);
                }
                if(!dr.IsDBNull(24)) 
                {
                    answer.starred = dr.GetBoolean(24);
                }
                if(!dr.IsDBNull(25)) 
                {
                    answer.locationAlert = dr.GetString(25);
                }
                if(!dr.IsDBNull(26)) 
                {
                    answer.expansionProperties = dr.GetString(26);
                }
                
            } catch(Exception ex)
            {
                answer = null;
                Logger.Instance.RecordMessage("Error calling taskFromReader in DB", Log.MessageType.Error);
                Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
            }
                
            return answer; 
        }
        
        
        
        public List<Task> _childTasksForParentTask(Task parentTask)
        {
            // Returns live tasks whose parent equals parentTask.identifier. Only one level is
            // read; grandchildren are not followed.
            List<Task> answer = new List<Task>();
            lock(this.dbLock) 
            {
                try 
                {                
                    StringBuilder aSB = new StringBuilder();
                    aSB.AppendFormat("SELECT {0} FROM tasks WHERE (deleted IS NULL OR deleted = 0) AND parent=@parent", kDBTaskTableRows);
                    SQLiteCommand aCommand = new SQLiteCommand(this.dbConnection);
                    aCommand.CommandText = aSB.ToString();
                    aCommand.Parameters.AddWithValue("@parent", parentTask.identifier);
                    using(SQLiteDataReader dr = aCommand.ExecuteReader()) 
                    {
                        while(dr.Read()) 
                        {
                            Task aTask = taskFromReader(dr);
                            answer.Add(aTask);
                        }
                    }
                } catch(Exception ex) 
                {
                    Logger.Instance.RecordMessage("Error calling _childTasksForParentTask in DB", Log.MessageType.Error);
                    Logger.Instance.RecordMessage(ex, Log.MessageType.Error);
                }
            }
            return answer;
        }
        
        private void _processCompletedTask(Task aTask) 
        {
            // For checklists and projects, each incomplete child gets the parent's completionDate
            // and is saved before recurrence runs. The children reloaded in
            // _processRecurrenceForTask then carry that date, so a recurring checklist duplicates
            // them under the completed copy and resets the originals.
            if (aTask.isChecklist || aTask.isProject) 
            {
                List<Task> childTasks = this._childTasksForParentTask(aTask);
                foreach (Task t in childTasks) 
                {
                    if (!t.isComplete) 
                    {
                        t.completionDate = aTask.completionDate;
                        this.updateTask(t, ModId.None, true);
                    }
                }
            }
            // Runs for every completed task. _processRecurrenceForTask returns at once for tasks
            // that are incomplete or not recurring.
            this._processRecurrenceForTask(aTask);
        }
        
        private void _processRecurrenceForTask(Task task) 
        {
            // Acts only on a completed task whose recurrence is not 0, 100, 9 or 109. It inserts a
            // copy, shares the children between the copy and the original, advances the original
            // through _fixupRecurrenceDataForTask, and strips recurrence from the copy. The
            // completed instance lives on as the copy, and the original identifier carries the
            // next occurrence.
            if (task == null) 
            {
                return;
            }
            
            if (task.completionDate == DateTime.MinValue) // not complete
            {
                return;
            }

            if (task.recurrence == 0 || task.recurrence == 100) // not recurring
            {
                return;
            }
            
            // 9 and 109 stop processing for a parent. In the child loop below, the same values
            // make a child borrow its parent's recurrence.
            if (task.recurrence == 9 || task.recurrence == 109)
            {
                return;
            }
            
            // duplicate the task - the copy stays completed, the original advances to its next occurrence
            Task newTask = task.copy();
            // addTask stamps mod_date now and assigns a GUID if the copy has no identifier.
            // newTask.identifier then becomes the parent of duplicated and moved children.
            this.addTask(newTask, ModId.None);
            
            // Read after the copy is inserted. The copy has no children yet, so every child listed
            // belongs to the original.
            List<Task> childTasks = this._childTasksForParentTask(task);
            // Children that recur, or every child of a checklist, stay with the original and are
            // reset or advanced, with a completed one first duplicated onto the copy. The
            // condition's && binds before its ||. Other incomplete children are deleted, and other
            // completed children move to the copy.
            foreach (Task childTask in childTasks)
            {
                // reset the recurring tasks as well
                if ((childTask.recurrence != 0) && (childTask.recurrence != 100) || task.isChecklist) {
                    
                    if (childTask.isComplete) {
                        // duplicate this one too
                        Task newChildTask = childTask.copy();
                        // The duplicate hangs under the completed copy with its recurrence
                        // cleared, so it records the finished item and never recurs itself.
                        newChildTask.parentTask = newTask.identifier;
                        newChildTask.recurrence = 0;
                        newChildTask.advancedRecurrence = null;
                        this.addTask(newChildTask, ModId.None);
                    }
                    
                    // The child was found through this parent, so this value is unchanged; the
                    // child stays with the original.
                    childTask.parentTask = task.identifier;
                    if (task.isChecklist) 
                    {
                        childTask.dueDate = DateTime.MinValue;
                        childTask.hasTime = false;
                        childTask.completionDate = DateTime.MinValue;
                        childTask.recurrence = 0;
                        childTask.advancedRecurrence = null;
                    }
                    else if (childTask.recurrence == 9 || childTask.recurrence == 109)
                    {
                        // The child borrows the parent's recurrence only for
                        // _fixupRecurrenceDataForTask, which advances the child's dates and saves
                        // it. The child then gets recurrence 9 whether it was 9 or 109, with no
                        // advanced text. Example: parent weekly (1), child 9 due Mar 1 becomes due
                        // Mar 8 with recurrence 9.
                        childTask.recurrence = task.recurrence;
                        childTask.advancedRecurrence = task.advancedRecurrence;
                        this._fixupRecurrenceDataForTask(childTask);
                        childTask.recurrence = 9;
                        childTask.advancedRecurrence = null;
                    }
                    // Saved with a fresh mod_date. For a checklist, this stores the cleared dates
                    // and completion set above.
                    this.updateTask(childTask, ModId.None, true);
                }
				else if (!childTask.isComplete) 
				{
				    // no need to duplicate incompleted tasks - delete it
					this.deleteTask(childTask.identifier, ModId.None);
                }
                else 
                {
                    // reassociate the previous task with the duplicate
                    childTask.parentTask = newTask.identifier;
                    // Reached only by a completed child that does not recur, under a parent that
                    // is not a checklist. It stays finished under the copy.
                    this.updateTask(childTask, ModId.None, true);
                }
            }
            // advance the original task to its next occurrence
            this._fixupRecurrenceDataForTask(task);
            
            // the completed copy no longer recurs
            newTask.recurrence = 0;
            // Until this save, the row addTask inserted still holds whatever recurrence the copy
            // carried. After it, the copy keeps its completion date and never recurs.
            newTask.advancedRecurrence = null;
            this.updateTask(newTask, ModId.None, true);           
        }

        public void _fixupRecurrenceDataForTask(Task newTask) 
        {
            // today holds the due date before advancing, despite its name. The start-date offset
            // below is measured from it.
            DateTime today = newTask.dueDate;
            Int32 advancedRecurrenceType;
            // 50 and 150 use the advanced text parsers; any other value takes the simple
            // fixed-step table. The switch sends results 0, 1 and 2 to the three parsers. Anything
            // else goes to the Unknown handler, which changes no dates, so the task is only
            // un-completed and saved.
            if (newTask.recurrence == 50 || newTask.recurrence == 150) 
            {
                advancedRecurrenceType = Task.advancedRecurrenceTypeForString(newTask.advancedRecurrence);
                switch (advancedRecurrenceType) 
                {
                    case 0:
                        this._processRecurrenceForTaskAdvancedEveryXDaysWeeksMonths(newTask);
                        break;
                    case 1:
                        this._processRecurrenceForTaskAdvancedTheXOfEachMonth(newTask);
                        break;
                    case 2:
                        this._processRecurrenceForTaskAdvancedEveryMonTueEtc(newTask);
                        break;
                    default:
                        this._processRecurrenceForTaskAdvancedUnknown(newTask);
                        break;
                }
            }
            else
            {
                this._processRecurrenceForTaskSimple(newTask);
            }
            
            // set completionDate to minvalue before incrementing time for reocurring events
            newTask.completionDate = DateTime.MinValue;
            
            // sync up start and due dates
            TimeSpan offset = newTask.dueDate.Subtract(today);
            // Moves the start date by as much as the due date moved. Example: recurrence 1, due
            // Mar 1, start Feb 27 gives due Mar 8, a 7-day offset and start Mar 6, keeping the
            // two-day gap. A MinValue start means no start date and stays.
            if (newTask.startDate != DateTime.MinValue) 
            {
                newTask.startDate = newTask.startDate.Add(offset);
            }
            
            // The advanced task is saved here on every path. When the caller is the child loop of
            // _processRecurrenceForTask, the child is saved again there after its recurrence is
            // restored.
            this.updateTask(newTask, ModId.None, true);
        }
        
        public void _processRecurrenceForTaskSimple(Task task) 
        {           
            // Values below 100 advance from the due date, or from today when there is none. Values
            // of 100 and over subtract 100 and advance from the completion date. Example: 102 with
            // completion Mar 3 gives mode 2 and a due date of Apr 3; 2 with due Mar 1 gives Apr 1
            // whenever it was completed.
            int recurrenceMode;
            DateTime recurrenceDate;
            if (task.recurrence < 100) 
            {
                recurrenceMode = task.recurrence;
                if (task.dueDate == DateTime.MinValue) 
                {
                    recurrenceDate = DateTime.Today;
                }
                else 
                {
                    recurrenceDate = task.dueDate;
                }
            }
            else 
            {
                recurrenceMode = task.recurrence - 100;
                recurrenceDate = task.completionDate;
            }
            
            // Steps by mode: 1 one week, 2 one month, 3 one year, 4 one day, 5 two weeks, 6 two
            // months, 7 six months, 8 three months. AddMonths clamps to the end of the month, so
            // Jan 31 plus one month is the last day of February.
            switch (recurrenceMode) 
            {
                case 1:
                    recurrenceDate = recurrenceDate.AddDays(7);
                    break;
                case 2:
                    recurrenceDate = recurrenceDate.AddMonths(1);
                    break;
                case 3:
                    recurrenceDate = recurrenceDate.AddYears(1);
                    break;
                case 4:
                    recurrenceDate = recurrenceDate.AddDays(1);
                    break;
                case 5:
                    recurrenceDate = recurrenceDate.AddDays(14);
                    break;
                case 6:
                    recurrenceDate = recurrenceDate.AddMonths(2);
                    break;
                case 7:
                    recurrenceDate = recurrenceDate.AddMonths(6);
                    break;
                case 8:
                    recurrenceDate = recurrenceDate.AddMonths(3);
                    break;
                default:
                    // The base date is still assigned below, so a task with no due date and an
                    // unmatched mode under 100 gets today, and one of 100 or more gets its
                    // completion date.
                    Logger.Instance.RecordMessage("A Non-Simple recurrence type was found while processing simple recurrence", Log.MessageType.Warning);
                    break;
            }
            
            task.dueDate = recurrenceDate;
        }        
        
        public void _processRecurrenceForTaskAdvancedEveryXDaysWeeksMonths(Task task) 
        {
            // Uses the same base date as the simple case. advancedRecurrence must read like "Every
            // 3 Weeks": the word Every, a count, then a unit, all compared without regard to case.
            // At least three space-separated words are read.
            DateTime recurrenceDate;
            if (task.recurrence < 100) 
            {
                if (task.dueDate == DateTime.MinValue) 
                {
                    recurrenceDate = DateTime.Today;
                }
                else
                {
                    recurrenceDate = task.dueDate;
                }
            }
            else
            {
                recurrenceDate = task.completionDate;
            }
            String[] components = task.advancedRecurrence.Split(' ');
            if (components[0].Equals("Every", StringComparison.OrdinalIgnoreCase)) 
            {
                int amount;
                try 
                {
                    // A count that is not an integer falls back to 1, so "Every other Week" moves
                    // one week.
                    amount= int.Parse(components[1]);
                }
                catch(Exception)
                {
                    amount = 1;
                }
                String type = components[2];
                if (type.Equals("Days", StringComparison.OrdinalIgnoreCase) || type.Equals("Day", StringComparison.OrdinalIgnoreCase))
                {
                    recurrenceDate = recurrenceDate.AddDays(amount);
                }
                else if (type.Equals("Weeks", StringComparison.OrdinalIgnoreCase) || type.Equals("Week", StringComparison.OrdinalIgnoreCase))
                {
                    // Weeks become days: "Every 3 Weeks" adds 21 days.
                    recurrenceDate = recurrenceDate.AddDays(amount*7);
                }
                else if (type.Equals("Months", StringComparison.OrdinalIgnoreCase) || type.Equals("Month", StringComparison.OrdinalIgnoreCase))
                {
                    recurrenceDate = recurrenceDate.AddMonths(amount);
                }
                else if (type.Equals("Years", StringComparison.OrdinalIgnoreCase) || type.Equals("Year", StringComparison.OrdinalIgnoreCase))
                {
                    recurrenceDate = recurrenceDate.AddYears(amount);
                }    
            }
            else
            {
                // The base date is still assigned below. A mismatched text leaves an existing due
                // date as it was for values under 100, sets today when there was none, and sets
                // the completion date for 150.
                Logger.Instance.RecordMessage("A mis-matched recurring task was not processed", Log.MessageType.Warning);
            }
            task.dueDate = recurrenceDate;
        }
         
        public void _processRecurrenceForTaskAdvancedTheXOfEachMonth(Task task) 
        {
            // Reads text like "The 2nd Tue ...". Word 1 is the ordinal and word 2 the weekday,
            // both compared without regard to case; later words are not read.
            DateTime recurrenceDate;
            if (task.recurrence < 100) 
            {
                if (task.dueDate == DateTime.MinValue) 
                {
                    recurrenceDate = DateTime.Today;
                }
                else
                {
                    recurrenceDate = task.dueDate;
                }
            }
            else
            {
                recurrenceDate = task.completionDate;
            }
            
            String[] components = task.advancedRecurrence.Split(' ');
            if (components[0].Equals("The", StringComparison.OrdinalIgnoreCase)) 
            {
                String dow = components[2];
                // A weekday name that matches none of the branches below falls back to Monday.
                DayOfWeek dayOfWeek = DayOfWeek.Monday;
                if (dow.Equals("Monday", StringComparison.OrdinalIgnoreCase) || dow.Equals("Mon", StringComparison.OrdinalIgnoreCase))
                {
                    dayOfWeek = DayOfWeek.Monday;
                }
                else if (dow.Equals("Tuesday", StringComparison.OrdinalIgnoreCase) || dow.Equals("Tue", StringComparison.OrdinalIgnoreCase) || dow.Equals("Tues", StringComparison.OrdinalIgnoreCase))
                {
                    dayOfWeek = DayOfWeek.Tuesday;
                }
                else if (dow.Equals("Wednesday", StringComparison.OrdinalIgnoreCase) || dow.Equals("Wed", StringComparison.OrdinalIgnoreCase))
                {
                    dayOfWeek = DayOfWeek.Wednesday;
                }
                else if (dow.Equals("Thursday", StringComparison.OrdinalIgnoreCase) || dow.Equals("Thu", StringComparison.OrdinalIgnoreCase) || dow.Equals("Thur", StringComparison.OrdinalIgnoreCase) || dow.Equals("Thurs", StringComparison.OrdinalIgnoreCase))
                {
                    dayOfWeek = DayOfWeek.Thursday;
                }
                else if (dow.Equals("Friday", StringComparison.OrdinalIgnoreCase) || dow.Equals("Fri", StringComparison.OrdinalIgnoreCase))
                {
                    dayOfWeek = DayOfWeek.Friday;
                }
                else if (dow.Equals("Saturday", StringComparison.OrdinalIgnoreCase) || dow.Equals("Sat", StringComparison.OrdinalIgnoreCase))
                {
                    dayOfWeek = DayOfWeek.Saturday;
                }
                else if (dow.Equals("Sunday", StringComparison.OrdinalIgnoreCase) || dow.Equals("Sun", StringComparison.OrdinalIgnoreCase))
                {
                    dayOfWeek = DayOfWeek.Sunday;
                }
            
                String which = components[1];
                // The ordinal and weekday are handed to DateTimeUtils.NextMonthNth. An ordinal
                // matching none of these branches leaves the base date unchanged.
                if (which.Equals("first", StringComparison.OrdinalIgnoreCase) || which.Equals("1st", StringComparison.OrdinalIgnoreCase)) 
                {
                    recurrenceDate = DateTimeUtils.NextMonthNth(recurrenceDate, dayOfWeek, 1);
                }
                else if (which.Equals("second", StringComparison.OrdinalIgnoreCase) || which.Equals("2nd", StringComparison.OrdinalIgnoreCase)) 
                {
                    recurrenceDate = DateTimeUtils.NextMonthNth(recurrenceDate, dayOfWeek, 2);
                }
                else if (which.Equals("third", StringComparison.OrdinalIgnoreCase) || which.Equals("3rd", StringComparison.OrdinalIgnoreCase)) 
                {
                    recurrenceDate = DateTimeUtils.NextMonthNth(recurrenceDate, dayOfWeek, 3);
                }
                else if (which.Equals("fourth", StringComparison.OrdinalIgnoreCase) || which.Equals("4th", StringComparison.OrdinalIgnoreCase)) 
                {
                    recurrenceDate = DateTimeUtils.NextMonthNth(recurrenceDate, dayOfWeek, 4);
                }
                else if (which.Equals("fifth", StringComparison.OrdinalIgnoreCase) || which.Equals("5th", StringComparison.OrdinalIgnoreCase)) 
                {
                    recurrenceDate = DateTimeUtils.NextMonthNth(recurrenceDate, dayOfWeek, 5);
                }
                else if (which.Equals("last", StringComparison.OrdinalIgnoreCase) || which.Equals("final", StringComparison.OrdinalIgnoreCase)) 
                {
                    // For last, the date first moves one month ahead, then that date and the
                    // weekday go to DateTimeUtils.Last.
                    recurrenceDate = recurrenceDate.AddMonths(1);
                    recurrenceDate = DateTimeUtils.Last(recurrenceDate, dayOfWeek);
                }
            }
            else
            {
                Logger.Instance.RecordMessage("A mis-matched recurring task was not processed", Log.MessageType.Warning);
                // Unlike the other parsers, a mismatch returns before dueDate is assigned, so the
                // due date stays exactly as it was.
                return;
            }
            task.dueDate = recurrenceDate;
        }

        public void _processRecurrenceForTaskAdvancedEveryMonTueEtc(Task task) 
        {
            // Builds a weekday mask from names found anywhere in the text, then walks forward from
            // the base date one day at a time to the first day whose bit is set. Example: "Every
            // Tue, Thu" gives 0x2|0x8 = 0xA; from a Tuesday base, the walk passes Wednesday and
            // stops on Thursday.
            DateTime recurrenceDate;
            if (task.recurrence < 100) 
            {
                if (task.dueDate == DateTime.MinValue) 
                {
                    recurrenceDate = DateTime.Today;
                }
                else
                {
                    recurrenceDate = task.dueDate;
                }
            }
            else
            {
                recurrenceDate = task.completionDate;
            }

            int selectedFlags = 0;
            
            // The substring tests accept only the capitalised and all-lowercase forms, so "Mon",
            // "Monday" and "mon" match but "MON" does not.
            if (task.advancedRecurrence.Contains("Mon") || task.advancedRecurrence.Contains("mon")) 
            {
                selectedFlags |= MON_SELECTION;
            }
            if (task.advancedRecurrence.Contains("Tue") || task.advancedRecurrence.Contains("tue")) 
            {
                selectedFlags |= TUE_SELECTION;
            }
            if (task.advancedRecurrence.Contains("Wed") || task.advancedRecurrence.Contains("wed")) 
            {
                selectedFlags |= WED_SELECTION;
            }
            if (task.advancedRecurrence.Contains("Thu") || task.advancedRecurrence.Contains("thu")) 
            {
                selectedFlags |= THU_SELECTION;
            }
            if (task.advancedRecurrence.Contains("Fri") || task.advancedRecurrence.Contains("fri")) 
            {
                selectedFlags |= FRI_SELECTION;
            }
            if (task.advancedRecurrence.Contains("Sat") || task.advancedRecurrence.Contains("sat")) 
            {
                selectedFlags |= SAT_SELECTION;
            }
            if (task.advancedRecurrence.Contains("Sun") || task.advancedRecurrence.Contains("sun")) 
            {
                selectedFlags |= SUN_SELECTION;
            }
            // Weekday and Weekend add their whole groups. Naming single days as well is harmless,
            // since the bits are ORed together.
            if (task.advancedRecurrence.Contains("Weekday") || task.advancedRecurrence.Contains("weekday")) 
            {
                selectedFlags |= WEEKDAY_SELECTION;
            }
            if (task.advancedRecurrence.Contains("Weekend") || task.advancedRecurrence.Contains("weekend")) 
            {
                selectedFlags |= WEEKEND_SELECTION;
            }
            // Sets all seven bits, so the walk stops on the very next day.
            if (task.advancedRecurrence.Contains("Every Day") || task.advancedRecurrence.Contains("every day")) 
            {
                selectedFlags |= (MON_SELECTION | TUE_SELECTION | WED_SELECTION | THU_SELECTION | FRI_SELECTION | SAT_SELECTION | SUN_SELECTION);
            }            

            bool searching = true;
            while (searching) 
            {
                // The date steps forward before the test, so the base date itself is never chosen.
                // A Tuesday base with a Tuesday-only mask lands on the next Tuesday, seven days
                // later.
                recurrenceDate = recurrenceDate.AddDays(1);
                switch (recurrenceDate.DayOfWeek) 
                {
                    case DayOfWeek.Monday:
                        if ((selectedFlags & MON_SELECTION) == MON_SELECTION) {
                            searching = false;
                        }
                        break;
                    case DayOfWeek.Tuesday:
                        if ((selectedFlags & TUE_SELECTION) == TUE_SELECTION) {
                            searching = false;
                        }
                        break;
                    case DayOfWeek.Wednesday:
                        if ((selectedFlags & WED_SELECTION) == WED_SELECTION) {
                            searching = false;
                        }
                        break;
                    case DayOfWeek.Thursday:
                        if ((selectedFlags & THU_SELECTION) == THU_SELECTION) {
                            searching = false;
                        }
                        break;
                    case DayOfWeek.Friday:
                        if ((selectedFlags & FRI_SELECTION) == FRI_SELECTION) {
                            searching = false;
                        }
                        break;
                    case DayOfWeek.Saturday:
                        if ((selectedFlags & SAT_SELECTION) == SAT_SELECTION) {
                            searching = false;
                        }
                        break;
                    case DayOfWeek.Sunday:
                        if ((selectedFlags & SUN_SELECTION) == SUN_SELECTION) {
                            searching = false;
                        }
                        break;
                }
            }
            task.dueDate = recurrenceDate;
        }
        
        public void _processRecurrenceForTaskAdvancedUnknown(Task task) 
        {
        }
    }
}
