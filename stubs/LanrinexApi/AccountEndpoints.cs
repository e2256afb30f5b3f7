// Stand-in for the app's own web API (not served here): token, profile, organizations, subscription, preferences and push installations.
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public static class AccountEndpoints
{
    public static void Map(WebApplication app)
    {
        app.On("POST", "/Token", Token);
        app.On("GET", "/userprofiles", c => Api.Ok("userprofiles", c.V.Profile(c.User)));
        app.On("GET", "/userprofiles/userprofile_language", c => Api.Ok("userprofiles", c.V.Profile(c.User)));
        app.On("GET", "/organizations", c => Api.Ok("organizations", c.Page(Memberships(c).OrderBy(m => (string)c.S.Get("organizations", (int)m["organization_id"])["name"]).Select(c.V.Company))));
        app.On("GET", "/organizations/{id:int}", c => Memberships(c).FirstOrDefault(m => (int)m["organization_id"] == c.Id) is { } m ? Api.Ok("organizations", c.V.Company(m)) : Api.NotFound());
        app.On("POST", "/subscriptions", FreeSubscription);
        app.On("GET", "/users/{id:int}/preferences", c => OwnMember(c, c.Id) is { } m ? Api.Ok("user_company_preference", Preference(c, m)) : Api.NotFound());
        app.On("POST", "/users/{id:int}/preferences", SavePreference);
        app.On("PUT", "/notification_hub/installations", c =>
        {
            var id = (string)c.Body?["installationId"];
            if (string.IsNullOrEmpty(id))
                return Api.Error(400, "installationId", "The installation has no installationId.");
            c.Body["user_id"] = c.User["id"];
            c.S.Installations[id] = c.Body;
            return Api.Ok();
        });
        app.On("DELETE", "/notification_hub/installations/{installationId}", c =>
            c.S.Installations.Remove((string)c.H.Request.RouteValues["installationId"]) ? Api.Ok() : Api.NotFound());
    }

    static IResult Token(Ctx c)
    {
        string Field(string key) => c.Form?[key];
        if (Field("grant_type") != "password")
            return Api.Json(400, new JObject { ["error"] = "unsupported_grant_type", ["error_description"] = "Only grant_type=password is supported." });
        var idToken = Field("id_token");
        var user = string.IsNullOrEmpty(idToken)
            ? c.S["users"].FirstOrDefault(u => string.Equals((string)u["userName"], Field("username"), StringComparison.OrdinalIgnoreCase) && (string)u["password"] == Field("password"))
            : c.S["users"].FirstOrDefault(u => (string)u["google_id_token"] == idToken);
        if (user == null)
            return Api.Json(400, new JObject { ["error"] = "invalid_grant", ["error_description"] = string.IsNullOrEmpty(idToken) ? "The user name or password is incorrect." : "The Google account is not linked to a user." });
        var token = Guid.NewGuid().ToString("N");
        c.S.Tokens[token] = (int)user["id"];
        return Api.Json(200, new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 1209599, ["userName"] = user["userName"] });
    }

    static IEnumerable<JObject> Memberships(Ctx c) => c.S["members"].Where(m => (int)m["user_id"] == (int)c.User["id"]);

    static JObject OwnMember(Ctx c, int memberId) => Memberships(c).FirstOrDefault(m => (int)m["id"] == memberId);

    static JObject Preference(Ctx c, JObject member) =>
        c.S["preferences"].FirstOrDefault(p => (int)p["user_company_id"] == (int)member["id"])
        ?? c.S.Add("preferences", new JObject { ["organization_id"] = member["organization_id"], ["user_company_id"] = member["id"], ["theme"] = null, ["workspace_view_display_type"] = 0, ["is_push_notification_active"] = true });

    static IResult SavePreference(Ctx c)
    {
        var sent = c.Item("user_company_preference");
        if (sent == null)
            return Api.Error(400, "user_company_preference", "The body has no user_company_preference.");
        var pref = c.S.Get("preferences", c.Id);
        var member = OwnMember(c, pref != null ? (int)pref["user_company_id"] : (int?)sent["user_company_id"] ?? 0);
        if (member == null)
            return Api.NotFound();
        pref ??= Preference(c, member);
        foreach (var key in new[] { "theme", "workspace_view_display_type", "is_push_notification_active" })
            if (sent[key] != null)
                pref[key] = sent[key].DeepClone();
        c.S.Touch("preferences", pref);
        return Api.Ok();
    }

    static IResult FreeSubscription(Ctx c)
    {
        var orgId = (int?)c.Item("create_free_subscription")?["company_id"];
        var member = Memberships(c).FirstOrDefault(m => (int)m["organization_id"] == orgId);
        if (member == null)
            return Api.NotFound();
        if (!Views.IsAdmin(member))
            return Api.Forbidden();
        var org = c.S.Get("organizations", orgId);
        var sub = (JObject)org["subscription_information"];
        sub["subscription_plan"] = 6;
        sub["is_free"] = true;
        sub["is_trial"] = false;
        sub["expiration_processed"] = false;
        sub["reminder_processed"] = false;
        sub["period"] = 3;
        sub["start_date"] = Api.Now;
        sub["end_date"] = Api.Local(DateTime.Now.AddYears(1));
        org["status"] = 0;
        c.S.Touch("organizations", org);
        return Api.Ok();
    }
}
