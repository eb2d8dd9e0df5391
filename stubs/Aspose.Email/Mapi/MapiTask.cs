// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MapiTask and MapiTaskStatus.
using System;

namespace Aspose.Email.Mapi
{
    /// <summary>An Outlook task.</summary>
    public class MapiTask : MapiMessageItemBase
    {
        public bool ReminderSet { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime DateCompleted { get; set; }
        public DateTime ReminderTime { get; set; }
        public MapiTaskStatus Status { get; set; }
        public MapiCalendarRecurrencePattern Recurrence { get; set; }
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
