using System;
using System.Diagnostics.Eventing.Reader;

namespace ElvaTia
{
    #region Enums

    /// <summary>
    /// This enumerate device for outlook
    /// </summary>
    public enum ModId
    {
        /// <summary>
        /// not device
        /// </summary>
        None = 0,

        /// <summary>
        /// Desktop device for todo list
        /// </summary>
        TodoDesktop = 0x00000001,

        /// <summary>
        /// Phone device for todo list
        /// </summary>
        TodoiPhone = 0x00000002,

        /// <summary>
        /// Outlook
        /// </summary>
        Outlook = 0x00000004,

        /// <summary>
        /// Toodledo
        /// </summary>
        Toodledo = 0x00000008,
    }

    /// <summary>
    /// This enumerate list type
    /// </summary>

    public static class TodoListType
    {
        /// <summary>
        /// standard list
        /// </summary>
        public const Int32 Standard = 0;

        /// <summary>
        /// inbox list
        /// </summary>
        public const Int32 Inbox = 1;
    }

    /// <summary>
    /// This enumerate task type
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// These numeric values are the stored task kinds; renumbering or reordering them changes
        /// how existing tasks are read back.
        /// </summary>
        TaskTypeNormal = 0,
        /// <summary>
        /// Project is the only kind here that stands for a container of other tasks rather than a
        /// single action.
        /// </summary>
        TaskTypeProject = 1,
        TaskTypeCallContact = 2,
        TaskTypeSMSContact = 3,
        TaskTypeEmailContact = 4,
        TaskTypeVisitLocation = 5,
        TaskTypeURL = 6,
        TaskTypeChecklist = 7
    }


    #endregion
}
