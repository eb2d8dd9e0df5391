/*
 * Describes one event attendee as JSON: their address, a proposed new time and an attendee type
 * string.
 */
using Microsoft.Exchange.WebServices.Data;
using Newtonsoft.Json;

namespace GraphHandler
{
    public class AttendeesProperty
    {
        public EmailAdddress emailAddress { get; set; }
        public DTime proposedNewTime { get; set; }
        public string type { get; set; }


    }
}
