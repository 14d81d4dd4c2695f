using System;

namespace ElvaTia
{
    /// <summary>
    /// Plain holder for one task and the ids it has in each store; dates left at DateTime.MinValue
    /// are unset.
    /// </summary>
    public class Task
    {
        /// <summary>
        /// The names the day-list parsers look for; a day list without one of them has no day to
        /// move to.
        /// </summary>
        private static readonly string[] kDayListNames = { "Mon", "mon", "Tue", "tue", "Wed", "wed", "Thu", "thu",
            "Fri", "fri", "Sat", "sat", "Sun", "sun", "Weekday", "weekday", "Weekend", "weekend", "Every Day", "every day" };

        private string _identifier;
        private string _todoList;
        private string _context;
        private string _name;
        private string _note;
        private int _priority;
        private bool _isDeleted;
        private bool _isReadOnly;
        private bool _hasTime;
        private bool _starred;
        /// <summary>
        /// DateTime.MinValue means no due date.
        /// </summary>
        private DateTime _dueDate;
        private DateTime _startDate;
        /// <summary>
        /// DateTime.MinValue means not completed; isComplete is derived from it.
        /// </summary>
        private DateTime _completionDate;
        private DateTime _modDate;
        private ModId _modId;
        /// <summary>
        /// 0 and 100 mean no repeat. 50 and 150 keep their rule in advancedRecurrence, and codes of
        /// 100 and above count from the completion date.
        /// </summary>
        private int _recurrence;
        private string _advancedRecurrence;
        private string _tags;
        private string _status;
        /// <summary>
        /// One of the TaskType values.
        /// </summary>
        private int _type;
        private string _typeData;
        private string _parentTask;
        private int _sortOrder;
        private string _outlook_id;
        private string _toodledo_id;
        private string _locationAlert;
        private string _expansionProperties;

        public string identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
        }

        public string todoList
        {
            get { return _todoList; }
            set { _todoList = value; }
        }

        public string context
        {
            get { return _context; }
            set { _context = value; }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string note
        {
            get { return _note; }
            set { _note = value; }
        }

        public int priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        public bool isDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        public bool isReadOnly
        {
            get { return _isReadOnly; }
            set { _isReadOnly = value; }
        }

        public bool hasTime
        {
            get { return _hasTime; }
            set { _hasTime = value; }
        }

        public bool starred
        {
            get { return _starred; }
            set { _starred = value; }
        }

        public DateTime dueDate
        {
            get { return _dueDate; }
            set { _dueDate = value; }
        }

        public DateTime startDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime completionDate
        {
            get { return _completionDate; }
            set { _completionDate = value; }
        }

        public DateTime modDate
        {
            get { return _modDate; }
            set { _modDate = value; }
        }

        public ModId modId
        {
            get { return _modId; }
            set { _modId = value; }
        }

        public int recurrence
        {
            get { return _recurrence; }
            set { _recurrence = value; }
        }

        public string advancedRecurrence
        {
            get { return _advancedRecurrence; }
            set { _advancedRecurrence = value; }
        }

        public string tags
        {
            get { return _tags; }
            set { _tags = value; }
        }

        public string status
        {
            get { return _status; }
            set { _status = value; }
        }

        public int type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string typeData
        {
            get { return _typeData; }
            set { _typeData = value; }
        }

        public string parentTask
        {
            get { return _parentTask; }
            set { _parentTask = value; }
        }

        public int sortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }

        public string outlookId
        {
            get { return _outlook_id; }
            set { _outlook_id = value; }
        }

        public string toodledoId
        {
            get { return _toodledo_id; }
            set { _toodledo_id = value; }
        }

        public string locationAlert
        {
            get { return _locationAlert; }
            set { _locationAlert = value; }
        }

        public string expansionProperties
        {
            get { return _expansionProperties; }
            set { _expansionProperties = value; }
        }

        public bool isComplete
        {
            get { return completionDate != DateTime.MinValue; }
        }

        public bool isProject
        {
            get { return type == (int)TaskType.TaskTypeProject; }
        }

        public bool isChecklist
        {
            get { return type == (int)TaskType.TaskTypeChecklist; }
        }

        /// <summary>
        /// A copy that can be added as a new row beside this one: it has no identifier, so addTask
        /// gives it one, and no Outlook or Toodledo id, so no two rows point at the same item.
        /// </summary>
        public Task copy()
        {
            Task aCopy = (Task)this.MemberwiseClone();
            aCopy.identifier = null;
            aCopy.outlookId = null;
            aCopy.toodledoId = null;
            return aCopy;
        }

        /// <summary>
        /// Tells which parser reads an advanced repeat text: 0 for "Every 3 weeks" (every n days,
        /// weeks, months or years), 1 for "The 2nd Tuesday of the month", 2 for day lists such as
        /// "Every Mon Wed", "Every Weekday", "Every Weekend" or "Every Day", and 3 for anything
        /// else, such as the Outlook texts that cannot be rebuilt.
        /// </summary>
        public static int advancedRecurrenceTypeForString(string advancedRecurrence)
        {
            if (advancedRecurrence == null)
            {
                return 3;
            }

            string[] components = advancedRecurrence.Split(' ');
            if (components[0].Equals("The", StringComparison.OrdinalIgnoreCase) && components.Length > 2)
            {
                return 1;
            }

            if (!components[0].Equals("Every", StringComparison.OrdinalIgnoreCase) || components.Length < 2)
            {
                return 3;
            }

            if (components.Length > 2)
            {
                string unit = components[2].ToLowerInvariant();
                if (unit == "day" || unit == "days" || unit == "week" || unit == "weeks" ||
                    unit == "month" || unit == "months" || unit == "year" || unit == "years")
                {
                    return 0;
                }
            }

            foreach (string dayName in kDayListNames)
            {
                if (advancedRecurrence.Contains(dayName))
                {
                    return 2;
                }
            }

            return 3;
        }
    }
}
