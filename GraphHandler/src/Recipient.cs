/*
 * Wraps an email address under an emailAddress key, the nested form events use.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class Recipient
    {
        public EmailAdddress emailAddress { get; set; }
    }
}
