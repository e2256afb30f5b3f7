/*
 * Checklists belong to a card: they are fetched and created by card id, deleted by their own id,
 * and renamed with both the card id and the checklist id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    public interface IChecklistService
    {
        Task<LanrinexResponse<List<Checklist>>> GetChecklists(int cardId);

        Task<LanrinexResponse<List<Checklist>>> GetChecklist(int id);

        Task<LanrinexResponse<Checklist>> Create(int cardId, string description);

        Task<LanrinexResponse<bool>> Delete(int id);

        Task<LanrinexResponse<Checklist>> EditDescription(int cardId, int id, string title);
    }
}
