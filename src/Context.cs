/*
 * Plain data holder for a named context with separate Outlook and Toodledo identifiers, a
 * modification date, a deletion flag, a display color and a sort position. Each property reads or
 * writes its backing field with no checks or conversion.
 */
using System;

namespace ElvaTia
{
    public class Context
    {
        private string _identifier;
        private string _outlook_id;
        private string _toodledo_id;
        private string _name;
        /// <summary>
        /// Left at default(DateTime), which is DateTime.MinValue, until assigned.
        /// </summary>
        private DateTime _modDate;
        private bool _isDeleted;
        private string _color;     // RGB in hex format, i.e. FF0000
        /// <summary>
        /// Zero until assigned; the class imposes no range or uniqueness on it.
        /// </summary>
        private int _sortOrder;

        public string identifier
        {
            get { return _identifier; }
            set { _identifier = value; }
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

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public DateTime modDate
        {
            get { return _modDate; }
            set { _modDate = value; }
        }

        public bool isDeleted
        {
            get { return _isDeleted; }
            set { _isDeleted = value; }
        }

        public string color
        {
            get { return _color; }
            set { _color = value; }
        }

        public int sortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }
    }
}
