/*
 * Builds the .msg inputs for the tests. Each public maker fills a MsgKit object and saves it under
 * dir, using the subject or name as the file name. For mail and contacts, the saved compound file
 * is then reopened with OpenMcdf to patch in more properties. AddNamed registers a property in the
 * named-property map streams, then hands the value to WriteValue, as AddTagged does; WriteValue
 * stores it as substreams plus a 16-byte record appended to the root property stream. Every patch
 * reopens the file, so it must run after the MsgKit object has saved and been disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MsgKit;
using OpenMcdf;

namespace SuiteTests
{
    /// <summary>
    /// Makes the .msg inputs of the tests with MsgKit, and adds the properties MsgKit cannot write
    /// (string-named ones such as the categories, and some tagged strings) straight into the file.
    /// </summary>
    static class MsgFiles
    {
        /// <summary>
        /// AddNamed gives this set the fixed GUID index 2 and never writes it into the GUID stream;
        /// any other set is looked up there or appended.
        /// </summary>
        public static readonly Guid PublicStrings = new Guid("00020329-0000-0000-C000-000000000046");
        public static readonly Guid Address = new Guid("00062004-0000-0000-C000-000000000046");

        public static string Mail(string dir, string subject, int attachmentSize)
        {
            // The subject becomes the file name, so two calls with the same dir and subject write
            // the same file.
            string path = Path.Combine(dir, subject + ".msg");
            using (var mail = new Email(new Sender("megan@fabrikam.com", "Megan Sender"), subject))
            {
                mail.Recipients.AddTo("AlexW@contoso.onmicrosoft.com", "Alex Wilber");
                mail.Recipients.AddCc("DiegoS@contoso.onmicrosoft.com", "Diego Siciliani");
                mail.BodyText = "Body of " + subject;
                mail.SentOn = new DateTime(2024, 3, 1, 9, 30, 0, DateTimeKind.Utc);
                mail.ReceivedOn = new DateTime(2024, 3, 1, 9, 35, 0, DateTimeKind.Utc);
                mail.InternetMessageId = "<" + subject + "@fabrikam.com>";
                mail.Attachments.Add(new MemoryStream(Bytes(attachmentSize)), "data.bin");
                mail.Save(path);
            }
            // This runs after the using block, so MsgKit has finished writing the file that
            // AddNamed reopens read-write.
            AddNamed(path, PublicStrings, "Keywords", new[] { "Red", "Blue" });
            return path;
        }

        public static string Contact(string dir, string name)
        {
            string path = Path.Combine(dir, name + ".msg");
            using (var contact = new Contact(new Sender("AdeleV@contoso.onmicrosoft.com", "Adele Vance"), name)
            {
                GivenName = "Jane",
                SurName = name,
                Email1 = new Address("jane." + name + "@fabrikam.com", "Jane " + name),
                MobileTelephoneNumber = "+1 555 0100",
                CompanyMain = new ContactCompanyMain { Name = "Fabrikam" },
                Home = new ContactHome { Street = "1 Main St", City = "Redmond", PostalCode = "98052", Country = "USA" },
                BirthDay = new DateTime(1980, 3, 14, 0, 0, 0, DateTimeKind.Utc)
            })
            {
                contact.Save(path);
            }
            AddTagged(path, 0x3001001F, "Jane " + name);
            AddNamed(path, Address, 0x80D8, "https://fb.fabrikam.com/" + name);   // PidLidFreeBusyLocation
            return path;
        }

        public static string Appointment(string dir, string subject)
        {
            string path = Path.Combine(dir, subject + ".msg");
            using (var appointment = new Appointment(new Sender("AdeleV@contoso.onmicrosoft.com", "Adele Vance"), subject)
            {
                Location = "Room 1",
                MeetingStart = new DateTime(2024, 5, 6, 14, 0, 0, DateTimeKind.Utc),
                MeetingEnd = new DateTime(2024, 5, 6, 15, 0, 0, DateTimeKind.Utc),
                BodyText = "Agenda"
            })
            {
                appointment.Recipients.AddTo("AlexW@contoso.onmicrosoft.com", "Alex Wilber");
                appointment.Attachments.Add(new MemoryStream(Bytes(1000)), "agenda.txt");
                appointment.Save(path);
            }
            return path;
        }

        public static string Task(string dir, string subject)
        {
            string path = Path.Combine(dir, subject + ".msg");
            using (var task = new Task(new Sender("AdeleV@contoso.onmicrosoft.com", "Adele Vance"), subject)
            {
                Status = MsgKit.Enums.TaskStatus.InProgress,
                StartDate = new DateTime(2024, 6, 1, 0, 0, 0, DateTimeKind.Utc),
                DueDate = new DateTime(2024, 6, 10, 0, 0, 0, DateTimeKind.Utc),
                Importance = MsgKit.Enums.MessageImportance.IMPORTANCE_HIGH,
                BodyText = "Do it"
            })
            {
                task.Attachments.Add(new MemoryStream(Bytes(1000)), "notes.txt");
                task.Save(path);
            }
            return path;
        }

        public static byte[] Bytes(int size)
        {
            var bytes = new byte[size];
            // The size seeds the generator, so equal sizes give the same bytes on every call.
            new Random(size).NextBytes(bytes);
            return bytes;
        }

        /// <summary>A named property (string or string[]), named by a string or a numeric id, under the file's named-property map.</summary>
        public static void AddNamed(string path, Guid set, object name, object value)
        {
            using (var root = RootStorage.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                // Missing streams read back as empty arrays, so a file with no named properties
                // starts with empty GUID, entry and string tables.
                Storage nameid = root.TryOpenStorage("__nameid_version1.0", out Storage s) ? s : root.CreateStorage("__nameid_version1.0");
                byte[] guids = Read(nameid, "__substg1.0_00020102"), entries = Read(nameid, "__substg1.0_00030102"), strings = Read(nameid, "__substg1.0_00040102");
                // Stored GUIDs are numbered from 3 upward: the GUID at byte offset 32 gets 3 +
                // 32/16 = 5. The loop stops as soon as guidIndex is set.
                int guidIndex = set == PublicStrings ? 2 : -1;
                for (int i = 0; guidIndex < 0 && i + 16 <= guids.Length; i += 16)
                {
                    if (new Guid(guids.Skip(i).Take(16).ToArray()) == set) guidIndex = 3 + i / 16;
                }
                if (guidIndex < 0)
                {
                    // If the set is not found, it is appended. With two GUIDs already stored (32
                    // bytes), the new one gets index 5.
                    guidIndex = 3 + guids.Length / 16;
                    guids = guids.Concat(set.ToByteArray()).ToArray();
                }
                // Each entry is 8 bytes, so the new property's index is the current entry count;
                // 24 bytes give index 3.
                int index = entries.Length / 8;
                // The first word is the numeric id, or, for a string name, the byte offset where
                // the name will start in the string stream. The second word packs index << 16,
                // guidIndex << 1, and bit 0 set for a string name. For example, index 3, GUID
                // index 2 and a string name give 0x00030005.
                var entry = BitConverter.GetBytes(name is int lid ? lid : strings.Length).Concat(BitConverter.GetBytes((index << 16) | (guidIndex << 1) | (name is int ? 0 : 1)));
                if (name is string text)
                {
                    byte[] nameBytes = Encoding.Unicode.GetBytes(text);
                    // Each name is stored as a 4-byte length plus its UTF-16 bytes, padded to a
                    // multiple of 4. "Keywords" is 16 bytes with no padding; a 5-character name is
                    // 10 bytes plus 2.
                    strings = strings.Concat(BitConverter.GetBytes(nameBytes.Length)).Concat(nameBytes).Concat(new byte[(4 - nameBytes.Length % 4) % 4]).ToArray();
                }
                Write(nameid, "__substg1.0_00020102", guids);
                Write(nameid, "__substg1.0_00030102", entries.Concat(entry).ToArray());
                Write(nameid, "__substg1.0_00040102", strings);
                // Named properties take ids from 0x8000 by entry index, so index 3 gives
                // 0x80030000; WriteValue fills in the type half.
                WriteValue(root, (uint)(0x8000 + index) << 16, value);
            }
        }

        public static void AddTagged(string path, uint tag, object value)
        {
            using (var root = RootStorage.Open(path, FileMode.Open, FileAccess.ReadWrite))
            {
                // Clearing the low 16 type bits lets WriteValue choose the type from the value, so
                // 0x3001001F becomes 0x30010000 and then 0x3001001F again for a string.
                WriteValue(root, tag & 0xFFFF0000, value);
            }
        }

        static void WriteValue(Storage root, uint id, object value)
        {
            // This is the 8-byte value field of the property record; for these variable-size types
            // it holds a byte count.
            byte[] inline = new byte[8];
            uint tag;
            if (value is string text)
            {
                tag = id | 0x001F;
                // The terminator is counted: "Red" gives 8 bytes and an inline size of 8.
                byte[] bytes = Encoding.Unicode.GetBytes(text + "\0");
                Write(root, "__substg1.0_" + tag.ToString("X8"), bytes);
                BitConverter.GetBytes(bytes.Length).CopyTo(inline, 0);
            }
            else
            {
                // Any value that is neither a string nor a string[] throws InvalidCastException
                // here.
                string[] texts = (string[])value;
                tag = id | 0x101F;
                var lengths = new List<byte>();
                for (int i = 0; i < texts.Length; i++)
                {
                    byte[] item = Encoding.Unicode.GetBytes(texts[i] + "\0");
                    // Each element goes into its own stream, suffixed with its index as eight hex
                    // digits; the second element uses -00000001.
                    Write(root, "__substg1.0_" + tag.ToString("X8") + "-" + i.ToString("X8"), item);
                    lengths.AddRange(BitConverter.GetBytes(item.Length));
                }
                // The main stream lists each element's 4-byte size. For { "Red", "Blue" } it holds
                // 8 and 10, and the inline size is the stream's length, 8.
                Write(root, "__substg1.0_" + tag.ToString("X8"), lengths.ToArray());
                BitConverter.GetBytes(lengths.Count).CopyTo(inline, 0);
            }
            // A later entry for the same tag wins when the file is read.
            byte[] props = Read(root, "__properties_version1.0");
            // The record is a 4-byte tag, a 4-byte flags value of 6, then the 8-byte inline field,
            // appended after whatever the stream already holds.
            Write(root, "__properties_version1.0", props.Concat(BitConverter.GetBytes(tag)).Concat(BitConverter.GetBytes(6)).Concat(inline).ToArray());
        }

        static byte[] Read(Storage storage, string name)
        {
            // A missing stream yields an empty array instead of failing, which the first-time
            // appends in AddNamed and WriteValue depend on.
            if (!storage.TryOpenStream(name, out CfbStream stream)) return new byte[0];
            using (stream)
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        static void Write(Storage storage, string name, byte[] data)
        {
            // Each call replaces the whole stream: an existing entry of that name is removed
            // before the new one is created.
            if (storage.ContainsEntry(name)) storage.Delete(name);
            using (CfbStream stream = storage.CreateStream(name))
            {
                stream.Write(data, 0, data.Length);
            }
        }
    }
}
