// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MapiCalendar, its attendees, time zones and recurrence types
// (the recurrence pattern is shared with MapiTask), filled from the appointment's MAPI properties
// (MS-OXOCAL). Save writes plain RFC 5545 text: Ical.Net 5.2.4 does not restore for net48 here
// (its dependency Portable.System.DateTimeOnly is not served).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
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

        /// <summary>The calendar view of an IPM.Appointment or IPM.Schedule.Meeting message.</summary>
        internal static MapiCalendar From(MapiMessage m)
        {
            MapiPropertyCollection p = m.Properties;
            Func<int, object> named = lid => p.Named(MsgFile.PSETID_Appointment, lid);
            var c = new MapiCalendar();
            c.CopyFrom(m);
            // PidLidAppointmentStartWhole / EndWhole (UTC), else PR_START_DATE / PR_END_DATE.
            c.StartDate = named(0x820D) is DateTime start ? start : p.Value(0x00600040) is DateTime start2 ? start2 : default(DateTime);
            c.EndDate = named(0x820E) is DateTime end ? end : p.Value(0x00610040) is DateTime end2 ? end2 : default(DateTime);
            c.StartDateTimeZone = TimeZone(named(0x825E) as byte[]);        // PidLidAppointmentTimeZoneDefinitionStartDisplay
            c.EndDateTimeZone = TimeZone(named(0x825F) as byte[]);          // PidLidAppointmentTimeZoneDefinitionEndDisplay
            c.IsAllDay = Convert.ToBoolean(named(0x8215) ?? false);         // PidLidAppointmentSubType
            c.Location = named(0x8208) as string;                           // PidLidLocation
            c.BusyStatus = (MapiCalendarBusyStatus)Convert.ToInt32(named(0x8205) ?? 2);                     // PidLidBusyStatus
            c.AppointmentCounterProposal = Convert.ToBoolean(named(0x8257) ?? false);                        // PidLidAppointmentCounterProposal
            c.ReminderSet = Convert.ToBoolean(p.Named(MsgFile.PSETID_Common, 0x8503) ?? false);             // PidLidReminderSet

            // Recipients flagged recipOrganizer (0x0002) are the organizer; the others attend.
            c.Attendees = new MapiCalendarAttendees();
            c.Attendees.AppointmentRecipients.AddRange(m.Recipients.Where(r => (r.Flags & 0x0002) == 0));
            MapiRecipient organizer = m.Recipients.FirstOrDefault(r => (r.Flags & 0x0002) != 0);
            string organizerName = organizer?.DisplayName ?? p.String(0x0042) ?? m.SenderName;          // PR_SENT_REPRESENTING_NAME
            string organizerAddress = organizer?.EmailAddress ?? p.String(0x5D02) ?? m.SenderSmtpAddress; // PR_SENT_REPRESENTING_SMTP_ADDRESS
            if (organizerName != null || organizerAddress != null)
            {
                c.Organizer = new MapiElectronicAddress { DisplayName = organizerName, EmailAddress = organizerAddress };
            }

            MapiCalendarRecurrencePattern pattern = ParseRecurrence(named(0x8216) as byte[]);             // PidLidAppointmentRecur
            if (pattern != null)
            {
                c.Recurrence = new MapiCalendarEventRecurrence
                {
                    RecurrencePattern = pattern,
                    AppointmentTimeZoneDefinitionRecur = TimeZone(named(0x8260) as byte[]),                // PidLidAppointmentTimeZoneDefinitionRecur
                };
            }
            c.sensitivity = Convert.ToInt32(p.Value(0x00360003) ?? 0);      // PR_SENSITIVITY
            c.uid = p.Named(MsgFile.PSETID_Meeting, 0x0003) as byte[];      // PidLidGlobalObjectId, for the ICS UID
            return c;
        }

        private int sensitivity;
        private byte[] uid;

        /// <summary>A time zone from a TZDEFINITION blob (MS-OXOCAL 2.2.1.41): its KeyName.</summary>
        private static MapiCalendarTimeZone TimeZone(byte[] b)
        {
            if (b == null || b.Length < 8 || 8 + BitConverter.ToUInt16(b, 6) * 2 > b.Length)
            {
                return null;
            }
            return new MapiCalendarTimeZone { KeyName = Encoding.Unicode.GetString(b, 8, BitConverter.ToUInt16(b, 6) * 2) };
        }

        /// <summary>
        /// A RecurrencePattern blob (MS-OXOCAL 2.2.1.44.1), as in PidLidAppointmentRecur and
        /// PidLidTaskRecurrence. Period is given in the unit of the frequency: days, weeks, months
        /// or years (the blob holds minutes for daily and months for yearly).
        /// </summary>
        internal static MapiCalendarRecurrencePattern ParseRecurrence(byte[] b)
        {
            if (b == null || b.Length < 22)
            {
                return null;
            }
            try
            {
                return ParseRecurrencePattern(b);
            }
            catch (ArgumentException)
            {
                return null;   // a truncated blob: no recurrence
            }
        }

        private static MapiCalendarRecurrencePattern ParseRecurrencePattern(byte[] b)
        {
            int frequency = BitConverter.ToUInt16(b, 4);
            int type = BitConverter.ToUInt16(b, 6);
            uint period = BitConverter.ToUInt32(b, 14);
            period = Math.Max(1, type == 0x0 ? period / 1440 : frequency == 0x200D ? period / 12 : period);
            int at = 22;
            Func<uint> next = () => { uint v = BitConverter.ToUInt32(b, at); at += 4; return v; };
            MapiCalendarRecurrencePattern pattern;
            switch (type)
            {
                case 0x0: // Day
                    pattern = new MapiCalendarDailyRecurrencePattern { PatternType = MapiCalendarRecurrencePatternType.Day, Period = period };
                    break;
                case 0x1: // Week
                    pattern = new MapiCalendarWeeklyRecurrencePattern { PatternType = MapiCalendarRecurrencePatternType.Week, Period = period, DayOfWeek = (MapiCalendarDayOfWeek)next() };
                    break;
                case 0x2: case 0x3: case 0xA: case 0xC: // Month, MonthEnd, HjMonth, HjMonthEnd
                    uint day = next();
                    pattern = new MapiCalendarMonthlyRecurrencePattern { PatternType = MapiCalendarRecurrencePatternType.Month, Period = period, Day = type == 0x3 || type == 0xC ? 31 : day };
                    break;
                case 0x4: case 0xB: // MonthNth, HjMonthNth
                    var nth = new MapiCalendarMonthlyNthRecurrencePattern { PatternType = MapiCalendarRecurrencePatternType.MonthNth, Period = period };
                    nth.DayOfWeek = (MapiCalendarDayOfWeek)next();
                    nth.Position = (DayPosition)next();
                    pattern = nth;
                    break;
                default:
                    return null;
            }
            pattern.Frequency = (MapiCalendarRecurrenceFrequency)frequency;
            uint endType = next();
            pattern.EndType = endType == 0x2021 ? MapiCalendarRecurrenceEndType.EndAfterDate
                : endType == 0x2022 ? MapiCalendarRecurrenceEndType.EndAfterNOccurrences
                : MapiCalendarRecurrenceEndType.NeverEnd;
            pattern.OccurrenceCount = next();
            pattern.WeekStartDay = (System.DayOfWeek)(next() % 7);
            uint deleted = next();
            at += 4 * (int)deleted;   // DeletedInstanceDates
            uint modified = next();
            at += 4 * (int)modified;  // ModifiedInstanceDates
            pattern.StartDate = new DateTime(1601, 1, 1).AddMinutes(next());
            pattern.EndDate = new DateTime(1601, 1, 1).AddMinutes(next());
            return pattern;
        }

        /// <summary>Writes the appointment as iCalendar (RFC 5545), times in UTC.</summary>
        public void Save(Stream stream, AppointmentSaveFormat format)
        {
            // This stub ignores the format argument and always writes iCalendar text, unlike
            // Aspose.Email, which saves the appointment as an Outlook .msg file when given
            // AppointmentSaveFormat.Msg.
            var ics = new StringBuilder();
            Action<string> line = text =>
            {
                // Lines longer than 75 characters are folded (RFC 5545 3.1).
                for (int max = 75; text.Length > max; max = 74)
                {
                    ics.Append(text, 0, max).Append("\r\n ");
                    text = text.Substring(max);
                }
                ics.Append(text).Append("\r\n");
            };
            Func<string, string> escape = text => (text ?? "").Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
            Func<DateTime, string> utc = d => d.ToUniversalTime().ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
            Func<DateTime, string> date = d => d.ToLocalTime().ToString("yyyyMMdd", CultureInfo.InvariantCulture);

            List<MapiRecipient> attendees = Attendees?.AppointmentRecipients ?? new List<MapiRecipient>();
            line("BEGIN:VCALENDAR");
            line("PRODID:-//Aspose.Email stand-in//EN");
            line("VERSION:2.0");
            line(attendees.Count > 0 ? "METHOD:REQUEST" : "METHOD:PUBLISH");
            line("BEGIN:VEVENT");
            line("UID:" + (uid != null ? BitConverter.ToString(uid).Replace("-", "") : Guid.NewGuid().ToString()));
            line("DTSTAMP:" + utc(DateTime.UtcNow));
            line(IsAllDay ? "DTSTART;VALUE=DATE:" + date(StartDate) : "DTSTART:" + utc(StartDate));
            line(IsAllDay ? "DTEND;VALUE=DATE:" + date(EndDate) : "DTEND:" + utc(EndDate));
            line("SUMMARY:" + escape(Subject));
            if (!string.IsNullOrEmpty(Location)) line("LOCATION:" + escape(Location));
            if (!string.IsNullOrEmpty(Body)) line("DESCRIPTION:" + escape(Body));
            if (Categories != null && Categories.Length > 0) line("CATEGORIES:" + string.Join(",", Categories.Select(escape)));
            line("CLASS:" + (sensitivity == 2 ? "PRIVATE" : sensitivity == 3 ? "CONFIDENTIAL" : "PUBLIC"));
            line("TRANSP:" + (BusyStatus == MapiCalendarBusyStatus.Free ? "TRANSPARENT" : "OPAQUE"));
            line("X-MICROSOFT-CDO-BUSYSTATUS:" + (BusyStatus == MapiCalendarBusyStatus.Free ? "FREE" : BusyStatus == MapiCalendarBusyStatus.Tentative ? "TENTATIVE"
                : BusyStatus == MapiCalendarBusyStatus.OutOfOffice ? "OOF" : (int)BusyStatus == 4 ? "WORKINGELSEWHERE" : "BUSY"));
            Func<string, string> cn = name => "CN=\"" + (name ?? "").Replace("\"", "") + "\"";
            if (Organizer != null) line("ORGANIZER;" + cn(Organizer.DisplayName) + ":mailto:" + Organizer.EmailAddress);
            foreach (MapiRecipient a in attendees)
            {
                string role = a.RecipientType == MapiRecipientType.MAPI_CC ? "OPT-PARTICIPANT" : a.RecipientType == MapiRecipientType.MAPI_BCC ? "NON-PARTICIPANT;CUTYPE=RESOURCE" : "REQ-PARTICIPANT";
                line("ATTENDEE;" + cn(a.DisplayName) + ";ROLE=" + role + ":mailto:" + a.EmailAddress);
            }
            if (Recurrence?.RecurrencePattern != null) line("RRULE:" + RRule(Recurrence.RecurrencePattern));
            line("END:VEVENT");
            line("END:VCALENDAR");
            byte[] bytes = Encoding.UTF8.GetBytes(ics.ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        private static string RRule(MapiCalendarRecurrencePattern p)
        {
            string[] days = { "SU", "MO", "TU", "WE", "TH", "FR", "SA" };
            Func<MapiCalendarDayOfWeek, string> byDay = mask => string.Join(",", days.Where((d, i) => ((int)mask & (1 << i)) != 0));
            var rule = new StringBuilder("FREQ=" + (p.PatternType == MapiCalendarRecurrencePatternType.Day ? "DAILY"
                : p.PatternType == MapiCalendarRecurrencePatternType.Week ? "WEEKLY"
                : p.Frequency == MapiCalendarRecurrenceFrequency.Yearly ? "YEARLY" : "MONTHLY"));
            rule.Append(";INTERVAL=" + p.GetType().GetProperty("Period").GetValue(p));
            if (p is MapiCalendarWeeklyRecurrencePattern w) rule.Append(";BYDAY=" + byDay(w.DayOfWeek) + ";WKST=" + days[(int)p.WeekStartDay]);
            if (p is MapiCalendarMonthlyRecurrencePattern m) rule.Append(";BYMONTHDAY=" + (m.Day == 31 ? -1 : (int)m.Day));
            if (p is MapiCalendarMonthlyNthRecurrencePattern n) rule.Append(";BYDAY=" + byDay(n.DayOfWeek) + ";BYSETPOS=" + (n.Position == DayPosition.Last ? -1 : (int)n.Position));
            if (p.Frequency == MapiCalendarRecurrenceFrequency.Yearly) rule.Append(";BYMONTH=" + p.StartDate.Month);
            if (p.EndType == MapiCalendarRecurrenceEndType.EndAfterNOccurrences) rule.Append(";COUNT=" + p.OccurrenceCount);
            if (p.EndType == MapiCalendarRecurrenceEndType.EndAfterDate) rule.Append(";UNTIL=" + p.EndDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            return rule.ToString();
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
