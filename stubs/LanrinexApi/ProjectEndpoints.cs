// Stand-in for the app's own web API (not served here): projects, their members and items, and customers.
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public static class ProjectEndpoints
{
    static readonly Dictionary<string, string> ProjectMap = Filters.Map("Customer.name", "customer_name", "boards.id", "project_boards.id");

    public static void Map(WebApplication app)
    {
        app.On("POST", "/projects/GetProjectsByMember/{id:int}", c =>
            c.Find("members", c.Id) == null ? Api.NotFound()
            : c.Filtered("projects", c.All("projects").Where(p => Views.Ids(p, "member_ids").Contains(c.Id)).Select(p => c.V.Project(p, c.Includes("boards"))).ToList(), ProjectMap));
        app.On("POST", "/projects/{id:int}/project_services/filtered", c =>
            c.Find("projects", c.Id) == null ? Api.NotFound()
            : c.Filtered("project_services", c.All("project_items").Where(i => (int)i["project_id"] == c.Id).ToList(), Filters.Map("Item.code", "code")));
        app.On("POST", "/customers/filtered", c => c.Filtered("customers", c.All("customers").ToList()));
        app.On("POST", "/projects/filtered", c => c.Filtered("projects", c.All("projects").Select(p => c.V.Project(p, c.Includes("boards"))).ToList(), ProjectMap));
        app.On("GET", "/projects/{id:int}", c => c.Find("projects", c.Id) is { } p ? Api.Ok("projects", c.V.Project(p, c.Includes("boards"))) : Api.NotFound());
        app.On("POST", "/projects", c => Views.IsManager(c.Member)
            ? Save(c, new JObject { ["display_color"] = "#607d8b", ["billing_method"] = 0, ["status"] = 0, ["member_ids"] = new JArray(c.MemberId) })
            : Api.Forbidden());
        app.On("PUT", "/projects/{id:int}", c => c.Find("projects", c.Id) is not { } p ? Api.NotFound() : Views.IsManager(c.Member) ? Save(c, p) : Api.Forbidden());
        app.On("DELETE", "/projects/{id:int}", c =>
        {
            if (c.Find("projects", c.Id) is not { } p)
                return Api.NotFound();
            if (!Views.IsManager(c.Member))
                return Api.Forbidden();
            c.S.Delete("projects", p);
            return Api.Ok();
        });
        app.On("GET", "/projects/{id:int}/assignable_members", c =>
        {
            if (c.Find("projects", c.Id) is not { } p)
                return Api.NotFound();
            return Api.Ok("members", c.All("members").Select(m =>
            {
                var o = c.V.Member((int)m["id"]);
                o["is_assigned"] = Views.Ids(p, "member_ids").Contains((int)m["id"]);
                o["project_status"] = ((int?)m["status"] ?? 0) == 0 ? 1 : 0;
                return o;
            }).ToList());
        });
        app.On("PUT", "/projects/{id:int}/project_members", c =>
        {
            if (c.Find("projects", c.Id) is not { } p)
                return Api.NotFound();
            if (!Views.IsManager(c.Member))
                return Api.Forbidden();
            var sent = c.Item("projects");
            if (c.Find("members", (int?)sent?["member_id"]) is not { } m)
                return Api.Error(400, "member_id", "The member is not in this organization.");
            if (BoardEndpoints.Toggle(p, "member_ids", (int)m["id"], (bool?)sent["assign"] ?? false))
                c.S.Touch("projects", p);
            return Api.Ok();
        });
    }

    static IResult Save(Ctx c, JObject project)
    {
        var sent = c.Item("projects");
        var name = ((string)sent?["name"])?.Trim();
        if (string.IsNullOrEmpty(name))
            return Api.Error(400, "name", "The project name is required.");
        var customerId = (int?)sent["customer_id"];
        if (c.Find("customers", customerId) == null)
            return Api.Error(400, "customer_id", "A customer of this organization is required.");
        project["name"] = name;
        project["description"] = sent["description"];
        project["customer_id"] = customerId;
        if (project["id"] == null)
            c.Add("projects", project);
        else
            c.S.Touch("projects", project);
        return Api.Ok();
    }
}
