/*
 * Holds one notification record as plain data, each private field exposed through a matching
 * read/write property that returns or stores the value unchanged, with no validation and only the
 * type defaults.
 */
using System;

namespace ElvaTia
{
    public class Notification
    {
        private string _identifier;
        private string _outlook_id;
        private string _taskId;
        private bool _isDeleted;
        private DateTime _modDate;
        private DateTime _triggerDate;
        /// <summary>
        /// Stored separately from the trigger date; nothing here derives either value from the
        /// other.
        /// </summary>
        private double _triggerOffset;
        private string _soundName;

        public string identifier { get { return _identifier; } set { _identifier = value; } }
        public string outlookId { get { return _outlook_id; } set { _outlook_id = value; } }
        public string taskId { get { return _taskId; } set { _taskId = value; } }
        public bool isDeleted { get { return _isDeleted; } set { _isDeleted = value; } }

        public DateTime modDate { get { return _modDate; } set { _modDate = value; } }

        public DateTime triggerDate { get { return _triggerDate; } set { _triggerDate = value; } }
        public double triggerOffset { get { return _triggerOffset; } set { _triggerOffset = value; } }

        public string soundName { get { return _soundName; } set { _soundName = value; } }
    } 
}
