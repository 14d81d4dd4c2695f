/*
 * Holds one list record that may be linked to both an Outlook entry and a Toodledo list, with its
 * type, name, modification date and deleted and read-only flags. Color and sort order apply only
 * to folders. Every property is a plain get/set over its field except isInbox, which is derived
 * from type.
 */
using System;
using System.Collections.Generic;

namespace ElvaTia
{
    public class TodoList
    {
	    private string _identifier;
        /**
         * Outlook Entry Id
         */
	    private string _outlook_id;
        /**
         * Toodledo List Id
         */
	    private string _toodledo_id;
        /**
         * tasks, folders, references
         */
	    private int _type;
	    private string _name;
	    private DateTime _modDate;
        private Boolean _isDeleted;
        private Boolean _isReadOnly;
        /**
         * folders only
         */
        private string _color;
        /**
         * folders only
         */
        private int _sortOrder;
	    /**
	     * identifers
	     */
        public string identifier
	    {
		    get { return _identifier;}
		    set { _identifier = value;}
	    }
	    /**
	     * identifers
	     */
        public string outlookId
	    {
		    get { return _outlook_id;}
		    set { _outlook_id = value;}
	    }
	    /**
	     * identifers
	     */
        public string toodledoId
	    {
		    get { return _toodledo_id;}
		    set { _toodledo_id = value;}
	    }
	    public int type
	    {
		    get { return _type;}
		    set { _type = value;}
	    }
	    public string name
	    {
		    get { return _name;}
		    set { _name = value;}
	    }
	    public DateTime modDate
	    {
		    get { return _modDate;}
		    set { _modDate = value;}
	    }
	    public Boolean isDeleted
	    {
		    get { return _isDeleted;}
		    set { _isDeleted = value;}
	    }
	    public Boolean isReadOnly
	    {
		    get { return _isReadOnly;}
		    set { _isReadOnly = value;}
	    }
        /// <summary>
        /// Has no backing field: it is true only while type is 1, so changing type changes this
        /// value too.
        /// </summary>
        public Boolean isInbox
        {
            get { return type == 1; }
        }
        /**
         * task folders only
         */
        public string color
        {
            get { return _color; }
            set { _color = value; }
        }
        /**
         * task folders only
         */
        public int sortOrder
        {
            get { return _sortOrder; }
            set { _sortOrder = value; }
        }
    }
}
