using Newtonsoft.Json;

namespace GraphHandler
{
    /// <summary>
    /// A class holds all necessary Properties to <seealso cref="Folder"/> class in the server
    /// <para>
    /// It used as a wrathing  isntance carring all nessicarly properties to the server </para>
    /// </summary>
    public class CMailFolderPropery
    {
        /// <summary>
        /// Both properties are strings. An id left null is serialized as null unless settings say
        /// otherwise.
        /// </summary>
        public string displayName { get; set; }
        public string id { get; set; }
    }
}
