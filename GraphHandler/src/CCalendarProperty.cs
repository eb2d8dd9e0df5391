using System.Collections.Generic;

namespace GraphHandler
{
    /// <summary>
    /// One calendar of a user as Graph lists it; filled field by field in CCalendar.GetCalendar.
    /// </summary>
    public class CCalendarProperty
    {
        public string id { get; set; }
        public string name { get; set; }
        public string color { get; set; }
        public string hexColor { get; set; }
        public bool isDefaultCalendar { get; set; }
        public string changeKey { get; set; }
        public bool canShare { get; set; }
        public bool canViewPrivateItems { get; set; }
        public bool canEdit { get; set; }
        public bool isTallyingResponses { get; set; }
        public bool isRemovable { get; set; }
        public string defaultOnlineMeetingProvider { get; set; }
        public OwnerProperty owner { get; set; }
        public List<string> allowedOnlineMeetingProviders { get; set; }
    }
}
