/*
 * Reads, creates, renames and deletes task attachments through WebRequestHelper calls to the
 * task_attachments endpoints. Each method builds its request, sends it, and wraps the HTTP reply
 * in a LanrinexResponse with a custom error message that names the attachment module. List-shaped
 * replies are read from the attachment key. EditFileName goes through GetAttachment, which reduces
 * that list to its first item.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;
using Newtonsoft.Json.Linq;
using Lanrinex.Services.Interfaces;
using Lanrinex.Resources;

namespace Lanrinex.Services
{
    public class AttachmentService : IAttachmentService
    {
        /// <summary>
        /// Lists a card's attachments by posting a filter rule on ProjectBoardCardId. The rule is
        /// built by string concatenation, so cardId 7 gives {property: "ProjectBoardCardId",
        /// operator: "eq", value: "7"}, with the ID sent as a string. JObject.Parse accepts the
        /// unquoted property names.
        /// </summary>
        public async Task<LanrinexResponse<List<Attachment>>> GetAttachments(int cardId)
        {
            var helper = new WebRequestHelper();
            var filterRules = new JArray(JObject.Parse("{property: \"ProjectBoardCardId\", operator: \"eq\",value:\"" + cardId.ToString() + "\"}"));

            var jsonQuery = new JObject
            {
                ["filter_rules"] = filterRules,
            };

            var response = await helper.SendRequest(
                HttpMethod.Post,
                "task_attachments/filtered",
                jsonQuery.ToString());

            return new LanrinexResponse<List<Attachment>>(response, "attachment", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_GetList_Message, AppStrings.Label_Module_Attachment)));
        }

        /// <summary>
        /// Fetches one attachment by ID but returns the list form parsed from the attachment key.
        /// It does not reduce the list to its first item the way GetAttachment does.
        /// </summary>
        public async Task<LanrinexResponse<List<Attachment>>> Get(int attachmentId)
        {
            var helper = new WebRequestHelper();
            var response = await helper.SendRequest(
                       HttpMethod.Get, string.Format("task_attachments/{0}", attachmentId));

            return new LanrinexResponse<List<Attachment>>(response, "attachment", new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Attachment)));
        }

        public async Task<LanrinexResponse<bool>> Delete(int id)
        {
            // An ID of 0 is rejected locally with an Error-type message, and no request is sent.
            if (id == 0)
                return new LanrinexResponse<bool>(new MessageInfo(MessageType.Error, string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Attachment)));

            var helper = new WebRequestHelper();
            var response = await helper.SendRequest(
                HttpMethod.Delete, string.Format("task_attachments/{0}", id));

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Delete_Message, AppStrings.Label_Module_Attachment)));
        }

        public async Task<LanrinexResponse<Attachment>> EditFileName(int id, string displayName)
        {
            var data = new JObject();
            data.Add("display_name", displayName);

            // The new display name is wrapped by LanrinexHelper.GetActionPayload under the
            // edit-display-name action and sent as a PUT. The reply is then reduced to a single
            // attachment.
            var editDataJson = LanrinexHelper.GetActionPayload("task_attachment_actions", "task_attachment_action_edit_display_name", "task_attachments", data);

            var response = await new WebRequestHelper().SendRequest(
                HttpMethod.Put, string.Format("task_attachments/{0}", id), editDataJson);

            return GetAttachment(response);
        }

        /// <summary>
        /// Uploads the stream under the given filename. Here the ID in the task_attachments path is
        /// the card ID, not an attachment ID as in Get and Delete.
        /// </summary>
        public async Task<LanrinexResponse<bool>> Create(int cardId, Stream stream, string filename)
        {
            var response = await new WebRequestHelper().SendRequest(
                HttpMethod.Post, string.Format("task_attachments/{0}", cardId), stream, filename);

            return new LanrinexResponse<bool>(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Add_Message, AppStrings.Label_Module_Attachment)));
        }
        private LanrinexResponse<Attachment> GetAttachment(HttpResponseMessage response)
        {
            return GetAttachment(response, new MessageInfo(MessageType.CustomError, string.Format(AppStrings.Snackbar_Cannot_Get_Message, AppStrings.Label_Module_Attachment)));
        }

        /// <summary>
        /// Value is the first attachment only when the call succeeded and the list is non-empty.
        /// Otherwise Value is null, while StatusCode and Messages carry over from the list
        /// response.
        /// </summary>
        private LanrinexResponse<Attachment> GetAttachment(HttpResponseMessage response, MessageInfo customMessageInfo)
        {
            var result = new LanrinexResponse<List<Attachment>>(response, "attachment", customMessageInfo);
            return new LanrinexResponse<Attachment>()
            {
                StatusCode = result.StatusCode,
                Value = result.IsSuccess && result.Value.Count() > 0 ? result.Value.First() : null,
                Messages = result.Messages
            };
        }
    }
}
