// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Reading an Outlook .msg file (MS-OXMSG): the compound file is opened with OpenMcdf; this file is
// the glue that turns its property streams, named-property map, recipient and attachment storages
// into MapiPropertyCollections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using OpenMcdf;
using CfbStorage = OpenMcdf.Storage;   // Aspose.Email.Storage is a namespace

namespace Aspose.Email.Mapi
{
    internal static class MsgFile
    {
        internal static readonly Guid PS_MAPI = new Guid("00020328-0000-0000-C000-000000000046");
        internal static readonly Guid PS_PUBLIC_STRINGS = new Guid("00020329-0000-0000-C000-000000000046");
        internal static readonly Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        internal static readonly Guid PSETID_Task = new Guid("00062003-0000-0000-C000-000000000046");
        internal static readonly Guid PSETID_Address = new Guid("00062004-0000-0000-C000-000000000046");
        internal static readonly Guid PSETID_Common = new Guid("00062008-0000-0000-C000-000000000046");
        internal static readonly Guid PSETID_Meeting = new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305");

        private const string SubStg = "__substg1.0_";

        // Canonical names, only for the properties whose names the project compares.
        private static readonly Dictionary<int, string> TagNames = new Dictionary<int, string>
        {
            { 0x1091, "PidTagFlagCompleteTime" },
            { 0x65E2, "PidTagChangeKey" },
        };

        private static readonly Dictionary<int, string> TaskLidNames = new Dictionary<int, string>
        {
            { 0x8104, "PidLidTaskStartDate" },
            { 0x8105, "PidLidTaskDueDate" },
        };

        /// <summary>Reads a whole top-level message: properties, recipients and attachments.</summary>
        internal static void Read(CfbStorage root, MapiMessage message)
        {
            Dictionary<int, PropertyDescriptor> names = ReadNameMap(root);
            Encoding encoding = null;
            ReadProperties(root, 32, names, ref encoding, message.Properties);
            foreach (CfbStorage s in SubStorages(root, "__recip_version1.0_#"))
            {
                var props = new MapiPropertyCollection();
                ReadProperties(s, 8, names, ref encoding, props);
                message.Recipients.Add(new MapiRecipient
                {
                    EmailAddress = props.String(0x39FE) ?? props.String(0x3003),   // PR_SMTP_ADDRESS, PR_EMAIL_ADDRESS
                    DisplayName = props.String(0x3001),                             // PR_DISPLAY_NAME
                    // PR_RECIPIENT_TYPE without its MAPI_SUBMITTED / MAPI_P1 flag bits.
                    RecipientType = (MapiRecipientType)(Convert.ToInt32(props.Value(0x0C150003) ?? 1) & 0x0FFFFFFF),
                    Flags = Convert.ToInt32(props.Value(0x5FFD0003) ?? 0),          // PR_RECIPIENT_FLAGS
                });
            }
            foreach (CfbStorage s in SubStorages(root, "__attach_version1.0_#"))
            {
                var attachment = new MapiAttachment();
                // An embedded message sits under __substg1.0_3701000D as a storage, not a stream,
                // so ReadProperties skips it and the attachment carries none of its contents in
                // this stub; Aspose.Email loads such a message and exposes it through the
                // attachment's object data.
                ReadProperties(s, 8, names, ref encoding, attachment.Properties);
                MapiPropertyCollection p = attachment.Properties;
                attachment.BinaryData = p.Value(0x37010102) as byte[];   // PR_ATTACH_DATA_BIN (null for an embedded message)
                attachment.FileName = p.String(0x3704);                  // PR_ATTACH_FILENAME
                attachment.LongFileName = p.String(0x3707);              // PR_ATTACH_LONG_FILENAME
                attachment.DisplayName = p.String(0x3001);               // PR_DISPLAY_NAME
                attachment.MimeTag = p.String(0x370E);                   // PR_ATTACH_MIME_TAG
                message.Attachments.Add(attachment);
            }
        }

        private static IEnumerable<CfbStorage> SubStorages(CfbStorage parent, string prefix)
        {
            return parent.EnumerateEntries()
                .Where(e => e.Type == EntryType.Storage && e.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
                .Select(e => parent.OpenStorage(e.Name))
                .ToList();
        }

        private static byte[] ReadStream(CfbStorage storage, string name)
        {
            if (!storage.TryOpenStream(name, out CfbStream stream))
            {
                return null;
            }
            using (stream)
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>
        /// The named-property map (__nameid_version1.0): property id 0x8000+N → descriptor with the
        /// property set and the numeric id or string name.
        /// </summary>
        private static Dictionary<int, PropertyDescriptor> ReadNameMap(CfbStorage root)
        {
            var map = new Dictionary<int, PropertyDescriptor>();
            if (!root.TryOpenStorage("__nameid_version1.0", out CfbStorage nameid))
            {
                return map;
            }
            byte[] guids = ReadStream(nameid, SubStg + "00020102") ?? new byte[0];
            byte[] entries = ReadStream(nameid, SubStg + "00030102") ?? new byte[0];
            byte[] strings = ReadStream(nameid, SubStg + "00040102") ?? new byte[0];
            for (int off = 0; off + 8 <= entries.Length; off += 8)
            {
                uint nameOrOffset = BitConverter.ToUInt32(entries, off);
                uint info = BitConverter.ToUInt32(entries, off + 4);
                int guidIndex = (int)((info >> 1) & 0x7FFF);
                // GUID index 1 is PS_MAPI, 2 is PS_PUBLIC_STRINGS, 3+ indexes the GUID stream.
                Guid set = guidIndex == 1 ? PS_MAPI : guidIndex == 2 ? PS_PUBLIC_STRINGS : Guid.Empty;
                if (guidIndex >= 3 && (guidIndex - 2) * 16 <= guids.Length)
                {
                    set = new Guid(guids.Skip((guidIndex - 3) * 16).Take(16).ToArray());
                }
                var d = new PropertyDescriptor { PropertySet = set };
                if ((info & 1) == 0)
                {
                    d.Lid = (int)nameOrOffset;
                    if (set == PSETID_Task && TaskLidNames.TryGetValue(d.Lid.Value, out string canonical))
                    {
                        d.Name = d.CanonicalName = canonical;
                    }
                }
                else if (nameOrOffset + 4 <= strings.Length)
                {
                    int length = BitConverter.ToInt32(strings, (int)nameOrOffset);
                    d.Name = Encoding.Unicode.GetString(strings, (int)nameOrOffset + 4, Math.Min(length, strings.Length - (int)nameOrOffset - 4));
                    d.CanonicalName = "PidName" + d.Name;
                }
                map[0x8000 + (int)(info >> 16)] = d;
            }
            return map;
        }

        /// <summary>
        /// Reads the properties of one storage: fixed-size values from __properties_version1.0
        /// (after a header of headerSize bytes), variable-size ones from their __substg1.0_ streams.
        /// </summary>
        private static void ReadProperties(CfbStorage storage, int headerSize, Dictionary<int, PropertyDescriptor> names, ref Encoding encoding, MapiPropertyCollection into)
        {
            byte[] ps = ReadStream(storage, "__properties_version1.0") ?? new byte[0];
            for (int off = headerSize; off + 16 <= ps.Length; off += 16)
            {
                uint tag = BitConverter.ToUInt32(ps, off);
                object value = FixedValue((int)(tag & 0xFFFF), ps, off + 8);
                if (value != null)
                {
                    Add(into, tag, value, names);
                }
            }
            if (encoding == null)
            {
                // PR_MESSAGE_CODEPAGE, then PR_INTERNET_CPID, for 8-bit strings.
                encoding = GetEncoding(Convert.ToInt32(into.Value(0x3FFD0003) ?? into.Value(0x3FDE0003) ?? 1252));
            }
            foreach (EntryInfo e in storage.EnumerateEntries().ToList())
            {
                if (e.Type != EntryType.Stream || e.Name.Length != SubStg.Length + 8 || !e.Name.StartsWith(SubStg, StringComparison.Ordinal)
                    || !uint.TryParse(e.Name.Substring(SubStg.Length), System.Globalization.NumberStyles.HexNumber, null, out uint tag))
                {
                    continue;
                }
                object value = StreamValue(storage, e.Name, (int)(tag & 0xFFFF), encoding);
                if (value != null)
                {
                    Add(into, tag, value, names);
                }
            }
        }

        private static void Add(MapiPropertyCollection into, uint tag, object value, Dictionary<int, PropertyDescriptor> names)
        {
            int id = (int)(tag >> 16);
            PropertyDescriptor d;
            if (id >= 0x8000)
            {
                names.TryGetValue(id, out d);
            }
            else
            {
                TagNames.TryGetValue(id, out string canonical);
                d = new PropertyDescriptor(canonical, canonical);
            }
            into[tag] = new MapiProperty(d, value);
        }

        private static object FixedValue(int type, byte[] b, int at)
        {
            switch (type)
            {
                case 0x0002: return BitConverter.ToInt16(b, at);            // PT_SHORT
                case 0x0003: return BitConverter.ToInt32(b, at);            // PT_LONG
                case 0x0004: return BitConverter.ToSingle(b, at);           // PT_FLOAT
                case 0x0005: return BitConverter.ToDouble(b, at);           // PT_DOUBLE
                case 0x0006: return BitConverter.ToInt64(b, at);            // PT_CURRENCY
                case 0x0007: return BitConverter.ToDouble(b, at);           // PT_APPTIME
                case 0x000A: return BitConverter.ToInt32(b, at);            // PT_ERROR
                case 0x000B: return b[at] != 0;                             // PT_BOOLEAN
                case 0x0014: return BitConverter.ToInt64(b, at);            // PT_I8
                case 0x0040: return FileTime(BitConverter.ToInt64(b, at));  // PT_SYSTIME
                default: return null;
            }
        }

        private static object StreamValue(CfbStorage storage, string name, int type, Encoding encoding)
        {
            byte[] b = ReadStream(storage, name);
            switch (type)
            {
                case 0x001F: return Encoding.Unicode.GetString(b).TrimEnd('\0');   // PT_UNICODE
                case 0x001E: return encoding.GetString(b).TrimEnd('\0');           // PT_STRING8
                case 0x0102: return b;                                             // PT_BINARY
                case 0x0048: return b.Length >= 16 ? new Guid(b.Take(16).ToArray()) : (object)null; // PT_CLSID
                case 0x1002: return Fixed(b, 2, i => BitConverter.ToInt16(b, i));
                case 0x1003: return Fixed(b, 4, i => BitConverter.ToInt32(b, i));
                case 0x1005: return Fixed(b, 8, i => BitConverter.ToDouble(b, i));
                case 0x1014: return Fixed(b, 8, i => BitConverter.ToInt64(b, i));
                case 0x1040: return Fixed(b, 8, i => FileTime(BitConverter.ToInt64(b, i)));
                case 0x1048: return Fixed(b, 16, i => new Guid(b.Skip(i).Take(16).ToArray()));
                case 0x101F:                                                       // PT_MV_UNICODE
                case 0x101E:                                                       // PT_MV_STRING8
                case 0x1102:                                                       // PT_MV_BINARY
                    int size = type == 0x1102 ? 8 : 4;
                    var items = new List<byte[]>();
                    for (int i = 0; i < b.Length / size; i++)
                    {
                        items.Add(ReadStream(storage, name + "-" + i.ToString("X8")) ?? new byte[0]);
                    }
                    if (type == 0x1102)
                    {
                        return items.ToArray();
                    }
                    return items.Select(x => (type == 0x101F ? Encoding.Unicode : encoding).GetString(x).TrimEnd('\0')).ToArray();
                default: return null;
            }
        }

        private static T[] Fixed<T>(byte[] b, int size, Func<int, T> read)
        {
            var values = new T[b.Length / size];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = read(i * size);
            }
            return values;
        }

        /// <summary>A FILETIME as a UTC DateTime (values past DateTime's range are clamped).</summary>
        internal static DateTime FileTime(long value)
        {
            if (value <= 0)
            {
                return DateTime.SpecifyKind(new DateTime(1601, 1, 1), DateTimeKind.Utc);
            }
            if (value >= DateTime.MaxValue.ToFileTimeUtc())
            {
                return DateTime.SpecifyKind(DateTime.MaxValue, DateTimeKind.Utc);
            }
            return DateTime.FromFileTimeUtc(value);
        }

        private static Encoding GetEncoding(int codePage)
        {
            try
            {
                return Encoding.GetEncoding(codePage);
            }
            catch (Exception)
            {
                return Encoding.UTF8;
            }
        }
    }
}
