// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MAPI properties (PropertyDescriptor, MapiProperty, MapiPropertyCollection).
using System.Collections.Generic;

namespace Aspose.Email.Mapi
{
    /// <summary>Describes a MAPI property: its name and its canonical (MS-OXPROPS) name, e.g. "PidTagChangeKey".</summary>
    public class PropertyDescriptor
    {
        public PropertyDescriptor()
        {
        }

        public PropertyDescriptor(string name, string canonicalName)
        {
            Name = name;
            CanonicalName = canonicalName;
        }

        public string Name { get; set; }
        public string CanonicalName { get; set; }
    }

    /// <summary>One MAPI property: a descriptor (never null) and a value.</summary>
    public class MapiProperty
    {
        private readonly object value;

        public MapiProperty(PropertyDescriptor descriptor, object value)
        {
            Descriptor = descriptor ?? new PropertyDescriptor();
            this.value = value;
        }

        public PropertyDescriptor Descriptor { get; }

        public object GetValue()
        {
            return value;
        }

        public bool GetBoolean()
        {
            return System.Convert.ToBoolean(value);
        }

        public int GetInt32()
        {
            return System.Convert.ToInt32(value);
        }
    }

    /// <summary>MAPI properties keyed by property tag (as a long; tags reach 0xFFFFFFFF).</summary>
    public class MapiPropertyCollection : SortedList<long, MapiProperty>
    {
    }
}
