/*
 * Handles card notes through the card_notes endpoints: a filtered POST for listing, a GET by id, a
 * POST to create, a PUT with an action payload to edit, and a DELETE. Each call uses a fresh
 * WebRequestHelper and passes a note-specific fallback error message into LanrinexResponse.
 * Single-note results go through GetNote, which builds a list response under the "card_note" key
 * and keeps only its first element.
 */
using System;
using Newtonsoft.Json.Linq;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Lanrinex.Services
{
    public class NoteService : INoteService
    {
        public async Task<LanrinexResponse<List<Note>>> GetNotes(int cardId)
        {
            var webRequestHelper = new WebRequestHelper();

            // The filter compares property "id" with the card id sent as a JSON string, so cardId
            // 7 gives value "7".
            JArray filter = new JArray { JObject.Parse("{property: \"id\", operator: \"eq\",value:\"" + cardId.ToString() + "\"}") };

            JObject json = new JObject() {
                { "filter_rules", filter }
            };

            var response = await webRequestHelper.SendRequest(HttpMethod.Post, "card_notes/filtered", json.ToString());

            return new LanrinexResponse<List<Note>>(response, "card_note", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Note)));
        }

        public async Task<LanrinexResponse<Note>> Get(int noteId)
        {
            var webRequestHelper = new WebRequestHelper();

            var response = await webRequestHelper.SendRequest(HttpMethod.Get, $"card_notes/{noteId}");

            return GetNote(response);
        }

        public async Task<LanrinexResponse<Note>> Create(int cardId, string content, string rawContent)
        {
            // The body wraps one note in a card_notes array and ties it to the card through
            // project_board_task_id.
            JArray resources = new JArray(new JObject() { { "project_board_task_id", cardId }, { "content", content }, { "raw_content", rawContent } });
            JObject json = new JObject() { { "card_notes", resources } };

            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Post, $"card_notes", json.ToString());

            return GetNote(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Add_Message, AppStrings.Label_Module_Note)));
        }

        public async Task<LanrinexResponse<bool>> Delete(int noteId)
        {
            // An id of 0 returns a parameterless LanrinexResponse<bool> at once, and no request is
            // sent.
            if (noteId == 0)
            {
                return new LanrinexResponse<bool>();
            }
            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Delete, $"card_notes/{noteId}");

            // Uses the constructor overload without a key, unlike the list and single-note calls.
            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Note)));
        }

        public async Task<LanrinexResponse<Note>> Edit(int cardId, int noteId, string content, string rawContent)
        {
            JObject resource = new JObject() { { "content", content }, { "raw_content", rawContent }, { "project_board_task_id", cardId } };

            // GetActionPayload builds the PUT body from the action group name, the action name,
            // the collection name and the resource. The card id is sent again inside the resource.
            var json = LanrinexHelper.GetActionPayload("card_note_actions", "card_note_action_edit_note", "card_notes", resource);

            var webRequestHelper = new WebRequestHelper();
            var response = await webRequestHelper.SendRequest(HttpMethod.Put, $"card_notes/{noteId}", json);

            return GetNote(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Update_Message, AppStrings.Label_Module_Note)));
        }

        private LanrinexResponse<Note> GetNote(HttpResponseMessage response)
        {
            // Default error text for a plain fetch. Create and Edit pass their own add or update
            // messages instead.
            return GetNote(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Note)));
        }

        private LanrinexResponse<Note> GetNote(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            var notes = new LanrinexResponse<List<Note>>(response, "card_note", customMessageInfo);

            // Status code and messages are copied from the list response. Value is the first note
            // only when the call succeeded and returned at least one element; otherwise it is
            // null, so a successful empty result still yields a null note.
            return new LanrinexResponse<Note> { StatusCode = notes.StatusCode, Value = notes.IsSuccess && notes.Value.Count() > 0 ? notes.Value.First() : null, Messages = notes.Messages };
        }
    }
}
