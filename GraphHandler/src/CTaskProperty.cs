/*
 * Carries the fields of one task as settable properties with no logic of its own; the schedule
 * fields use DTime, while recurrence, body and checklist items are nested property objects.
 */
using System.Collections.Generic;

namespace GraphHandler
{
    public class CTaskProperty
    {
        public string title { get; set; }
        public string status { get; set; }
        public DTime reminderDateTime { get; set; }
        public DTime startDateTime { get; set; }
        public DTime dueDateTime { get; set; }
        public DTime completedDateTime { get; set; }
        public RecurrenceProperty recurrence { get; set; }
        /// <summary>
        /// Unlike the DTime fields above, these two timestamps are kept as raw strings, so nothing
        /// here parses or checks them.
        /// </summary>
        public string lastModifiedDateTime { get; set; }
        public string createdDateTime { get; set; }
        public bool isReminderOn { get; set; }
        public string importance { get; set; }
        public List<string> categories { get; set; }
        public ContentBody body { get; set; }
        public List<CheckListProperty> checklistItems { get; set; }               
    }
}
