/*
 * Holds an online meeting's join link as a plain string.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class onlineMeetingInfo
    {
        public string joinUrl { get; set; }
    }
}
