// Stand-in for Microsoft Graph (graph.microsoft.com), for tests on this machine: the calls the
// suite makes, under v1.0 and beta alike (paths ignore case). Users and groups come from
// tenant.json; each mailbox user's folders, calendars and lists start as Graph's defaults, and what
// clients post is stored as it came (plus an id) and listed back by GET on the same collection.
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

/// <summary>
/// Serves an in-memory imitation of Graph's directory, mail, contact, calendar and To Do endpoints
/// under both /v1.0 and /beta for the host graph.microsoft.com. Each route under /users/{u}/
/// resolves its user and parent items through In, which answers misses with Graph-shaped 404
/// errors, and the list routes go through Page. Attachment upload sessions live in a static
/// dictionary from createUploadSession until their last PUT slice.
/// </summary>
public static class Graph
{
    const string Base = "https://graph.microsoft.com";
    const int PageSize = 5;   // below any $top the suite asks for, so every long list comes in pages

    record Upload(Item Message, JsonObject Attachment, long Size, MemoryStream Bytes);
    static readonly Dictionary<string, Upload> uploads = new();

    public static void Map(WebApplication app)
    {
        foreach (var version in new[] { "/v1.0", "/beta" })
        {
            // No Authorization header is checked on any route here, unlike Graph, which answers
            // 401 when the access token is missing.
            var g = app.MapGroup(version).RequireHost("graph.microsoft.com");

            // Directory
            g.MapGet("/users", (HttpContext c) => Page(c, Store.Users.Select(UserJson)));
            g.MapGet("/users/{u}", (string u) => Store.FindUser(u) is { } user ? Ok(UserJson(user)) : NoUser(u));
            // Always gives UTC and en-US, unlike Graph, which returns the mailbox's own time zone
            // and language settings.
            g.MapGet("/users/{u}/mailboxSettings", (string u) => In(u, [], (mb, _) =>
                Ok(new JsonObject { ["timeZone"] = "UTC", ["language"] = new JsonObject { ["locale"] = "en-US", ["displayName"] = "English (United States)" } })));
            g.MapGet("/groups", (HttpContext c) => Page(c, Store.Groups));

            // Mail: /mailFolders is the children of msgfolderroot; well-known names stand for ids.
            MapFolders(g, "/users/{u}/mailFolders", "mailFolder", r => ["mailFolder", "msgfolderroot"]);
            g.MapGet("/users/{u}/mailFolders/{f}", (string u, string f) => In(u, ["mailFolder", f], (mb, folder) => Ok(FolderJson(mb, folder))));
            MapFolders(g, "/users/{u}/mailFolders/{f}/childFolders", "mailFolder", r => ["mailFolder", (string)r["f"]]);
            MapStored(g, "/users/{u}/mailFolders/{f}/messages", "message", r => ["mailFolder", (string)r["f"]]);
            g.MapGet("/users/{u}/mailFolders/{f}/messages/{m}/attachments", (HttpContext c, string u, string f, string m) =>
                In(u, ["mailFolder", f, "message", m], (mb, message) => Page(c, (message.Data["attachments"] as JsonArray ?? []).Where(a => a != null))));
            g.MapPost("/users/{u}/mailFolders/{f}/messages/{m}/attachments/createUploadSession", (string u, string f, string m, JsonObject body) =>
                In(u, ["mailFolder", f, "message", m], (mb, message) => CreateUploadSession(message, body)));

            // Contacts: /contactFolders is the children of the default folder "contacts".
            MapFolders(g, "/users/{u}/contactFolders", "contactFolder", r => ["contactFolder", "contacts"]);
            g.MapGet("/users/{u}/contactFolders/{f}", (string u, string f) => In(u, ["contactFolder", f], (mb, folder) => Ok(FolderJson(mb, folder))));
            MapFolders(g, "/users/{u}/contactFolders/{f}/childFolders", "contactFolder", r => ["contactFolder", (string)r["f"]]);
            MapStored(g, "/users/{u}/contactFolders/{f}/contacts", "contact", r => ["contactFolder", (string)r["f"]]);
            MapStored(g, "/users/{u}/contacts", "contact", r => ["contactFolder", "contacts"]);

            // Calendars: new calendars join the default group "My Calendars".
            g.MapGet("/users/{u}/calendars", (HttpContext c, string u) => In(u, [], (mb, _) => Page(c, mb.All("calendar").Select(i => i.Data))));
            g.MapPost("/users/{u}/calendars", (string u, JsonObject body) => In(u, [], (mb, _) =>
                Create(mb, "calendar", mb.All("calendarGroup").First().Id, "name", mb.Calendar("", isDefault: false), body, mb.All("calendar"))));
            MapStored(g, "/users/{u}/calendars/{c}/events", "event", r => ["calendar", (string)r["c"]]);
            MapStored(g, "/users/{u}/calendars/{c}/events/{e}/attachments", "eventAttachment", r => ["calendar", (string)r["c"], "event", (string)r["e"]]);
            g.MapGet("/users/{u}/calendarGroups", (HttpContext c, string u) => In(u, [], (mb, _) => Page(c, mb.All("calendarGroup").Select(i => i.Data))));
            g.MapPost("/users/{u}/calendarGroups", (string u, JsonObject body) => In(u, [], (mb, _) =>
                Create(mb, "calendarGroup", null, "name", Mailbox.CalendarGroup(""), body, mb.All("calendarGroup"))));

            // To Do
            g.MapGet("/users/{u}/todo/lists", (HttpContext c, string u) => In(u, [], (mb, _) => Page(c, mb.All("todoList").Select(i => i.Data))));
            // Gives the same pages as the plain list, with no @odata.deltaLink after the last
            // page, unlike Graph, whose delta responses end with one.
            g.MapGet("/users/{u}/todo/lists/delta()", (HttpContext c, string u) => In(u, [], (mb, _) => Page(c, mb.All("todoList").Select(i => i.Data))));
            g.MapPost("/users/{u}/todo/lists", (string u, JsonObject body) => In(u, [], (mb, _) =>
                Create(mb, "todoList", null, "displayName", new JsonObject { ["isOwner"] = true, ["isShared"] = false, ["wellknownListName"] = "none" }, body, siblings: null)));
            MapStored(g, "/users/{u}/todo/lists/{l}/tasks", "task", r => ["todoList", (string)r["l"]]);
            MapStored(g, "/users/{u}/todo/lists/{l}/tasks/{t}/attachments", "taskAttachment", r => ["todoList", (string)r["l"], "task", (string)r["t"]]);
        }

        // The upload URL handed out by createUploadSession; no token on it, as on Graph.
        app.MapPut("/uploadSessions/{s}", PutSlice).RequireHost("graph.microsoft.com");
    }

    // GET lists the folders under the one `parent` names (hidden ones only with
    // includeHiddenFolders=true); POST creates one there.
    static void MapFolders(RouteGroupBuilder g, string route, string kind, Func<RouteValueDictionary, string[]> parent)
    {
        g.MapGet(route, (HttpContext c, string u) => In(u, parent(c.Request.RouteValues), (mb, folder) =>
        {
            bool hidden = c.Request.Query["includeHiddenFolders"] == "true";
            return Page(c, mb.Children(kind, folder.Id).Where(f => hidden || !IsTrue(f.Data["isHidden"])).Select(f => FolderJson(mb, f)));
        }));
        g.MapPost(route, (HttpContext c, string u, JsonObject body) => In(u, parent(c.Request.RouteValues), (mb, folder) =>
            Create(mb, kind, folder.Id, "displayName", kind == "mailFolder" ? new JsonObject { ["isHidden"] = false } : new JsonObject(),
                body, mb.Children(kind, folder.Id), json: item => FolderJson(mb, item))));
    }

    // GET lists the items of `kind` stored under what `parent` names; POST stores the body as it came, plus an id.
    static void MapStored(RouteGroupBuilder g, string route, string kind, Func<RouteValueDictionary, string[]> parent)
    {
        g.MapGet(route, (HttpContext c, string u) => In(u, parent(c.Request.RouteValues), (mb, p) => Page(c, mb.Children(kind, p.Id).Select(i => i.Data))));
        // The reply is the posted body plus an id, while Graph also fills in server-set properties
        // such as createdDateTime and lastModifiedDateTime.
        g.MapPost(route, (HttpContext c, string u, JsonObject body) => In(u, parent(c.Request.RouteValues), (mb, p) => Ok(mb.Add(kind, p.Id, body).Data, 201)));
    }

    // Stores the body, with defaults for what it lacks, under parent; the name is required, and unique among
    // siblings when they are given.
    static IResult Create(Mailbox mb, string kind, string parent, string nameKey, JsonObject defaults, JsonObject body,
        IEnumerable<Item> siblings, Func<Item, JsonObject> json = null)
    {
        if (body[nameKey] is not JsonValue nameValue || !nameValue.TryGetValue(out string name) || name.Trim() == "")
            return Error(400, "ErrorInvalidRequest", $"The property '{nameKey}' is required.");
        if (siblings != null && siblings.Any(s => string.Equals((string)s.Data[nameKey], name, StringComparison.OrdinalIgnoreCase)))
            return Error(409, "ErrorFolderExists", "A folder with the specified name already exists.");
        var data = body.DeepClone().AsObject();
        foreach (var (key, value) in defaults)
            if (!data.ContainsKey(key)) data[key] = value?.DeepClone();
        var item = mb.Add(kind, parent, data);
        return Ok(json != null ? json(item) : item.Data, 201);
    }

    static JsonObject FolderJson(Mailbox mb, Item folder)
    {
        if (folder.Kind == "contactFolder")
            return new() { ["id"] = folder.Id, ["displayName"] = (string)folder.Data["displayName"], ["parentFolderId"] = folder.Parent };
        var messages = mb.Children("message", folder.Id).ToList();
        return new()
        {
            ["id"] = folder.Id,
            ["displayName"] = (string)folder.Data["displayName"],
            ["parentFolderId"] = folder.Parent,
            ["childFolderCount"] = mb.Children("mailFolder", folder.Id).Count(),
            ["unreadItemCount"] = messages.Count(m => !IsTrue(m.Data["isRead"])),
            ["totalItemCount"] = messages.Count,
            ["sizeInBytes"] = messages.Sum(m => (long)Encoding.UTF8.GetByteCount(m.Data.ToJsonString())),
            ["isHidden"] = IsTrue(folder.Data["isHidden"]),
        };
    }

    static JsonObject UserJson(JsonObject user)
    {
        var json = user.DeepClone().AsObject();
        json.Remove("mailbox");
        return json;
    }

    static IResult CreateUploadSession(Item message, JsonObject body)
    {
        var attachment = body.FirstOrDefault(p => p.Key.Equals("attachmentItem", StringComparison.OrdinalIgnoreCase)).Value as JsonObject;
        long size = 0;
        if (attachment == null || string.IsNullOrEmpty((string)attachment["name"]) ||
            attachment["size"] is not JsonValue sizeValue || !sizeValue.TryGetValue(out size) || size <= 0)
            return Error(400, "ErrorInvalidRequest", "attachmentItem needs a name and a size above 0.");
        string id = Store.NewId();
        uploads[id] = new Upload(message, attachment.DeepClone().AsObject(), size, new MemoryStream());
        return Ok(new JsonObject
        {
            ["uploadUrl"] = $"{Base}/uploadSessions/{id}",
            ["expirationDateTime"] = DateTime.UtcNow.AddDays(1).ToString("o"),
            ["nextExpectedRanges"] = new JsonArray("0-"),
        }, 201);
    }

    // Each PUT carries the next bytes, "Content-Range: bytes first-last/size"; the last one turns
    // the session into a file attachment on the message.
    static async Task<IResult> PutSlice(string s, HttpRequest request)
    {
        if (!uploads.TryGetValue(s, out var upload))
            return Error(404, "ErrorItemNotFound", "The upload session was not found or has ended.");
        var slice = new MemoryStream();
        await request.Body.CopyToAsync(slice);
        var range = Regex.Match(request.Headers.ContentRange.ToString(), @"^bytes (\d+)-(\d+)/(\d+)$");
        long have = upload.Bytes.Length;
        if (!range.Success || long.Parse(range.Groups[1].Value) != have || long.Parse(range.Groups[3].Value) != upload.Size ||
            long.Parse(range.Groups[2].Value) - have + 1 != slice.Length || have + slice.Length > upload.Size)
            return Error(416, "InvalidRange", $"Expected Content-Range 'bytes {have}-.../{upload.Size}' matching a body of that length.");
        slice.WriteTo(upload.Bytes);
        if (upload.Bytes.Length < upload.Size)
            return Ok(new JsonObject
            {
                ["expirationDateTime"] = DateTime.UtcNow.AddDays(1).ToString("o"),
                ["nextExpectedRanges"] = new JsonArray($"{upload.Bytes.Length}-"),
            });

        uploads.Remove(s);
        var meta = upload.Attachment;
        var data = upload.Message.Data;
        if (data["attachments"] is not JsonArray attachments) data["attachments"] = attachments = new JsonArray();
        attachments.Add(new JsonObject
        {
            ["@odata.type"] = "#microsoft.graph.fileAttachment",
            ["id"] = Store.NewId(),
            ["name"] = (string)meta["name"],
            ["contentType"] = (string)meta["contentType"] ?? "application/octet-stream",
            ["size"] = upload.Size,
            ["isInline"] = IsTrue(meta["isInline"]),
            ["contentId"] = (string)meta["contentId"],
            ["lastModifiedDateTime"] = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["contentBytes"] = Convert.ToBase64String(upload.Bytes.ToArray()),
        });
        data["hasAttachments"] = true;
        return Results.StatusCode(201);
    }

    // Resolves user u's mailbox, then each (kind, id-or-well-known-name) pair of path in turn, each
    // a child of the one before, and hands the last to `then`; 404 in Graph's shape on a miss.
    static IResult In(string u, string[] path, Func<Mailbox, Item, IResult> then)
    {
        var user = Store.FindUser(u);
        if (user == null) return NoUser(u);
        var mailbox = Store.MailboxOf(user);
        if (mailbox == null)
            return Error(404, "MailboxNotEnabledForRESTAPI", "The mailbox is either inactive, soft-deleted, or is hosted on-premise.");
        Item item = null;
        for (int i = 0; i < path.Length; i += 2)
        {
            var next = mailbox.Find(path[i], path[i + 1]);
            if (next == null || (item != null && next.Parent != item.Id))
                return Error(404, "ErrorItemNotFound", "The specified object was not found in the store.");
            item = next;
        }
        return then(mailbox, item);
    }

    // One page of at most PageSize (or $top, if smaller); the next page is an absolute
    // @odata.nextLink with the same query and $skiptoken set to the offset.
    static IResult Page(HttpContext c, IEnumerable<JsonNode> items)
    {
        var query = c.Request.Query;
        // $top is capped at PageSize, so $top=10 still gives pages of 5, unlike Graph, which
        // honors larger $top values up to its own limit for the resource.
        int size = Math.Min(int.TryParse(query["$top"], out int top) && top > 0 ? top : 10, PageSize);
        // The $skiptoken here is a plain item offset such as 5 or 10, while Graph's is an opaque
        // string.
        int skip = int.TryParse(query["$skiptoken"], out int s) && s > 0 ? s : 0;
        var all = items.ToList();
        var result = new JsonObject { ["value"] = new JsonArray(all.Skip(skip).Take(size).Select(n => n.DeepClone()).ToArray()) };
        if (skip + size < all.Count)
        {
            var parts = query.Where(q => q.Key != "$skiptoken").Select(q => q.Key + "=" + Uri.EscapeDataString(q.Value[0] ?? ""))
                .Append("$skiptoken=" + (skip + size));
            result["@odata.nextLink"] = Base + c.Request.Path.ToUriComponent() + "?" + string.Join("&", parts);
        }
        return Ok(result);
    }

    static bool IsTrue(JsonNode node) => node is JsonValue v && v.TryGetValue(out bool b) && b;

    static IResult Ok(JsonNode body, int status = 200) => Results.Json(body, statusCode: status);

    static IResult NoUser(string u) =>
        Error(404, "Request_ResourceNotFound", $"Resource '{u}' does not exist or one of its queried reference-property objects are not present.");

    public static JsonObject ErrorBody(string code, string message) =>
        new() { ["error"] = new JsonObject { ["code"] = code, ["message"] = message } };

    public static IResult Error(int status, string code, string message) => Results.Json(ErrorBody(code, message), statusCode: status);
}
