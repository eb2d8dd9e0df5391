/*
 * Deserializes a list response whose entries sit under a "value" array. The entry names are
 * PascalCase, which works because Newtonsoft matches property names without regard to case when
 * reading. Date values stay as unparsed strings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GraphHandler
{
    public class checkProperty
    {
        public List<CheckListDesrializeProperty> value { get; set; }
    }

    public class CheckListDesrializeProperty
    {
        public String CompletedDateTime { get; set; }


        public String CreatedDateTime { get; set; }


        public string Id { get; set; }

        public String OrderDateTime { get; set; }


        public bool IsCompleted { get; set; }


        public string Subject { get; set; }


        public string ExternalId { get; set; }
    }
}
