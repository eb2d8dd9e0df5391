// Stand-in for the Microsoft identity platform and Microsoft Graph, for tests on this machine:
// the tenant it starts from (tenant.json), the tokens it issued, and each mailbox with what clients
// wrote to it. Everything is in memory and starts afresh with the process.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

public static class Store
{
    public const string GraphResource = "https://graph.microsoft.com";
    public const string OutlookResource = "https://outlook.office365.com";
    public const int TokenSeconds = 3599;

    // Held by Program for the whole of each request.
    public static readonly SemaphoreSlim Gate = new(1, 1);

    public static JsonObject Tenant;
    public static string TenantId => (string)Tenant["tenantId"];
    public static string ClientId => (string)Tenant["clientId"];
    public static string ClientSecret => (string)Tenant["clientSecret"];
    public static IEnumerable<JsonObject> Users => Tenant["users"].AsArray().Select(n => n.AsObject());
    public static IEnumerable<JsonObject> Groups => Tenant["groups"].AsArray().Select(n => n.AsObject());

    static readonly Dictionary<string, (string Resource, DateTime Expires)> tokens = new();
    static readonly Dictionary<string, Mailbox> mailboxes = new();

    public static void Load(string path)
    {
        Tenant = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        // A Graph token that expired an hour ago, for tests of that case.
        tokens[(string)Tenant["expiredToken"]] = (GraphResource, DateTime.UtcNow.AddHours(-1));
    }

    public static string NewId() => "AAMkA" + Guid.NewGuid().ToString("N");

    public static string Issue(string resource)
    {
        var token = Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(48));
        tokens[token] = (resource, DateTime.UtcNow.AddSeconds(TokenSeconds));
        return token;
    }

    // Null when the Authorization header holds a live token issued here for the resource;
    // otherwise why not, in Graph's words.
    public static string CheckToken(string authorization, string resource)
    {
        if (string.IsNullOrWhiteSpace(authorization) || !authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            return "Access token is empty.";
        if (!tokens.TryGetValue(authorization[7..].Trim(), out var token))
            return "Access token validation failure.";
        if (token.Expires < DateTime.UtcNow)
            return "Lifetime validation failed, the token is expired.";
        if (token.Resource != resource)
            return "Access token validation failure. Invalid audience.";
        return null;
    }

    // By object id or user principal name, ignoring case.
    public static JsonObject FindUser(string idOrUpn) => Users.FirstOrDefault(u =>
        string.Equals((string)u["id"], idOrUpn, StringComparison.OrdinalIgnoreCase) ||
        string.Equals((string)u["userPrincipalName"], idOrUpn, StringComparison.OrdinalIgnoreCase));

    // Null for a user without a mailbox.
    public static Mailbox MailboxOf(JsonObject user)
    {
        if (user["mailbox"]?.GetValue<bool>() != true) return null;
        var id = (string)user["id"];
        if (!mailboxes.TryGetValue(id, out var mailbox)) mailboxes[id] = mailbox = new Mailbox(user);
        return mailbox;
    }
}

// Anything stored in a mailbox: a folder, calendar, list, message, contact, event, task or
// attachment. Data is what the client sent (or the server's defaults for a folder), with an id.
public class Item
{
    public string Kind, Parent, WellKnown;
    public JsonObject Data;
    public string Id => (string)Data["id"];
}

public class Mailbox
{
    public readonly JsonObject User;
    public readonly List<Item> Items = new();

    public Mailbox(JsonObject user)
    {
        User = user;
        string root = Store.NewId();   // the mailbox root, never listed
        string top = Add("mailFolder", root, Folder("Top of Information Store"), "msgfolderroot").Id;
        foreach (var (name, wellKnown) in new[] {
            ("Archive", "archive"), ("Clutter", "clutter"), ("Conversation History", "conversationhistory"),
            ("Deleted Items", "deleteditems"), ("Drafts", "drafts"), ("Inbox", "inbox"), ("Junk Email", "junkemail"),
            ("Outbox", "outbox"), ("Scheduled", "scheduled"), ("Sent Items", "sentitems"), ("Sync Issues", "syncissues") })
            Add("mailFolder", top, Folder(name), wellKnown);
        Add("mailFolder", top, Folder("Conversation Action Settings", hidden: true));
        string syncIssues = Find("mailFolder", "syncissues").Id;
        Add("mailFolder", syncIssues, Folder("Conflicts"), "conflicts");
        Add("mailFolder", syncIssues, Folder("Local Failures"), "localfailures");
        Add("mailFolder", syncIssues, Folder("Server Failures"), "serverfailures");
        Add("mailFolder", root, Folder("Finder", hidden: true), "searchfolders");
        Add("mailFolder", root, Folder("Deletions", hidden: true), "recoverableitemsdeletions");

        Add("contactFolder", top, new JsonObject { ["displayName"] = "Contacts" }, "contacts");
        string group = Add("calendarGroup", null, CalendarGroup("My Calendars")).Id;
        Add("calendar", group, Calendar("Calendar", isDefault: true));
        Add("todoList", null, new JsonObject { ["displayName"] = "Tasks", ["isOwner"] = true, ["isShared"] = false, ["wellknownListName"] = "defaultList" });
    }

    // Stores a copy of data with a new id first.
    public Item Add(string kind, string parent, JsonObject data, string wellKnown = null)
    {
        var stored = new JsonObject { ["id"] = Store.NewId() };
        foreach (var (key, value) in data)
            if (key != "id") stored[key] = value?.DeepClone();
        var item = new Item { Kind = kind, Parent = parent, WellKnown = wellKnown, Data = stored };
        Items.Add(item);
        return item;
    }

    // By id, or by well-known name ignoring case.
    public Item Find(string kind, string idOrName) => Items.FirstOrDefault(i => i.Kind == kind &&
        (i.Id == idOrName || string.Equals(i.WellKnown, idOrName, StringComparison.OrdinalIgnoreCase)));

    public IEnumerable<Item> Children(string kind, string parent) => Items.Where(i => i.Kind == kind && i.Parent == parent);

    public IEnumerable<Item> All(string kind) => Items.Where(i => i.Kind == kind);

    static JsonObject Folder(string name, bool hidden = false) => new() { ["displayName"] = name, ["isHidden"] = hidden };

    public static string ChangeKey() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));

    public static JsonObject CalendarGroup(string name) =>
        new() { ["name"] = name, ["classId"] = Guid.NewGuid().ToString(), ["changeKey"] = ChangeKey() };

    public JsonObject Calendar(string name, bool isDefault) => new()
    {
        ["name"] = name,
        ["color"] = "auto",
        ["hexColor"] = "",
        ["isDefaultCalendar"] = isDefault,
        ["changeKey"] = ChangeKey(),
        ["canShare"] = true,
        ["canViewPrivateItems"] = true,
        ["canEdit"] = true,
        ["isTallyingResponses"] = isDefault,
        ["isRemovable"] = !isDefault,
        ["defaultOnlineMeetingProvider"] = "teamsForBusiness",
        ["allowedOnlineMeetingProviders"] = new JsonArray("teamsForBusiness"),
        ["owner"] = new JsonObject
        {
            ["name"] = (string)User["displayName"],
            ["address"] = (string)User["mail"] ?? (string)User["userPrincipalName"],
        },
    };
}
