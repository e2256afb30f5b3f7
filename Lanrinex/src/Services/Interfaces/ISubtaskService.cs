/*
 * Subtasks are listed and created per card. Status, description and assignee edits take the card
 * id and the subtask id together, with the status and the member passed as view models.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Services.Interfaces
{
    public interface ISubtaskService
    {
        Task<LanrinexResponse<List<Subtask>>> GetSubtasks(int cardId);

        Task<LanrinexResponse<Subtask>> Create(int cardId, string description, string rawDescritpion);

        Task<LanrinexResponse<bool>> Delete(int id);

        Task<LanrinexResponse<Subtask>> EditStatus(int cardId, int id, SubtaskStatusViewModel selectedSubtaskStatus);

        Task<LanrinexResponse<Subtask>> EditDescription(int cardId, int id, string description, string rawDescritpion);

        Task<LanrinexResponse<Subtask>> EditAssignMember(int cardId, int id, LookupCardAssignMemberViewModel selectedMember);

        /// <summary>
        /// This member lookup takes a cardSubCardId and yields User objects, not ProjectMember
        /// objects.
        /// </summary>
        Task<LanrinexResponse<List<User>>> GetSubtaskMember(int cardSubCardId);
    }
}
