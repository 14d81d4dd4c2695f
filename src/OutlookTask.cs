/*
 * Wraps one row of MAPI task properties, where each slot of the row array lines up with the
 * property tag at the same index of Columns. The string properties convert their slot once and
 * cache the result, while the date and importance properties re-read the row on every get. Binary
 * IDs are turned into uppercase hex text. Subject, Body, Keywords, the dates and Importance fall
 * back to an empty string, DateTime.MinValue or ImportanceLow when the row is null or a slot has
 * another type.
 */
using System;
using System.Text;

namespace ElvaTia
{
    public class OutlookTask
    {
        public const int ImportanceLow = 0;
        public const int ImportanceNormal = 1;
        public const int ImportanceHigh = 2;

        /// <summary>
        /// Built once on first access to Columns and shared by all instances.
        /// </summary>
        private static uint[] _columns = null;

        private string _entryID;
        private string _subject;
        private DateTime _dueDate;
        private DateTime _completionDate;
        private DateTime _startDate;
        private DateTime _modDate;
        private int _importance;
        private string _keywords;
        private string _body;
        private string _parentID;

        private object[] row;

        /// <summary>
        /// row may be null. Otherwise it needs at least ten non-null slots in Columns order, since
        /// the getters call GetType or cast on slots up to row[9].
        /// </summary>
        public OutlookTask(object[] row)
        {
            this.row = row;
        }

        /// <summary>
        /// The index of each tag here is the row index its getter reads; for example, Subject reads
        /// row[1] for the tag at index 1. Reordering the array without changing the getters would
        /// misassign properties.
        /// </summary>
        public static uint[] Columns
        {
            get
            {
                if (_columns == null)
                {
                    _columns = new uint[10];
                    _columns[0] = 0x0FFF0102;	// PR_ENTRYID
                    _columns[1] = 0x370001F;	// PR_SUBJECT
                    _columns[2] = 0x81450040;	// due date
                    _columns[3] = 0x814A0040;	// date completed
                    _columns[4] = 0x81440040;	// start date
                    _columns[5] = 0x170003;	// PR_IMPORTANCE
                    _columns[6] = 0x8008101F;	// keywords
                    _columns[7] = 0x1000001F;	// PR_BODY
                    _columns[8] = 0xE090102;	// PR_PARENT_ENTRYID
                    _columns[9] = 0x30080040;	// PR_LAST_MODIFICATION_TIME
                }

                return _columns;
            }
        }

        public string EntryID
        {
            get
            {
                // Computed once: a null row gives "", otherwise the binary ID in row[0] becomes
                // hex text. Unlike Subject, a slot that is not an object array throws
                // InvalidCastException here.
                if (_entryID == null)
                {
                    _entryID = "";
                    if (row != null)
                        _entryID = stringFromObjectArray((object[])row[0]);
                }

                return _entryID;
            }

            set
            {
                _entryID = value;
            }
        }
        public string Subject
        {
            get
            {
                if (_subject == null)
                {
                    _subject = "";
                    if (row != null)
                    {
                        // Only an actual string is accepted, and any other type for this slot
                        // leaves "".
                        Type aClass = row[1].GetType();
                        if (aClass == typeof(string))
                            _subject = (string)row[1];
                    }
                }
                return _subject;
            }

            set
            {
                _subject = value;
            }
        }

        public DateTime DueDate
        {
            get
            {
                // Each get resets the field to DateTime.MinValue and re-reads row[2]; MinValue
                // stands for a missing row or a slot of another type.
                _dueDate = DateTime.MinValue;
                if (row != null)
                {
                    Type aClass = row[2].GetType();
                    if (aClass == typeof(DateTime))
                        _dueDate = (DateTime)row[2];
                }
                return _dueDate;
            }

            set
            {
                _dueDate = value;
            }
        }

        public DateTime CompletionDate
        {
            get
            {
                // Same re-read as DueDate, applied to row[3].
                _completionDate = DateTime.MinValue;
                if (row != null)
                {
                    Type aClass = row[3].GetType();
                    if (aClass == typeof(DateTime))
                        _completionDate = (DateTime)row[3];
                }
                return _completionDate;
            }

            set
            {
                _completionDate = value;
            }
        }

        public DateTime StartDate
        {
            get
            {
                // Same re-read as DueDate, applied to row[4].
                _startDate = DateTime.MinValue;
                if (row != null)
                {
                    Type aClass = row[4].GetType();
                    if (aClass == typeof(DateTime))
                        _startDate = (DateTime)row[4];
                }
                return _startDate;
            }

            set
            {
                _startDate = value;
            }
        }

        public int Importance
        {
            get
            {
                // Defaults to ImportanceLow (0) when there is no row or the slot is not an int. An
                // int slot is returned as is, with no check that it lies within 0 to 2.
                _importance = ImportanceLow;
                if (row != null)
                {
                    Type aClass = row[5].GetType();
                    if (aClass == typeof(int))
                        _importance = (int)row[5];
                }
                return _importance;
            }

            set
            {
                _importance = value;
            }
        }

        public string Keywords
        {
            get
            {
                if (_keywords == null)
                {
                    _keywords = "";
                    if (row != null)
                    {
                        Type aClass = row[6].GetType();
                        // The keywords slot holds an array whose items are joined with ", "; for
                        // example, {"Home", "Calls"} gives "Home, Calls", and an empty array gives
                        // "".
                        if (aClass == typeof(object[]))
                        {
                            StringBuilder sb = new StringBuilder();
                            object[] items = (object[])row[6];
                            foreach (object anItem in items)
                            {
                                if (sb.Length > 0)
                                    sb.Append(", ");
                                sb.Append((string)anItem);
                            }

                            _keywords = sb.ToString();
                        }
                    }
                }

                return _keywords;
            }

            set
            {
                _keywords = value;
            }
        }

        public string Body
        {
            get
            {
                if (_body == null)
                {
                    _body = "";
                    if (row != null)
                    {
                        // Same cached string pattern as Subject, reading row[7].
                        Type aClass = row[7].GetType();
                        if (aClass == typeof(string))
                            _body = (string)row[7];
                    }
                }


                return _body;
            }

            set
            {
                _body = value;
            }
        }

        public string ParentID
        {
            get
            {
                // Same hex conversion as EntryID, applied to row[8].
                if (_parentID == null)
                {
                    _parentID = "";
                    if (row != null)
                        _parentID = stringFromObjectArray((object[])row[8]);
                }

                return _parentID;
            }

            set
            {
                _parentID = value;
            }
        }

        public DateTime LastModificationDate
        {
            get
            {
                // Same re-read as DueDate, applied to row[9].
                _modDate = DateTime.MinValue;
                if (row != null)
                {
                    Type aClass = row[9].GetType();
                    if (aClass == typeof(DateTime))
                        _modDate = (DateTime)row[9];
                }
                return _modDate;
            }

            set
            {
                _modDate = value;
            }
        }

        /// <summary>
        /// Expects every element to be a boxed byte, since foreach casts each element to byte. Each
        /// byte becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF", and an empty array
        /// gives "".
        /// </summary>
        private string stringFromObjectArray(object[] objArray)
        {
            StringBuilder itemString = new StringBuilder();
            foreach (byte aByte in objArray)
            {
                itemString.Append(aByte.ToString("X2"));
            }
            return itemString.ToString();
        }
    }
}
