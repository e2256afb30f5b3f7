// Stand-in for the app's own web API (not served here): the member's running timer and time entries, with their durations computed here.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public static class TimeEndpoints
{
    public static void Map(WebApplication app)
    {
        app.On("GET", "/timers", c => Api.Ok("timers", Timers(c).Select(t => Timer(c, t)).ToList()));
        app.On("POST", "/timers", StartTimer);
        app.On("DELETE", "/timers/{id:int}", c =>
        {
            if (Timers(c).FirstOrDefault(t => (int)t["id"] == c.Id) is not { } timer)
                return Api.NotFound();
            c.S.Delete("timers", timer);
            return Api.Ok();
        });
        app.On("POST", "/timers/create_timer_from_time_entry", c =>
        {
            var sent = c.Item("create_timer");
            if (c.Find("time_entries", int.TryParse((string)sent?["time_entry_id"], out var id) ? id : null) is not { } entry)
                return Api.NotFound();
            var timer = new JObject { ["member_id"] = c.MemberId };
            if (References(c, entry, timer) is { } error)
                return error;
            StopRunning(c);
            timer["time_start_local"] = Api.Local(Api.ParseDate((string)sent["client_date"]) ?? DateTime.Now);
            timer["time_start_utc"] = Api.UtcNow;
            return Api.Ok("timers", Timer(c, c.Add("timers", timer)));
        });

        app.On("GET", "/time_entries/get_fivedays_working_hours_from_timer", c =>
            Api.Ok("time_entries", c.All("time_entries")
                .Where(e => (int)e["member_id"] == c.MemberId && Api.Clock(e["working_date"])?.Date is { } d && d > DateTime.Today.AddDays(-5) && d <= DateTime.Today)
                .OrderByDescending(e => Api.Clock(e["working_date"])).ThenByDescending(e => (int)e["id"]).Select(c.V.Timed).ToList()));
        app.On("GET", "/time_entries/{id:int}", c => c.Find("time_entries", c.Id) is { } e ? Api.Ok("time_entries", c.V.Timed(e)) : Api.NotFound());
        app.On("POST", "/time_entries/filtered", c => c.Filtered("time_entries", c.All("time_entries").Select(c.V.Timed).ToList()));
        app.On("POST", "/time_entries", c =>
        {
            if (c.Body?["create_time_entry_from_timer"] != null)
            {
                var id = (int?)c.Item("create_time_entry_from_timer")?["timer_id"];
                if (Timers(c).FirstOrDefault(t => (int)t["id"] == id) is not { } timer)
                    return Api.NotFound();
                Stop(c, timer);
                return Api.Ok();
            }
            var entry = new JObject { ["member_id"] = c.MemberId, ["creation_date"] = Api.Now };
            if (Save(c, entry) is { } error)
                return error;
            c.Add("time_entries", entry);
            return Api.Ok();
        });
        app.On("PUT", "/time_entries/{id:int}", c =>
        {
            if (Editable(c) is not { } entry)
                return c.Find("time_entries", c.Id) == null ? Api.NotFound() : Api.Forbidden();
            if (Save(c, entry) is { } error)
                return error;
            c.S.Touch("time_entries", entry);
            return Api.Ok();
        });
        app.On("DELETE", "/time_entries/{id:int}", c =>
        {
            if (Editable(c) is not { } entry)
                return c.Find("time_entries", c.Id) == null ? Api.NotFound() : Api.Forbidden();
            c.S.Delete("time_entries", entry);
            return Api.Ok();
        });
    }

    static IEnumerable<JObject> Timers(Ctx c) => c.All("timers").Where(t => (int)t["member_id"] == c.MemberId);

    static JObject Timer(Ctx c, JObject timer)
    {
        var o = c.V.Timed(timer);
        o["TimeEntriesDuration"] = c.All("time_entries").Where(e => (int)e["member_id"] == c.MemberId && Api.Clock(e["working_date"])?.Date == DateTime.Today).Sum(e => (int?)e["minutes"] ?? 0);
        return o;
    }

    static JObject Editable(Ctx c) =>
        c.Find("time_entries", c.Id) is { } e && ((int)e["member_id"] == c.MemberId || Views.IsManager(c.Member)) ? e : null;

    static IResult StartTimer(Ctx c)
    {
        var sent = c.Item("timer");
        if (sent == null)
            return Api.Error(400, "timer", "The body has no timer.");
        var id = (int?)sent["id"] ?? 0;
        var timer = id == 0 ? new JObject { ["member_id"] = c.MemberId } : Timers(c).FirstOrDefault(t => (int)t["id"] == id);
        if (timer == null)
            return Api.NotFound();
        if (References(c, sent, timer) is { } error)
            return error;
        timer["time_start_local"] = Filters.IsNull(sent["time_start_local"]) ? Api.Now : sent["time_start_local"];
        timer["time_start_utc"] = Filters.IsNull(sent["time_start_utc"]) ? Api.UtcNow : sent["time_start_utc"];
        if (id == 0)
        {
            StopRunning(c);
            c.Add("timers", timer);
        }
        else
            c.S.Touch("timers", timer);
        return Api.Ok("timers", Timer(c, timer));
    }

    static void StopRunning(Ctx c)
    {
        foreach (var running in Timers(c).ToList())
            Stop(c, running);
    }

    static void Stop(Ctx c, JObject timer)
    {
        var start = DateTimeOffset.TryParse((string)timer["time_start_utc"], CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var utc) ? utc : DateTimeOffset.UtcNow;
        var minutes = Math.Max(0, (int)(DateTimeOffset.UtcNow - start).TotalMinutes);
        var local = Api.Clock(timer["time_start_local"]) ?? DateTime.Now.AddMinutes(-minutes);
        var entry = new JObject
        {
            ["member_id"] = timer["member_id"], ["project_id"] = timer["project_id"], ["project_service_id"] = timer["project_service_id"],
            ["project_board_id"] = timer["project_board_id"], ["project_board_task_id"] = timer["project_board_task_id"],
            ["minutes"] = minutes, ["start_time"] = Api.Local(local), ["end_time"] = Api.Local(local.AddMinutes(minutes)),
            ["working_date"] = Api.Local(local.Date), ["creation_date"] = Api.Now, ["note"] = null,
        };
        Bill(c, entry);
        c.S.Delete("timers", timer);
        c.Add("time_entries", entry);
    }

    static IResult Save(Ctx c, JObject entry)
    {
        var sent = c.Item("time_entries");
        if (sent == null)
            return Api.Error(400, "time_entries", "The body has no time entry.");
        if (References(c, sent, entry) is { } error)
            return error;
        foreach (var key in new[] { "minutes", "working_date", "note", "start_time", "end_time" })
            entry[key] = sent[key]?.DeepClone();
        if (Api.Clock(entry["working_date"]) is not { } day)
            return Api.Error(400, "working_date", "The working date is required.");
        entry["working_date"] = Api.Local(day.Date);
        if ((int?)c.Org["time_tracking_type"] == 1 && Api.Clock(entry["start_time"]) is { } from && Api.Clock(entry["end_time"]) is { } to)
            entry["minutes"] = (int)(to - from).TotalMinutes;
        if (((int?)entry["minutes"] ?? 0) <= 0)
            return Api.Error(400, "minutes", "The duration must be above zero.");
        Bill(c, entry);
        return null;
    }

    static void Bill(Ctx c, JObject entry)
    {
        var minutes = (int?)entry["minutes"] ?? 0;
        var billable = ((int?)c.S.Get("projects", (int)entry["project_id"])?["billing_method"] ?? 0) != 0 ? minutes : 0;
        var step = (int?)c.Org["time_rounding_minutes"] ?? 0;
        var diff = step > 0 ? billable % step : 0;
        if (diff > 0)
            billable += (int?)c.Org["time_rounding"] switch { 1 => (diff >= step / 2 ? step : 0) - diff, 2 => step - diff, _ => 0 };
        entry["billable_minutes"] = Math.Min(billable, 9999999);
    }

    static IResult References(Ctx c, JObject sent, JObject target)
    {
        JObject Pick(string table, string key) => (int?)sent[key] is int id && id != 0 ? c.Find(table, id) ?? new JObject() : null;
        var project = Pick("projects", "project_id");
        var service = Pick("project_items", "project_service_id");
        var board = Pick("boards", "project_board_id");
        var card = Pick("cards", "project_board_task_id");
        if (card?["id"] != null)
            board ??= c.S.Get("boards", (int)c.S.Get("lists", (int)card["board_list_id"])["board_id"]);
        if (project?["id"] == null)
            return Api.Error(400, "project_id", "A project of this organization is required.");
        if (service == null && ((bool?)c.Org["is_service_required"] ?? false))
            return Api.Error(400, "project_service_id", "This organization requires a service.");
        if (service != null && (int?)service["project_id"] != (int)project["id"] || board != null && (int?)board["project_id"] != (int)project["id"])
            return Api.Error(400, "project_service_id", "The service or board is not one of the project's.");
        if (card != null && (card["id"] == null || (int)c.S.Get("lists", (int)card["board_list_id"])["board_id"] != (int)board["id"]))
            return Api.Error(400, "project_board_task_id", "The card is not on the board.");
        target["project_id"] = project["id"];
        target["project_service_id"] = service?["id"];
        target["project_board_id"] = board?["id"];
        target["project_board_task_id"] = card?["id"];
        return null;
    }
}
