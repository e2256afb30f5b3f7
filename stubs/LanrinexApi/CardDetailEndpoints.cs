// Stand-in for the app's own web API (not served here): a card's subtasks, checklists and their items, notes and attachments.
using Microsoft.AspNetCore.StaticFiles;
using Newtonsoft.Json.Linq;

namespace LanrinexApi;

public static class CardDetailEndpoints
{
    public static void Map(WebApplication app)
    {
        app.On("POST", "/subtasks/filtered", c => c.Filtered("sub_tasks", c.All("subtasks").Select(c.V.Subtask).ToList()));
        app.On("POST", "/subtasks", c => Create(c, "subtasks", "sub_tasks", "project_board_task_id", "cards", "description", (o, s) =>
        {
            o["raw_description"] = s["raw_description"];
            o["status"] = 0;
            o["member_id"] = null;
        }, c.V.Subtask));
        app.On("PUT", "/subtasks/{id:int}", c => Edit(c, "subtasks", "sub_tasks", c.V.Subtask, (s, sent) =>
        {
            switch (c.Action("sub_task_actions"))
            {
                case "sub_task_action_edit_status" when (int?)sent["status"] is >= 0 and <= 3:
                    s["status"] = sent["status"];
                    return null;
                case "sub_task_action_edit_description" when !string.IsNullOrWhiteSpace((string)sent["description"]):
                    s["description"] = sent["description"];
                    s["raw_description"] = sent["raw_description"];
                    return null;
                case "sub_task_action_manage_member" when c.Find("members", (int?)sent["member_id"]) != null:
                    if ((bool?)sent["assign"] ?? false)
                        s["member_id"] = sent["member_id"];
                    else if ((int?)s["member_id"] == (int?)sent["member_id"])
                        s["member_id"] = null;
                    return null;
                default:
                    return Api.Error(400, "action", "Unknown subtask action or value.");
            }
        }));
        app.On("DELETE", "/subtasks/{id:int}", c => Delete(c, "subtasks"));
        app.On("GET", "/subtasks/{id:int}/subtask_member", c =>
            c.Find("subtasks", c.Id) is { } s ? Api.Ok("members", c.V.Member((int?)s["member_id"]) is { } m ? new[] { m } : Array.Empty<JObject>()) : Api.NotFound());

        app.On("POST", "/checklists/filtered", c => c.Filtered("checklist", c.All("checklists").OrderBy(l => (int?)l["order"]).Select(c.V.Checklist).ToList()));
        app.On("GET", "/checklists/{id:int}", c => c.Find("checklists", c.Id) is { } l ? Api.Ok("checklist", c.V.Checklist(l)) : Api.NotFound());
        app.On("POST", "/checklists", c => Create(c, "checklists", "checklists", "project_board_task_id", "cards", "title", (o, _) => o["order"] = Next(c, "checklists", "project_board_task_id", o), c.V.Checklist, "checklist"));
        app.On("PUT", "/checklists/{id:int}", c => Edit(c, "checklists", "checklists", c.V.Checklist, (l, sent) =>
            c.Action("checklist_actions") == "checklist_action_edit_description" ? Text(l, sent, "title") : Api.Error(400, "action", "Unknown checklist action."), "checklist"));
        app.On("DELETE", "/checklists/{id:int}", c => Delete(c, "checklists"));

        app.On("POST", "/checklist_items", c => Create(c, "checklist_items", "checklist_items", "checklist_id", "checklists", "title", (o, _) =>
        {
            o["order"] = Next(c, "checklist_items", "checklist_id", o);
            o["is_completed"] = false;
        }, o => (JObject)o.DeepClone(), "checklist_item"));
        app.On("PUT", "/checklist_items/{id:int}", c => Edit(c, "checklist_items", "checklist_items", o => (JObject)o.DeepClone(), (i, sent) =>
            c.Action("checklist_item_actions") switch
            {
                "checklist_item_action_edit_description" => Text(i, sent, "title"),
                "checklist_item_action_edit_status" when sent["is_completed"]?.Type == JTokenType.Boolean => Set(i, "is_completed", sent["is_completed"]),
                _ => Api.Error(400, "action", "Unknown checklist item action or value."),
            }, "checklist_item"));
        app.On("DELETE", "/checklist_items/{id:int}", c => Delete(c, "checklist_items"));

        app.On("POST", "/card_notes/filtered", c => c.Filtered("card_note", c.All("notes").OrderBy(n => (int)n["id"]).Select(c.V.Note).ToList(), Filters.Map("id", "project_board_task_id")));
        app.On("GET", "/card_notes/{id:int}", c => c.Find("notes", c.Id) is { } n ? Api.Ok("card_note", c.V.Note(n)) : Api.NotFound());
        app.On("POST", "/card_notes", c => Create(c, "notes", "card_notes", "project_board_task_id", "cards", "content", (o, s) =>
        {
            o["raw_content"] = s["raw_content"];
            o["user_company_id"] = c.MemberId;
            o["creation_date"] = Api.UtcNow;
        }, c.V.Note, "card_note"));
        app.On("PUT", "/card_notes/{id:int}", c => Edit(c, "notes", "card_notes", c.V.Note, (n, sent) =>
            (int)n["user_company_id"] != c.MemberId ? Api.Forbidden()
            : c.Action("card_note_actions") != "card_note_action_edit_note" ? Api.Error(400, "action", "Unknown note action.")
            : Text(n, sent, "content") ?? Set(n, "raw_content", sent["raw_content"]), "card_note"));
        app.On("DELETE", "/card_notes/{id:int}", c =>
            c.Find("notes", c.Id) is { } n && (int)n["user_company_id"] != c.MemberId && !Views.IsAdmin(c.Member) ? Api.Forbidden() : Delete(c, "notes"));

        app.On("POST", "/task_attachments/filtered", c => c.Filtered("attachment", c.All("attachments").Select(c.V.Attachment).ToList(), Filters.Map("ProjectBoardCardId", "project_board_task_id")));
        app.On("GET", "/task_attachments/{id:int}", c => c.Find("attachments", c.Id) is { } a ? Api.Ok("attachment", c.V.Attachment(a)) : Api.NotFound());
        app.On("POST", "/task_attachments/{id:int}", Upload);
        app.On("PUT", "/task_attachments/{id:int}", c => Edit(c, "attachments", "task_attachments", c.V.Attachment, (a, sent) =>
            c.Action("task_attachment_actions") == "task_attachment_action_edit_display_name" ? Text(a, sent, "display_name") : Api.Error(400, "action", "Unknown attachment action."), "attachment"));
        app.On("DELETE", "/task_attachments/{id:int}", c => Delete(c, "attachments"));
        app.On("GET", "/files/{id:int}/{name}", c =>
            c.S.Files.TryGetValue(c.Id, out var bytes) ? Results.Bytes(bytes, (string)c.S.Get("attachments", c.Id)["file_type"]) : Api.NotFound());
    }

    static IResult Create(Ctx c, string table, string key, string parentKey, string parentTable, string textKey, Action<JObject, JObject> fill, Func<JObject, JObject> view, string root = null)
    {
        var sent = c.Item(key);
        if (c.Find(parentTable, (int?)sent?[parentKey]) == null)
            return Api.Error(400, parentKey, "The parent item is not in this organization.");
        var text = ((string)sent[textKey])?.Trim();
        if (string.IsNullOrEmpty(text))
            return Api.Error(400, textKey, "The text is required.");
        var e = new JObject { [parentKey] = sent[parentKey], [textKey] = text };
        fill(e, sent);
        return Api.Ok(root ?? key, view(c.Add(table, e)));
    }

    static IResult Edit(Ctx c, string table, string key, Func<JObject, JObject> view, Func<JObject, JObject, IResult> change, string root = null)
    {
        if (c.Find(table, c.Id) is not { } e)
            return Api.NotFound();
        if (change(e, c.Item(key) ?? new JObject()) is { } error)
            return error;
        c.S.Touch(table, e);
        return Api.Ok(root ?? key, view(e));
    }

    static IResult Delete(Ctx c, string table)
    {
        if (c.Find(table, c.Id) is not { } e)
            return Api.NotFound();
        c.S.Delete(table, e);
        return Api.Ok();
    }

    static int Next(Ctx c, string table, string parentKey, JObject e) =>
        c.All(table).Where(x => (int?)x[parentKey] == (int)e[parentKey]).Max(x => (int?)x["order"]) + 1 ?? 1;

    static IResult Text(JObject e, JObject sent, string key) =>
        string.IsNullOrWhiteSpace((string)sent[key]) ? Api.Error(400, key, "The text is required.") : Set(e, key, ((string)sent[key]).Trim());

    static IResult Set(JObject e, string key, JToken value)
    {
        e[key] = value?.DeepClone();
        return null;
    }

    static IResult Upload(Ctx c)
    {
        if (c.Find("cards", c.Id) is not { } card)
            return Api.NotFound();
        var file = c.Form?.Files.GetFile("File");
        if (file == null)
            return Api.Error(400, "File", "The upload has no File part.");
        var org = c.Org;
        var storage = org["attachment_storage_information"];
        if (file.Length > ((long?)storage["maximum_file_size"] ?? long.MaxValue))
            return Api.Error(400, "File", "The file is larger than this organization allows.");
        if (!((bool?)storage["is_storage_unlimited"] ?? false) && c.S.UsedStorage(org) + file.Length > ((long?)storage["maximum_storage_space"] ?? 0))
            return Api.Error(400, "File", "The organization's storage space is full.");
        var name = Path.GetFileName(file.FileName.Replace('\\', '/'));
        var bytes = new MemoryStream();
        file.CopyTo(bytes);
        var attachment = c.Add("attachments", new JObject
        {
            ["project_board_task_id"] = card["id"], ["file_name"] = name, ["display_name"] = name, ["file_size"] = bytes.Length,
            ["file_type"] = new FileExtensionContentTypeProvider().TryGetContentType(name, out var type) ? type : "application/octet-stream",
            ["upload_date"] = Api.Now, ["member_id"] = c.MemberId, ["visible_to_customer"] = false, ["is_cover"] = false, ["company"] = null,
        });
        c.S.Files[(int)attachment["id"]] = bytes.ToArray();
        return Api.Ok();
    }
}
