// Stand-in for Aspose.Email (a paid library not served here), written from the project's calls.
// Namespace Aspose.Email.Mapi: MapiContact and its property sets, filled from the contact's MAPI
// properties (MS-OXOCNTC).
using System;

namespace Aspose.Email.Mapi
{
    /// <summary>An Outlook contact.</summary>
    public class MapiContact : MapiMessageItemBase
    {
        public MapiContactNamePropertySet NameInfo { get; set; } = new MapiContactNamePropertySet();
        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; set; } = new MapiContactPhysicalAddressPropertySet();
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; set; } = new MapiContactElectronicAddressPropertySet();
        public MapiContactTelephonePropertySet Telephones { get; set; } = new MapiContactTelephonePropertySet();
        public MapiContactPersonalInfoPropertySet PersonalInfo { get; set; } = new MapiContactPersonalInfoPropertySet();
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; set; } = new MapiContactProfessionalPropertySet();
        public MapiContactEventPropertySet Events { get; set; } = new MapiContactEventPropertySet();

        /// <summary>The contact view of an IPM.Contact message (MS-OXOCNTC).</summary>
        internal static MapiContact From(MapiMessage m)
        {
            MapiPropertyCollection p = m.Properties;
            Func<int, string> named = lid => p.Named(MsgFile.PSETID_Address, lid) as string;
            var c = new MapiContact();
            c.CopyFrom(m);
            c.NameInfo = new MapiContactNamePropertySet
            {
                DisplayName = p.String(0x3001),
                DisplayNamePrefix = p.String(0x3A45),
                GivenName = p.String(0x3A06),
                MiddleName = p.String(0x3A44),
                Surname = p.String(0x3A11),
                Generation = p.String(0x3A05),
                Nickname = p.String(0x3A4F),
                FileUnder = named(0x8005),                  // PidLidFileUnder
            };
            c.PhysicalAddresses = new MapiContactPhysicalAddressPropertySet
            {
                HomeAddress = Address(p.String(0x3A5D), p.String(0x3A59), p.String(0x3A5C), p.String(0x3A5B), p.String(0x3A5A)),
                // PidLidWorkAddress*, else the PR_BUSINESS_ADDRESS_* tags.
                WorkAddress = Address(named(0x8045) ?? p.String(0x3A29), named(0x8046) ?? p.String(0x3A27), named(0x8047) ?? p.String(0x3A28),
                    named(0x8048) ?? p.String(0x3A2A), named(0x8049) ?? p.String(0x3A26)),
                OtherAddress = Address(p.String(0x3A63), p.String(0x3A5F), p.String(0x3A62), p.String(0x3A61), p.String(0x3A60)),
            };
            c.ElectronicAddresses = new MapiContactElectronicAddressPropertySet
            {
                // PidLidEmailNEmailAddress / PidLidEmailNDisplayName; never null.
                Email1 = new MapiContactElectronicAddress { EmailAddress = named(0x8083), DisplayName = named(0x8080) },
                Email2 = new MapiContactElectronicAddress { EmailAddress = named(0x8093), DisplayName = named(0x8090) },
                Email3 = new MapiContactElectronicAddress { EmailAddress = named(0x80A3), DisplayName = named(0x80A0) },
                // Fax 1 is business, 2 home, 3 primary: PR_*_FAX_NUMBER, else PidLidFaxNEmailAddress.
                BusinessFax = Fax(p.String(0x3A24) ?? named(0x80B3), named(0x80B4)),
                HomeFax = Fax(p.String(0x3A25) ?? named(0x80C3), named(0x80C4)),
                PrimaryFax = Fax(p.String(0x3A23) ?? named(0x80D3), named(0x80D4)),
            };
            c.Telephones = new MapiContactTelephonePropertySet
            {
                AssistantTelephoneNumber = p.String(0x3A2E),
                BusinessTelephoneNumber = p.String(0x3A08),
                Business2TelephoneNumber = p.String(0x3A1B),
                CallbackTelephoneNumber = p.String(0x3A02),
                CarTelephoneNumber = p.String(0x3A1E),
                CompanyMainTelephoneNumber = p.String(0x3A57),
                HomeTelephoneNumber = p.String(0x3A09),
                Home2TelephoneNumber = p.String(0x3A2F),
                IsdnNumber = p.String(0x3A2D),
                MobileTelephoneNumber = p.String(0x3A1C),
                OtherTelephoneNumber = p.String(0x3A1F),
                PagerTelephoneNumber = p.String(0x3A21),
                PrimaryTelephoneNumber = p.String(0x3A1A),
                RadioTelephoneNumber = p.String(0x3A1D),
                TelexNumber = p.String(0x3A2C),
                TtyTddPhoneNumber = p.String(0x3A4B),
            };
            c.PersonalInfo = new MapiContactPersonalInfoPropertySet
            {
                SpouseName = p.String(0x3A48),
                BusinessHomePage = p.String(0x3A51),
                InstantMessagingAddress = named(0x8062),    // PidLidInstantMessagingAddress
                FreeBusyLocation = named(0x80D8),           // PidLidFreeBusyLocation
            };
            c.ProfessionalInfo = new MapiContactProfessionalPropertySet
            {
                Assistant = p.String(0x3A30),
                CompanyName = p.String(0x3A16),
                DepartmentName = p.String(0x3A18),
                ManagerName = p.String(0x3A4E),
                OfficeLocation = p.String(0x3A19),
                Profession = p.String(0x3A46),
                Title = p.String(0x3A17),
            };
            // PR_BIRTHDAY (UTC). When unset: DateTime.MinValue of kind Local, so that
            // ToLocalTime() leaves it at 0001-01-01T00:00:00 in every time zone.
            c.Events = new MapiContactEventPropertySet
            {
                Birthday = p.Value(0x3A420040) is DateTime birthday ? birthday : DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Local),
            };
            return c;
        }

        private static MapiContactPhysicalAddress Address(string street, string city, string state, string postalCode, string country)
        {
            if (street == null && city == null && state == null && postalCode == null && country == null)
            {
                return null;
            }
            return new MapiContactPhysicalAddress { Street = street, City = city, StateOrProvince = state, PostalCode = postalCode, Country = country };
        }

        private static MapiContactElectronicAddress Fax(string number, string displayName)
        {
            return number == null ? null : new MapiContactElectronicAddress { FaxNumber = number, DisplayName = displayName };
        }
    }

    /// <summary>Name parts of a contact.</summary>
    public class MapiContactNamePropertySet
    {
        public string DisplayName { get; set; }
        public string DisplayNamePrefix { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Generation { get; set; }
        public string Nickname { get; set; }
        public string FileUnder { get; set; }
    }

    /// <summary>Postal addresses of a contact; each may be null.</summary>
    public class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddress HomeAddress { get; set; }
        public MapiContactPhysicalAddress WorkAddress { get; set; }
        public MapiContactPhysicalAddress OtherAddress { get; set; }
    }

    /// <summary>One postal address.</summary>
    public class MapiContactPhysicalAddress
    {
        public string Street { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    /// <summary>E-mail and fax addresses of a contact. Email1..Email3 are never null; the faxes may be.</summary>
    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddress Email1 { get; set; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress Email2 { get; set; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress Email3 { get; set; } = new MapiContactElectronicAddress();
        public MapiContactElectronicAddress HomeFax { get; set; }
        public MapiContactElectronicAddress BusinessFax { get; set; }
        public MapiContactElectronicAddress PrimaryFax { get; set; }
    }

    /// <summary>One e-mail or fax address.</summary>
    public class MapiContactElectronicAddress
    {
        public string EmailAddress { get; set; }
        public string DisplayName { get; set; }
        public string FaxNumber { get; set; }
    }

    /// <summary>Telephone numbers of a contact.</summary>
    public class MapiContactTelephonePropertySet
    {
        public string AssistantTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string IsdnNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TtyTddPhoneNumber { get; set; }
    }

    /// <summary>Personal details of a contact.</summary>
    public class MapiContactPersonalInfoPropertySet
    {
        public string SpouseName { get; set; }
        public string BusinessHomePage { get; set; }
        public string InstantMessagingAddress { get; set; }
        public string FreeBusyLocation { get; set; }
    }

    /// <summary>Work details of a contact.</summary>
    public class MapiContactProfessionalPropertySet
    {
        public string Assistant { get; set; }
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
        public string ManagerName { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
        public string Title { get; set; }
    }

    /// <summary>Dates of a contact.</summary>
    public class MapiContactEventPropertySet
    {
        public DateTime Birthday { get; set; }
    }
}
