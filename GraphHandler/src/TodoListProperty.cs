/*
 * Holds one task list's name and id, and whether it is owned or shared.
 */
using Newtonsoft.Json;

namespace GraphHandler
{
    public class TodoListProperty
    {
        public string displayName { get; set; }
        public string id { get; set; }
        public bool isOwner { get; set; }
        public bool isShared { get; set; }
    }
}
