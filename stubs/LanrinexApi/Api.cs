// Stand-in for the app's own web API (not served here): the request context, answers in the app's shapes and route helpers.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public sealed class Ctx(Store store, HttpContext http)
{
    public Store S { get; } = store;
    public HttpContext H { get; } = http;
    public JObject User { get; set; }
    public JObject Member { get; set; }
    public JObject Body { get; set; }
    public IFormCollection Form { get; set; }
    public Views V => new(S, Member, $"{H.Request.Scheme}://{H.Request.Host}/");
    public int MemberId => (int)Member["id"];
    public int OrgId => (int)Member["organization_id"];
    public JObject Org => S.Get("organizations", OrgId);
    public int Id => int.Parse((string)H.Request.RouteValues["id"], CultureInfo.InvariantCulture);
    public string Query(string key) => H.Request.Query[key];

    public bool Includes(string name) =>
        $"{Query("include")},{Query("includes")}".Split(',').Contains(name, StringComparer.OrdinalIgnoreCase);

    public JObject Item(string key) => Body?[key] is JArray a ? a.First as JObject : Body?[key] as JObject;

    public string Action(string tag) => (string)(Body?[tag] as JArray)?.First?["key"];

    public JObject Find(string table, int? id)
    {
        var e = S.Get(table, id);
        return e != null && (int?)e["organization_id"] == OrgId ? e : null;
    }

    public IEnumerable<JObject> All(string table) => S[table].Where(e => (int?)e["organization_id"] == OrgId);

    public JObject Add(string table, JObject e)
    {
        e["organization_id"] = OrgId;
        return S.Add(table, e);
    }

    public IEnumerable<T> Page<T>(IEnumerable<T> items)
    {
        if (!int.TryParse(Query("limit"), out var limit))
            return items;
        var page = int.TryParse(Query("page"), out var p) && p > 0 ? p : 1;
        return items.Skip((page - 1) * limit).Take(limit);
    }

    public IResult Filtered(string root, IEnumerable<JObject> docs, Dictionary<string, string> map = null) =>
        Api.Ok(root, Page(Filters.Apply(Body, docs, map)));
}

public static class Api
{
    public static string Now => Local(DateTime.Now);
    public static string UtcNow => DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);

    public static IResult Json(int status, object body) =>
        Results.Content(JsonConvert.SerializeObject(body), "application/json", null, status);

    public static IResult Ok() => Json(200, new JObject());
    public static IResult Ok(string root, IEnumerable<JObject> items) => Json(200, new JObject { [root] = new JArray(items) });
    public static IResult Ok(string root, JObject item) => Ok(root, new[] { item });
    public static IResult NotFound() => Error(404, "not_found", "The item was not found.");
    public static IResult Forbidden() => Error(403, "forbidden", "This member may not do this.");

    public static IResult Error(int status, string code, string text) =>
        Json(status, new JObject { ["messages"] = new JObject { ["infos"] = new JArray(), ["errors"] = new JArray(new JObject { ["type"] = 2, ["code"] = code, ["field"] = null, ["text"] = text }) } });

    public static DateTime? ParseDate(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return null;
        foreach (var culture in new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture })
            if (DateTime.TryParse(value, culture, DateTimeStyles.None, out var d))
                return d;
        return null;
    }

    public static DateTime? Clock(JToken t) =>
        !Filters.IsNull(t) && DateTimeOffset.TryParse((string)t, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d) ? d.DateTime : null;

    public static string Local(DateTime d) => d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

    public static void On(this WebApplication app, string method, string pattern, Func<Ctx, IResult> handler) =>
        app.MapMethods(pattern, new[] { method }, (RequestDelegate)(h => handler((Ctx)h.Items[nameof(Ctx)]).ExecuteAsync(h)));
}
