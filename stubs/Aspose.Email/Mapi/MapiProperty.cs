// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MAPI properties (PropertyDescriptor, MapiProperty, MapiPropertyCollection).
using System;
using System.Collections.Generic;

namespace Aspose.Email.Mapi
{
    /// <summary>
    /// Describes a MAPI property: its name and its canonical (MS-OXPROPS) name, e.g. "PidTagChangeKey".
    /// Named properties (0x8000+) carry the property set and the numeric id or string name that the
    /// file's named-property map gives them.
    /// </summary>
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

        internal Guid PropertySet { get; set; }
        internal int? Lid { get; set; }
    }

    /// <summary>One MAPI property: a descriptor (never null) and a value in its MAPI type.</summary>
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
        /// <summary>The value of a tag, or null.</summary>
        internal object Value(long tag)
        {
            return TryGetValue(tag, out MapiProperty p) ? p.GetValue() : null;
        }

        /// <summary>A string property by its 16-bit id, Unicode (001F) or 8-bit (001E).</summary>
        internal string String(int id)
        {
            return (Value(((long)id << 16) | 0x1F) ?? Value(((long)id << 16) | 0x1E)) as string;
        }

        /// <summary>The value of a named property given by property set and numeric id (LID), or null.</summary>
        internal object Named(Guid set, int lid)
        {
            foreach (MapiProperty p in Values)
            {
                if (p.Descriptor.Lid == lid && p.Descriptor.PropertySet == set)
                {
                    return p.GetValue();
                }
            }
            return null;
        }

        /// <summary>The value of a named property given by property set and string name, or null.</summary>
        internal object Named(Guid set, string name)
        {
            foreach (MapiProperty p in Values)
            {
                if (p.Descriptor.Lid == null && p.Descriptor.PropertySet == set && p.Descriptor.Name == name)
                {
                    return p.GetValue();
                }
            }
            return null;
        }
    }
}
