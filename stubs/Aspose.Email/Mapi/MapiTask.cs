// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MapiTask and MapiTaskStatus, filled from the task's MAPI
// properties (MS-OXOTASK).
using System;

namespace Aspose.Email.Mapi
{
    /// <summary>An Outlook task. Dates are UTC; an unset date is default(DateTime).</summary>
    public class MapiTask : MapiMessageItemBase
    {
        public bool ReminderSet { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime DateCompleted { get; set; }
        public DateTime ReminderTime { get; set; }
        public MapiTaskStatus Status { get; set; }
        public MapiCalendarRecurrencePattern Recurrence { get; set; }

        /// <summary>The task view of an IPM.Task message.</summary>
        internal static MapiTask From(MapiMessage m)
        {
            MapiPropertyCollection p = m.Properties;
            var t = new MapiTask();
            t.CopyFrom(m);
            t.StartDate = Date(p.Named(MsgFile.PSETID_Task, 0x8104));                 // PidLidTaskStartDate
            t.DueDate = Date(p.Named(MsgFile.PSETID_Task, 0x8105));                   // PidLidTaskDueDate
            t.DateCompleted = Date(p.Named(MsgFile.PSETID_Task, 0x810F));             // PidLidTaskDateCompleted
            t.Status = (MapiTaskStatus)Convert.ToInt32(p.Named(MsgFile.PSETID_Task, 0x8101) ?? 0);    // PidLidTaskStatus
            t.ReminderSet = Convert.ToBoolean(p.Named(MsgFile.PSETID_Common, 0x8503) ?? false);        // PidLidReminderSet
            t.ReminderTime = Date(p.Named(MsgFile.PSETID_Common, 0x8502));            // PidLidReminderTime
            t.Recurrence = MapiCalendar.ParseRecurrence(p.Named(MsgFile.PSETID_Task, 0x8116) as byte[]);   // PidLidTaskRecurrence
            return t;
        }

        private static DateTime Date(object value)
        {
            return value is DateTime d ? d : default(DateTime);
        }
    }

    /// <summary>Task status (PidLidTaskStatus).</summary>
    public enum MapiTaskStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Complete = 2,
        Waiting = 3,
        Deferred = 4,
    }
}
