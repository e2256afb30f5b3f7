// Stand-in for the app's own web API (not served here): the in-memory store, loaded from the seed file.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public sealed class Store
{
    static readonly Dictionary<string, (string Key, string Table, string Fk)[]> Nested = new()
    {
        ["organizations"] = new[] { ("members", "members", "organization_id"), ("customers", "customers", "organization_id"), ("projects", "projects", "organization_id") },
        ["members"] = new[] { ("preferences", "preferences", "user_company_id") },
        ["projects"] = new[] { ("project_items", "project_items", "project_id"), ("labels", "labels", "project_id"), ("boards", "boards", "project_id") },
        ["boards"] = new[] { ("lists", "lists", "board_id") },
        ["lists"] = new[] { ("cards", "cards", "board_list_id") },
        ["cards"] = new[] { ("subtasks", "subtasks", "project_board_task_id"), ("checklists", "checklists", "project_board_task_id"), ("notes", "notes", "project_board_task_id"), ("attachments", "attachments", "project_board_task_id") },
        ["checklists"] = new[] { ("checklist_items", "checklist_items", "checklist_id") },
    };

    readonly Dictionary<string, List<JObject>> _tables = new();
    int _lastId;

    public Dictionary<string, JObject> Installations { get; } = new();
    public Dictionary<string, int> Tokens { get; } = new();
    public Dictionary<int, byte[]> Files { get; } = new();
    public event Action<string, string, JObject> Changed;

    public List<JObject> this[string table] => _tables.TryGetValue(table, out var list) ? list : _tables[table] = new List<JObject>();

    public JObject Get(string table, int? id) => id == null ? null : this[table].FirstOrDefault(e => (int)e["id"] == id);

    public JObject Add(string table, JObject e)
    {
        e["id"] = ++_lastId;
        e["version"] = 1;
        this[table].Add(e);
        Changed?.Invoke(table, "created", e);
        return e;
    }

    public void Touch(string table, JObject e)
    {
        e["version"] = ((int?)e["version"] ?? 0) + 1;
        Changed?.Invoke(table, "modified", e);
    }

    public void Delete(string table, JObject e)
    {
        this[table].Remove(e);
        if (table == "attachments")
            Files.Remove((int)e["id"]);
        foreach (var (_, child, fk) in Nested.GetValueOrDefault(table, Array.Empty<(string, string, string)>()))
            foreach (var c in this[child].Where(x => (int?)x[fk] == (int)e["id"]).ToList())
                Delete(child, c);
        Changed?.Invoke(table, "deleted", e);
    }

    public long UsedStorage(JObject org) =>
        ((long?)org["attachment_storage_information"]?["used_storage_space"] ?? 0) +
        this["attachments"].Where(a => (int)a["organization_id"] == (int)org["id"]).Sum(a => (long)a["file_size"]);

    public static JObject Parse(string json) =>
        string.IsNullOrWhiteSpace(json) ? null : JObject.Load(new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None });

    public static Store Load(string path)
    {
        var seed = Parse(File.ReadAllText(path));
        var store = new Store();
        foreach (JObject user in seed["users"])
            store.Take("users", user, 0);
        foreach (JObject org in seed["organizations"])
            store.Take("organizations", org, (int)org["id"]);
        store._lastId = Math.Max(999, store._tables.Values.SelectMany(t => t).Max(e => (int)e["id"]));
        return store;
    }

    void Take(string table, JObject e, int org)
    {
        if (table == "members")
            e["id"] = e["member_id"];
        if (table != "users")
            e["organization_id"] = org;
        e["version"] ??= 1;
        foreach (var (key, child, fk) in Nested.GetValueOrDefault(table, Array.Empty<(string, string, string)>()))
        {
            var items = e[key] is JArray a ? a.Children<JObject>().ToList() : e[key] is JObject o ? new List<JObject> { o } : new List<JObject>();
            e.Remove(key);
            foreach (var item in items)
            {
                item[fk] = e["id"];
                Take(child, item, org);
            }
        }
        this[table].Add(e);
    }
}
