// Stand-in for Exchange Web Services (https://outlook.office365.com/EWS/Exchange.asmx), for tests on
// this machine only. It answers the SOAP operations the suite's EWS clients send: GetFolder,
// FindFolder, CreateFolder, CreateItem (MIME content, or an item's fields) and MoveItem,
// for a live token this server issued for https://outlook.office365.com. The mailbox is the
// impersonated one (ExchangeImpersonation header), else the X-AnchorMailbox one; only the tenant's
// users with a mailbox have one. Each mailbox gets an EWS folder tree with the distinguished folders
// (kept with the mailbox in Store, as kinds "ewsFolder" and "ewsItem"). An unknown folder or item
// id answers with an EWS error (ResponseClass="Error"). For tests to read back what was stored:
// GET https://outlook.office365.com/EWS/stored/{mailbox} (no token needed) answers JSON
// {"mailbox", "folders":[{id, uri, parentId, displayName, folderClass, folderType, distinguishedId,
// path}], "items":[{id, uri, folderId, folderPath, itemType, itemClass, subject, start, end,
// location, uid, from, dateTimeCreated, fields{...}, mimeContent}]}; path reads like
// "Calendar\Archive\2023" (from below the message folder root), uri like "<length of id>:<id>".
using System.Globalization;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.AspNetCore.Diagnostics;

public partial class Program
{
    static partial void MapEws(WebApplication app) => Ews.Map(app);
}

public static class Ews
{
    static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/";
    static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";
    static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
    static readonly XNamespace E = "http://schemas.microsoft.com/exchange/services/2006/errors";

    // Distinguished id, display name, folder element, folder class: the children of msgfolderroot.
    static readonly (string Id, string Name, string Element, string Class)[] WellKnown =
    {
        ("calendar", "Calendar", "CalendarFolder", "IPF.Appointment"), ("contacts", "Contacts", "ContactsFolder", "IPF.Contact"),
        ("deleteditems", "Deleted Items", "Folder", "IPF.Note"), ("drafts", "Drafts", "Folder", "IPF.Note"),
        ("inbox", "Inbox", "Folder", "IPF.Note"), ("journal", "Journal", "Folder", "IPF.Journal"),
        ("junkemail", "Junk Email", "Folder", "IPF.Note"), ("notes", "Notes", "Folder", "IPF.StickyNote"),
        ("outbox", "Outbox", "Folder", "IPF.Note"), ("sentitems", "Sent Items", "Folder", "IPF.Note"),
        ("tasks", "Tasks", "TasksFolder", "IPF.Task"),
    };

    static readonly Dictionary<string, string> ClassOfElement = new()
    {
        ["Folder"] = "IPF.Note", ["CalendarFolder"] = "IPF.Appointment", ["TasksFolder"] = "IPF.Task", ["ContactsFolder"] = "IPF.Contact",
    };

    static readonly Dictionary<string, (string Class, string DefaultFolder)> ItemKinds = new()
    {
        ["Message"] = ("IPM.Note", "drafts"), ["Item"] = ("IPM.Note", "drafts"), ["CalendarItem"] = ("IPM.Appointment", "calendar"),
        ["Task"] = ("IPM.Task", "tasks"), ["Contact"] = ("IPM.Contact", "contacts"),
    };

    class Fault : Exception
    {
        public readonly string Code;
        public readonly int Status;
        public Fault(string code, string message, int status = 500) : base(message) { Code = code; Status = status; }
    }

    public static void Map(WebApplication app)
    {
        var outlook = app.MapGroup("").RequireHost("outlook.office365.com");
        // The handler writes its answer itself: a Task<IResult> handler would bind to RequestDelegate, which drops the IResult.
        outlook.MapPost("/EWS/Exchange.asmx", async (HttpContext context) => await (await Soap(context)).ExecuteAsync(context));
        outlook.MapGet("/EWS/stored/{mailbox}", (string mailbox) =>
        {
            var user = FindUser(mailbox);
            var mb = user == null ? null : Store.MailboxOf(user);
            if (mb == null)
                return Results.Json(new JsonObject { ["error"] = $"No mailbox '{mailbox}' in the tenant." }, statusCode: 404);
            Tree(mb);
            var folders = mb.All("ewsFolder").ToList();
            return Results.Json(new JsonObject
            {
                ["mailbox"] = (string)user["userPrincipalName"],
                ["folders"] = new JsonArray(folders.Select(f => (JsonNode)new JsonObject
                {
                    ["id"] = f.Id, ["uri"] = Uri(f.Id), ["parentId"] = f.Parent, ["displayName"] = (string)f.Data["displayName"],
                    ["folderClass"] = (string)f.Data["folderClass"], ["folderType"] = (string)f.Data["element"],
                    ["distinguishedId"] = f.WellKnown, ["path"] = PathOf(mb, f),
                }).ToArray()),
                ["items"] = new JsonArray(mb.All("ewsItem").Select(i =>
                {
                    var json = i.Data.DeepClone().AsObject();
                    json["uri"] = Uri(i.Id);
                    json["folderId"] = i.Parent;
                    json["folderPath"] = PathOf(mb, FolderById(mb, i.Parent));
                    return (JsonNode)json;
                }).ToArray()),
            });
        });
    }

    // ---- the SOAP endpoint ----

    static async Task<IResult> Soap(HttpContext context)
    {
        // Bodies of error answers are this handler's own (an empty 401, as EWS sends).
        var pages = context.Features.Get<IStatusCodePagesFeature>();
        if (pages != null) pages.Enabled = false;

        var failure = Store.CheckToken(context.Request.Headers.Authorization, Store.OutlookResource);
        if (failure != null)
        {
            context.Response.Headers.WWWAuthenticate =
                $"Bearer client_id=\"00000002-0000-0ff1-ce00-000000000000\", authorization_uri=\"https://login.microsoftonline.com/common/oauth2/authorize\", error=\"invalid_token\"";
            context.Response.Headers["x-ms-diagnostics"] = $"2000001;reason=\"{failure}\";error_category=\"invalid_token\"";
            return Results.StatusCode(401);
        }
        try
        {
            XDocument request;
            try { request = await XDocument.LoadAsync(context.Request.Body, LoadOptions.None, context.RequestAborted); }
            catch (System.Xml.XmlException ex) { throw new Fault("ErrorSchemaValidation", "The request failed schema validation: " + ex.Message); }
            var body = request.Root?.Element(S + "Body")?.Elements().FirstOrDefault()
                ?? throw new Fault("ErrorSchemaValidation", "The request failed schema validation: the SOAP Body is missing or empty.");
            var header = request.Root.Element(S + "Header");
            var mb = MailboxOf(context, header);
            Tree(mb);
            // Only these five operations are answered here; any other operation (GetItem,
            // FindItem, UpdateItem, DeleteItem and so on) becomes an ErrorInvalidRequest SOAP
            // fault in this stub, unlike Exchange Web Services, which implements them.
            XElement answer = body.Name.LocalName switch
            {
                "GetFolder" => GetFolder(mb, body),
                "FindFolder" => FindFolder(mb, body),
                "CreateFolder" => CreateFolder(mb, body),
                "CreateItem" => CreateItem(mb, body),
                "MoveItem" => MoveItem(mb, body),
                _ => throw new Fault("ErrorInvalidRequest", $"The request is invalid: the operation '{body.Name.LocalName}' is not supported here."),
            };
            return Envelope(answer, 200);
        }
        catch (Fault fault)
        {
            return Envelope(new XElement(S + "Fault",
                new XElement("faultcode", new XAttribute(XNamespace.Xmlns + "a", T), "a:" + fault.Code),
                new XElement("faultstring", new XAttribute(XNamespace.Xml + "lang", "en-US"), fault.Message),
                new XElement("detail",
                    new XElement(E + "ResponseCode", fault.Code),
                    new XElement(E + "Message", fault.Message))), fault.Status);
        }
    }

    static IResult Envelope(XElement body, int status)
    {
        // The ServerVersionInfo header is the same fixed value on every answer in this stub,
        // whereas Exchange reports the build of the server that handled the request.
        var envelope = new XElement(S + "Envelope",
            new XAttribute(XNamespace.Xmlns + "s", S), new XAttribute(XNamespace.Xmlns + "m", M), new XAttribute(XNamespace.Xmlns + "t", T),
            new XAttribute(XNamespace.Xmlns + "e", E),
            new XElement(S + "Header", new XElement(T + "ServerVersionInfo", new XAttribute("MajorVersion", "15"), new XAttribute("MinorVersion", "20"),
                new XAttribute("MajorBuildNumber", "7000"), new XAttribute("MinorBuildNumber", "0"), new XAttribute("Version", "V2018_01_08"))),
            new XElement(S + "Body", body));
        return Results.Text("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting),
            "text/xml; charset=utf-8", Encoding.UTF8, status);
    }

    // The impersonated mailbox (SmtpAddress or PrincipalName), else the X-AnchorMailbox one.
    static Mailbox MailboxOf(HttpContext context, XElement header)
    {
        var sid = header?.Element(T + "ExchangeImpersonation")?.Element(T + "ConnectingSID");
        string address = (string)sid?.Element(T + "SmtpAddress") ?? (string)sid?.Element(T + "PrimarySmtpAddress") ?? (string)sid?.Element(T + "PrincipalName");
        if (sid != null && address == null)
            throw new Fault("ErrorInvalidExchangeImpersonationHeaderData", "ExchangeImpersonation SOAP header must name an SmtpAddress or a PrincipalName.");
        address ??= context.Request.Headers["X-AnchorMailbox"].ToString();
        if (string.IsNullOrWhiteSpace(address))
            throw new Fault("ErrorInvalidExchangeImpersonationHeaderData", "ExchangeImpersonation SOAP header or X-AnchorMailbox must be present for this type of OAuth token.");
        return MailboxByAddress(address);
    }

    static Mailbox MailboxByAddress(string address)
    {
        var user = FindUser(address);
        return (user == null ? null : Store.MailboxOf(user))
            ?? throw new Fault("ErrorNonExistentMailbox", $"The SMTP address has no mailbox associated with it: {address}.");
    }

    /// <summary>
    /// A mailbox is found only by a user's mail or userPrincipalName here, so other SMTP aliases of
    /// the user give ErrorNonExistentMailbox, while Exchange resolves a mailbox by any of its proxy
    /// addresses.
    /// </summary>
    static JsonObject FindUser(string address) => Store.Users.FirstOrDefault(u =>
        string.Equals((string)u["mail"], address, StringComparison.OrdinalIgnoreCase) ||
        string.Equals((string)u["userPrincipalName"], address, StringComparison.OrdinalIgnoreCase));

    // ---- the folder tree ----

    // Makes the mailbox's EWS folders on first use: root, msgfolderroot and the well-known folders.
    static void Tree(Mailbox mb)
    {
        if (mb.Items.Any(i => i.Kind == "ewsFolder")) return;
        var root = mb.Add("ewsFolder", null, FolderData("root", "Folder", "IPF.Note"), "root");
        var top = mb.Add("ewsFolder", root.Id, FolderData("Top of Information Store", "Folder", "IPF.Note"), "msgfolderroot");
        // Only these distinguished folders exist in this stub, so a DistinguishedFolderId such as
        // searchfolders or recoverableitemsroot answers ErrorFolderNotFound, whereas Exchange has
        // those folders.
        foreach (var w in WellKnown)
            mb.Add("ewsFolder", top.Id, FolderData(w.Name, w.Element, w.Class), w.Id);
    }

    static JsonObject FolderData(string name, string element, string folderClass) => new()
    {
        ["displayName"] = name, ["element"] = element, ["folderClass"] = folderClass, ["changeKey"] = Mailbox.ChangeKey(),
    };

    static Item FolderById(Mailbox mb, string id) => mb.Items.FirstOrDefault(i => i.Kind == "ewsFolder" && i.Id == id);

    // "Calendar\Archive\2023": the names from below msgfolderroot down to the folder.
    static string PathOf(Mailbox mb, Item folder)
    {
        var names = new List<string>();
        for (var f = folder; f != null && f.WellKnown != "msgfolderroot" && f.WellKnown != "root"; f = FolderById(mb, f.Parent))
            names.Insert(0, (string)f.Data["displayName"]);
        return string.Join("\\", names);
    }

    static string Uri(string id) => id.Length.ToString(CultureInfo.InvariantCulture) + ":" + id;

    // A t:FolderId (by id) or t:DistinguishedFolderId (by name, in its t:Mailbox if given); null if unknown.
    static Item ResolveFolder(Mailbox mb, XElement id)
    {
        if (id == null) return null;
        if (id.Name == T + "DistinguishedFolderId")
        {
            string address = (string)id.Element(T + "Mailbox")?.Element(T + "EmailAddress");
            var owner = string.IsNullOrWhiteSpace(address) ? mb : MailboxByAddress(address);
            Tree(owner);
            return owner.Items.FirstOrDefault(i => i.Kind == "ewsFolder" && string.Equals(i.WellKnown, (string)id.Attribute("Id"), StringComparison.OrdinalIgnoreCase));
        }
        return FolderById(mb, (string)id.Attribute("Id"));
    }

    static Mailbox OwnerOf(Mailbox mb, XElement id)
    {
        string address = id?.Name == T + "DistinguishedFolderId" ? (string)id.Element(T + "Mailbox")?.Element(T + "EmailAddress") : null;
        return string.IsNullOrWhiteSpace(address) ? mb : MailboxByAddress(address);
    }

    /// <summary>
    /// UnreadCount is always 0 in this stub, while Exchange reports the folder's real count of
    /// unread items.
    /// </summary>
    static XElement FolderElement(Mailbox mb, Item f, bool idOnly = false) => new(T + (string)f.Data["element"],
        new XElement(T + "FolderId", new XAttribute("Id", f.Id), new XAttribute("ChangeKey", (string)f.Data["changeKey"])),
        idOnly ? null : new object[]
        {
            f.Parent == null ? null : new XElement(T + "ParentFolderId", new XAttribute("Id", f.Parent)),
            new XElement(T + "FolderClass", (string)f.Data["folderClass"]),
            new XElement(T + "DisplayName", (string)f.Data["displayName"]),
            new XElement(T + "TotalCount", mb.Children("ewsItem", f.Id).Count()),
            new XElement(T + "ChildFolderCount", mb.Children("ewsFolder", f.Id).Count()),
            new XElement(T + "UnreadCount", 0),
        });

    // ---- response messages ----

    static XElement Success(string name, params object[] content) =>
        new(M + name, new XAttribute("ResponseClass", "Success"), new XElement(M + "ResponseCode", "NoError"), content);

    static XElement Failure(string name, string code, string text, params object[] content) =>
        new(M + name, new XAttribute("ResponseClass", "Error"), new XElement(M + "MessageText", text),
            new XElement(M + "ResponseCode", code), new XElement(M + "DescriptiveLinkKey", 0), content);

    static XElement FolderNotFound(string name, params object[] content) =>
        Failure(name, "ErrorFolderNotFound", "The specified folder could not be found in the store.", content);

    static XElement Response(string operation, IEnumerable<XElement> messages) =>
        new(M + operation + "Response", new XElement(M + "ResponseMessages", messages));

    static IEnumerable<XElement> Ids(XElement parent) =>
        parent?.Elements().Where(e => e.Name == T + "FolderId" || e.Name == T + "DistinguishedFolderId") ?? Enumerable.Empty<XElement>();

    // ---- operations ----

    static XElement GetFolder(Mailbox mb, XElement op)
    {
        // Only BaseShape is read; AdditionalProperties in the FolderShape are ignored here,
        // whereas Exchange adds the requested properties to each returned folder.
        bool idOnly = (string)op.Element(M + "FolderShape")?.Element(T + "BaseShape") == "IdOnly";
        return Response("GetFolder", Ids(op.Element(M + "FolderIds")).Select(id =>
        {
            var folder = ResolveFolder(mb, id);
            return folder == null
                ? FolderNotFound("GetFolderResponseMessage", new XElement(M + "Folders"))
                : Success("GetFolderResponseMessage", new XElement(M + "Folders", FolderElement(OwnerOf(mb, id), folder, idOnly)));
        }));
    }

    // Shallow, with no restriction or an IsEqualTo on folder:DisplayName (compared ignoring case, as
    // Exchange does): what the clients send.
    static XElement FindFolder(Mailbox mb, XElement op)
    {
        var restriction = op.Element(M + "Restriction")?.Elements().FirstOrDefault();
        return Response("FindFolder", Ids(op.Element(M + "ParentFolderIds")).Select(id =>
        {
            var parent = ResolveFolder(mb, id);
            if (parent == null) return FolderNotFound("FindFolderResponseMessage");
            var owner = OwnerOf(mb, id);
            // The Traversal attribute is ignored and only direct children are listed, so a Deep
            // FindFolder returns one level here, while Exchange returns every descendant folder.
            var found = owner.Children("ewsFolder", parent.Id).Where(f => Matches(restriction, f)).ToList();
            // Any IndexedPageFolderView (MaxEntriesReturned, Offset) is ignored and all matches
            // come back in one page, with IndexedPagingOffset set to the match count; Exchange
            // pages the results as asked.
            return Success("FindFolderResponseMessage", new XElement(M + "RootFolder",
                new XAttribute("IndexedPagingOffset", found.Count), new XAttribute("TotalItemsInView", found.Count),
                new XAttribute("IncludesLastItemInRange", "true"),
                new XElement(T + "Folders", found.Select(f => FolderElement(owner, f)))));
        }));
    }

    static bool Matches(XElement r, Item f)
    {
        if (r == null) return true;
        string field = (string)r.Element(T + "FieldURI")?.Attribute("FieldURI");
        // Any other restriction faults the whole request in this stub, whereas Exchange evaluates
        // the full restriction set (And, Or, Contains, IsGreaterThan and so on) on any field.
        if (r.Name.LocalName != "IsEqualTo" || field != "folder:DisplayName")
            throw new Fault("ErrorUnsupportedQueryFilter", $"The restriction {r.Name.LocalName} on {field} is not supported here.");
        string value = (string)r.Element(T + "FieldURIOrConstant")?.Element(T + "Constant")?.Attribute("Value");
        return string.Equals((string)f.Data["displayName"], value, StringComparison.OrdinalIgnoreCase);
    }

    static XElement CreateFolder(Mailbox mb, XElement op)
    {
        var parentId = Ids(op.Element(M + "ParentFolderId")).FirstOrDefault();
        var parent = ResolveFolder(mb, parentId);
        var owner = OwnerOf(mb, parentId);
        return Response("CreateFolder", (op.Element(M + "Folders")?.Elements() ?? Enumerable.Empty<XElement>()).Select(spec =>
        {
            const string name = "CreateFolderResponseMessage";
            if (parent == null) return FolderNotFound(name, new XElement(M + "Folders"));
            string element = spec.Name.LocalName;
            if (!ClassOfElement.ContainsKey(element))
                return Failure(name, "ErrorInvalidFolderTypeForOperation", $"Folders of type {element} cannot be created here.", new XElement(M + "Folders"));
            string displayName = ((string)spec.Element(T + "DisplayName"))?.Trim();
            if (string.IsNullOrEmpty(displayName))
                return Failure(name, "ErrorInvalidPropertySet", "A folder needs a DisplayName.", new XElement(M + "Folders"));
            if (owner.Children("ewsFolder", parent.Id).Any(f => string.Equals((string)f.Data["displayName"], displayName, StringComparison.OrdinalIgnoreCase)))
                return Failure(name, "ErrorFolderExists", "A folder with the specified name already exists.", new XElement(M + "Folders"));
            var folder = owner.Add("ewsFolder", parent.Id,
                FolderData(displayName, element, (string)spec.Element(T + "FolderClass") ?? ClassOfElement[element]));
            return Success(name, new XElement(M + "Folders", FolderElement(owner, folder, idOnly: true)));
        }).ToList());
    }

    static XElement CreateItem(Mailbox mb, XElement op)
    {
        var folderId = Ids(op.Element(M + "SavedItemFolderId")).FirstOrDefault();
        var owner = OwnerOf(mb, folderId);
        return Response("CreateItem", (op.Element(M + "Items")?.Elements() ?? Enumerable.Empty<XElement>()).Select(spec =>
        {
            const string name = "CreateItemResponseMessage";
            string type = spec.Name.LocalName;
            if (!ItemKinds.TryGetValue(type, out var kind))
                return Failure(name, "ErrorInvalidItemForOperation", $"Items of type {type} cannot be created here.", new XElement(M + "Items"));
            var folder = folderId != null ? ResolveFolder(mb, folderId) : ResolveFolder(owner, new XElement(T + "DistinguishedFolderId", new XAttribute("Id", kind.DefaultFolder)));
            if (folder == null) return FolderNotFound(name, new XElement(M + "Items"));
            if (type == "Message" && op.Attribute("MessageDisposition") == null)
                return Failure(name, "ErrorMessageDispositionRequired", "MessageDisposition attribute is required.", new XElement(M + "Items"));
            if (type == "CalendarItem" && op.Attribute("SendMeetingInvitations") == null)
                return Failure(name, "ErrorSendMeetingInvitationsRequired", "SendMeetingInvitations attribute is required for calendar items.", new XElement(M + "Items"));
            JsonObject data;
            try { data = ItemData(spec, type, kind.Class); }
            catch (FormatException ex) { return Failure(name, "ErrorMimeContentConversionFailed", "The MIME content could not be read: " + ex.Message, new XElement(M + "Items")); }
            // The flag is only recorded; no meeting request is sent in this stub, whereas Exchange
            // sends invitations to attendees for SendToAllAndSaveCopy or SendOnlyToAll.
            if (type == "CalendarItem") data["sendMeetingInvitations"] = (string)op.Attribute("SendMeetingInvitations");
            // The disposition is only recorded and the message is stored in the target folder;
            // nothing is sent in this stub, while Exchange delivers the message for SendOnly or
            // SendAndSaveCopy.
            if (type == "Message") data["messageDisposition"] = (string)op.Attribute("MessageDisposition");
            var item = owner.Add("ewsItem", folder.Id, data);
            return Success(name, new XElement(M + "Items", ItemElement(item)));
        }).ToList());
    }

    static XElement MoveItem(Mailbox mb, XElement op)
    {
        var to = ResolveFolder(mb, Ids(op.Element(M + "ToFolderId")).FirstOrDefault());
        return Response("MoveItem", (op.Element(M + "ItemIds")?.Elements(T + "ItemId") ?? Enumerable.Empty<XElement>()).Select(id =>
        {
            const string name = "MoveItemResponseMessage";
            if (to == null)
                return Failure(name, "ErrorToFolderNotFound", "The destination folder could not be found in the store.", new XElement(M + "Items"));
            var item = mb.Items.FirstOrDefault(i => i.Kind == "ewsItem" && i.Id == (string)id.Attribute("Id"));
            if (item == null)
                return Failure(name, "ErrorItemNotFound", "The specified object was not found in the store.", new XElement(M + "Items"));
            // As on Exchange, the moved item has a new id.
            mb.Items.Remove(item);
            var moved = mb.Add("ewsItem", to.Id, item.Data);
            return Success(name, new XElement(M + "Items", ItemElement(moved)));
        }).ToList());
    }

    static XElement ItemElement(Item item) => new(T + (string)item.Data["itemType"],
        new XElement(T + "ItemId", new XAttribute("Id", item.Id), new XAttribute("ChangeKey", (string)item.Data["changeKey"])));

    // ---- item content ----

    // What is stored of an item: its fields as sent (element name → text; Body → {bodyType, content};
    // lists → arrays), its MIME content as text, and subject/start/end/... read from either.
    static JsonObject ItemData(XElement spec, string type, string itemClass)
    {
        var fields = new JsonObject();
        string mime = null;
        foreach (var e in spec.Elements())
        {
            string n = e.Name.LocalName;
            if (n == "MimeContent")
            {
                var encoding = Encoding.UTF8;
                try { encoding = Encoding.GetEncoding((string)e.Attribute("CharacterSet") ?? "UTF-8"); } catch (ArgumentException) { }
                mime = encoding.GetString(Convert.FromBase64String(e.Value.Trim()));
            }
            else if (n == "ExtendedProperty")
            {
                var uri = e.Element(T + "ExtendedFieldURI");
                if (fields["ExtendedProperty"] is not JsonArray list) fields["ExtendedProperty"] = list = new JsonArray();
                list.Add(new JsonObject
                {
                    ["propertyTag"] = (string)uri?.Attribute("PropertyTag"), ["propertyName"] = (string)uri?.Attribute("PropertyName"),
                    ["propertyType"] = (string)uri?.Attribute("PropertyType"), ["value"] = (string)e.Element(T + "Value"),
                });
            }
            else if (n == "Body")
                fields[n] = new JsonObject { ["bodyType"] = (string)e.Attribute("BodyType"), ["content"] = e.Value };
            else if (e.HasElements)
                fields[n] = new JsonArray(e.Elements().Select(c => (JsonNode)JsonValue.Create(c.HasElements ? c.ToString() : c.Value)).ToArray());
            else
                fields[n] = e.Value;
        }
        var data = new JsonObject
        {
            ["changeKey"] = Mailbox.ChangeKey(),
            ["itemType"] = type,
            ["itemClass"] = (string)fields["ItemClass"] ?? itemClass,
            ["subject"] = (string)fields["Subject"],
            ["dateTimeCreated"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture),
        };
        if (type == "Task")
        {
            data["start"] = (string)fields["StartDate"];
            data["end"] = (string)fields["DueDate"];
            data["status"] = (string)fields["Status"] ?? "NotStarted";
        }
        else if (type == "CalendarItem")
        {
            data["start"] = (string)fields["Start"];
            data["end"] = (string)fields["End"];
            data["location"] = (string)fields["Location"];
        }
        if (mime != null)
        {
            int vcal = mime.IndexOf("BEGIN:VCALENDAR", StringComparison.OrdinalIgnoreCase);
            if (vcal >= 0 && (type == "CalendarItem" || vcal == 0))
            {
                var ev = Ical.Net.Calendar.Load(mime[vcal..]).Events.First();
                data["subject"] ??= ev.Summary;
                data["start"] ??= IcsDate(ev.DtStart);
                data["end"] ??= IcsDate(ev.DtEnd);
                data["location"] ??= ev.Location;
                data["uid"] = ev.Uid;
                data["organizer"] = ev.Organizer?.Value?.OriginalString is string o ? Regex.Replace(o, "^mailto:", "", RegexOptions.IgnoreCase) : null;
            }
            else
            {
                var message = MimeKit.MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(mime)));
                data["subject"] ??= message.Subject ?? "";
                data["from"] = message.From.ToString();
                data["to"] = message.To.ToString();
                data["date"] = message.Headers[MimeKit.HeaderId.Date];
                data["internetMessageId"] = message.MessageId;
            }
            data["mimeContent"] = mime;
        }
        data["fields"] = fields;
        return data;
    }

    // "yyyy-MM-ddTHH:mm:ssZ" (UTC), or "yyyy-MM-dd" for an all-day date.
    static string IcsDate(Ical.Net.DataTypes.CalDateTime date) => date == null ? null
        : date.HasTime ? date.AsUtc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)
        : date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
}
