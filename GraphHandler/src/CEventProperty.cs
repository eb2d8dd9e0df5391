/*
 * Mirrors a calendar event as a JSON object. Nested types hold the structured parts, such as
 * times, people, body, locations and recurrence. Values stay as plain strings, bools or ints, with
 * no parsing or checks.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;


namespace GraphHandler
{
    public class CEventProperty
    {
        public bool allowNewTimeProposals { get; set; }
        /// <summary>
        /// Each attendee carries its own address, type and optional proposed time.
        /// </summary>
        public List<AttendeesProperty> attendees { get; set; }
        public ContentBody body { get; set; }
        public String[] categories { get; set; }
        public string changeKey { get; set; }
        public string lastModifiedDateTime { get; set; }
        public string createdDateTime { get; set; }
        public string sensitivity { get; set; }
        public bool isDraft { get; set; }
        public bool isReminderOn { get; set; }
        public Recipient organizer { get; set; }
        public bool isAllDay { get; set; }
        /// <summary>
        /// Value-type members such as these bools default to false, and the ints to 0. Newtonsoft
        /// writes those defaults by default, so an unset flag is still sent as false.
        /// </summary>
        public bool responseRequested { get; set; }
        public bool hideAttendees { get; set; }
        public bool hasAttachments { get; set; }
        public string subject { get; set; }
        public int reminderMinutesBeforeStart { get; set; }
        /// <summary>
        /// Start and end each pair a dateTime value with its own time zone string.
        /// </summary>
        public DTime start { get; set; }
        public DTime end { get; set; }
        public string importance { get; set; }
        public string originalStartTimeZone { get; set; }
        public string originalEndTimeZone { get; set; }
        public string showAs { get; set; }

        public ResposneStatus responseStatus { get; set; }
        public onlineMeetingInfo onlineMeeting { get; set; }
        /// <summary>
        /// Each entry is an id string with an untyped value, so any JSON value can be held.
        /// </summary>
        public List<SingleExtendedProperty> singleValueExtendedProperties { get; set; }
        public string transactionId { get; set; }
        public bool isCancelled { get; set; }
        public List<Location> locations { get; set; }
        public RecurrenceProperty recurrence { get; set; }


    }
}
