/*
 * Deserializes one page of task lists, with the link to the next page if one is given.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GraphHandler
{
    public class TodoList
    {
        /// <summary>
        /// It stays null when the response has no next-page link.
        /// </summary>
        [JsonProperty("@odata.nextLink")]
        public string odatanextLink { get; set; }
        public List<TodoListProperty> value { get; set; }
    }
}
