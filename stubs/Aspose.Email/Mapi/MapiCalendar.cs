// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MapiCalendar, its attendees, time zones and recurrence types
// (the recurrence pattern is shared with MapiTask).
using System;
using System.IO;
using Aspose.Email.Calendar;

namespace Aspose.Email.Mapi
{
    /// <summary>An Outlook appointment or meeting.</summary>
    public class MapiCalendar : MapiMessageItemBase
    {
        public bool ReminderSet { get; set; }
        public bool AppointmentCounterProposal { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public MapiCalendarTimeZone StartDateTimeZone { get; set; }
        public MapiCalendarTimeZone EndDateTimeZone { get; set; }
        public bool IsAllDay { get; set; }
        public string Location { get; set; }
        public MapiElectronicAddress Organizer { get; set; }
        public MapiCalendarAttendees Attendees { get; set; }
        public MapiCalendarBusyStatus BusyStatus { get; set; }
        public MapiCalendarEventRecurrence Recurrence { get; set; }

        /// <summary>Writes the appointment (e.g. as iCalendar). Not implemented yet (issue B).</summary>
        public void Save(Stream stream, AppointmentSaveFormat format)
        {
            throw new NotSupportedException("MapiCalendar.Save is not implemented in the Aspose.Email stand-in yet (issue B).");
        }
    }

    /// <summary>A time zone of an appointment; KeyName is the Windows time-zone name.</summary>
    public class MapiCalendarTimeZone
    {
        public string KeyName { get; set; }
    }

    /// <summary>An address with a display name (the organizer).</summary>
    public class MapiElectronicAddress
    {
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>The attendees of an appointment.</summary>
    public class MapiCalendarAttendees
    {
        public MapiRecipientCollection AppointmentRecipients { get; set; } = new MapiRecipientCollection();
    }

    /// <summary>Free/busy status (PidLidBusyStatus). Value 4 (working elsewhere) is deliberately unnamed.</summary>
    public enum MapiCalendarBusyStatus
    {
        Free = 0,
        Tentative = 1,
        Busy = 2,
        OutOfOffice = 3,
    }

    /// <summary>The recurrence of an appointment.</summary>
    public class MapiCalendarEventRecurrence
    {
        public MapiCalendarRecurrencePattern RecurrencePattern { get; set; }
        public MapiCalendarTimeZone AppointmentTimeZoneDefinitionRecur { get; set; }
    }

    /// <summary>
    /// A recurrence pattern. The concrete subclasses carry the type-specific members (Period, Day,
    /// DayOfWeek, Position), which the project finds by reflection.
    /// </summary>
    public abstract class MapiCalendarRecurrencePattern
    {
        public MapiCalendarRecurrencePatternType PatternType { get; set; }
        public MapiCalendarRecurrenceFrequency Frequency { get; set; }
        public System.DayOfWeek WeekStartDay { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public MapiCalendarRecurrenceEndType EndType { get; set; }
        public uint OccurrenceCount { get; set; }
    }

    /// <summary>Every Period days.</summary>
    public class MapiCalendarDailyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public uint Period { get; set; }
    }

    /// <summary>Every Period weeks on DayOfWeek.</summary>
    public class MapiCalendarWeeklyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public uint Period { get; set; }
        public MapiCalendarDayOfWeek DayOfWeek { get; set; }
    }

    /// <summary>Every Period months on day Day.</summary>
    public class MapiCalendarMonthlyRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public uint Period { get; set; }
        public uint Day { get; set; }
    }

    /// <summary>Every Period months on the Position-th DayOfWeek.</summary>
    public class MapiCalendarMonthlyNthRecurrencePattern : MapiCalendarRecurrencePattern
    {
        public uint Period { get; set; }
        public DayPosition Position { get; set; }
        public MapiCalendarDayOfWeek DayOfWeek { get; set; }
    }

    /// <summary>Recurrence pattern type (PatternType of MS-OXOCAL).</summary>
    public enum MapiCalendarRecurrencePatternType
    {
        Day = 0x0,
        Week = 0x1,
        Month = 0x2,
        MonthNth = 0x3,
    }

    /// <summary>Recurrence frequency (RecurFrequency of MS-OXOCAL).</summary>
    public enum MapiCalendarRecurrenceFrequency
    {
        Daily = 0x200A,
        Weekly = 0x200B,
        Monthly = 0x200C,
        Yearly = 0x200D,
    }

    /// <summary>How a recurrence ends (EndType of MS-OXOCAL).</summary>
    public enum MapiCalendarRecurrenceEndType
    {
        EndAfterDate = 0x2021,
        EndAfterNOccurrences = 0x2022,
        NeverEnd = 0x2023,
    }

    /// <summary>Days of the week as flags (Sunday = 1 … Saturday = 0x40).</summary>
    [Flags]
    public enum MapiCalendarDayOfWeek
    {
        Sunday = 0x01,
        Monday = 0x02,
        Tuesday = 0x04,
        Wednesday = 0x08,
        Thursday = 0x10,
        Friday = 0x20,
        Saturday = 0x40,
    }

    /// <summary>Which occurrence of the weekday in the month (Last = 5, as in MS-OXOCAL).</summary>
    public enum DayPosition
    {
        None = 0,
        First = 1,
        Second = 2,
        Third = 3,
        Fourth = 4,
        Last = 5,
    }
}
