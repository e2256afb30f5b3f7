// Stand-in for the app's own web API (not served here): filter_rules (AND), filter_rules_or (OR) and sorting_rules over JSON documents.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public static class Filters
{
    static readonly Comparer<JToken> Order = Comparer<JToken>.Create(Compare);

    public static Dictionary<string, string> Map(params string[] pairs) =>
        Enumerable.Range(0, pairs.Length / 2).ToDictionary(i => pairs[2 * i], i => pairs[2 * i + 1], StringComparer.OrdinalIgnoreCase);

    public static IEnumerable<JObject> Apply(JObject query, IEnumerable<JObject> docs, Dictionary<string, string> map = null)
    {
        var and = Rules(query, "filter_rules");
        var or = Rules(query, "filter_rules_or");
        var result = docs.Where(d => and.All(r => Match(d, r, map)) && (or.Count == 0 || or.Any(r => Match(d, r, map))));
        IOrderedEnumerable<JObject> sorted = null;
        foreach (var rule in Rules(query, "sorting_rules"))
        {
            var path = PathOf(rule, map);
            var desc = string.Equals((string)rule["direction"], "desc", StringComparison.OrdinalIgnoreCase);
            Func<JObject, JToken> key = d => Tokens(d, path).FirstOrDefault();
            sorted = sorted == null
                ? (desc ? result.OrderByDescending(key, Order) : result.OrderBy(key, Order))
                : (desc ? sorted.ThenByDescending(key, Order) : sorted.ThenBy(key, Order));
        }
        return sorted ?? result;
    }

    static List<JObject> Rules(JObject query, string key) => (query?[key] as JArray)?.Children<JObject>().ToList() ?? new List<JObject>();

    static string PathOf(JObject rule, Dictionary<string, string> map)
    {
        var property = (string)rule["property"];
        var key = rule["entity"] == null ? property : $"{rule["entity"]}.{property}";
        return map != null && map.TryGetValue(key, out var path) ? path : property;
    }

    static IEnumerable<JToken> Tokens(JToken doc, string path)
    {
        IEnumerable<JToken> current = new[] { doc };
        foreach (var segment in path.Split('.'))
            current = Flatten(current).OfType<JObject>().Select(o => o.GetValue(segment, StringComparison.OrdinalIgnoreCase)).Where(t => t != null).ToList();
        return Flatten(current);
    }

    static IEnumerable<JToken> Flatten(IEnumerable<JToken> tokens) => tokens.SelectMany(t => t is JArray a ? a.Children() : Enumerable.Repeat(t, 1));

    static bool Match(JObject doc, JObject rule, Dictionary<string, string> map)
    {
        var value = rule["value"];
        var tokens = Tokens(doc, PathOf(rule, map)).DefaultIfEmpty(null).ToList();
        return ((string)rule["operator"] ?? "eq").ToLowerInvariant() switch
        {
            "neq" => tokens.All(t => Compare(t, value) != 0),
            "lt" => tokens.Any(t => !IsNull(t) && Compare(t, value) < 0),
            "ct" => tokens.Any(t => !IsNull(t) && Text(t).Contains(Text(value) ?? "", StringComparison.OrdinalIgnoreCase)),
            _ => tokens.Any(t => Compare(t, value) == 0),
        };
    }

    public static bool IsNull(JToken t) => t == null || t.Type == JTokenType.Null || (t.Type == JTokenType.String && string.IsNullOrEmpty((string)t));

    static string Text(JToken t) => IsNull(t) ? null : t.Type == JTokenType.Boolean ? ((bool)t ? "true" : "false") : t.ToString();

    static int Compare(JToken a, JToken b)
    {
        if (IsNull(a) || IsNull(b))
            return IsNull(a) == IsNull(b) ? 0 : IsNull(a) ? -1 : 1;
        string x = Text(a), y = Text(b);
        var inv = CultureInfo.InvariantCulture;
        if (decimal.TryParse(x, NumberStyles.Float, inv, out var m) && decimal.TryParse(y, NumberStyles.Float, inv, out var n))
            return m.CompareTo(n);
        if (DateTimeOffset.TryParse(x, inv, DateTimeStyles.AssumeLocal, out var d) && DateTimeOffset.TryParse(y, inv, DateTimeStyles.AssumeLocal, out var e))
            return d.CompareTo(e);
        return string.Compare(x, y, StringComparison.OrdinalIgnoreCase);
    }
}
