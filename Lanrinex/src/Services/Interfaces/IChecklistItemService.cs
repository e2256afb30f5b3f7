/*
 * Checklist items are created under a checklist id and then deleted or edited by their own id,
 * either changing their text or their completion state.
 */
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    public interface IChecklistItemService
    {
        Task<LanrinexResponse<ChecklistItem>> Create(int checklistId, string checklistItemdescription);

        Task<LanrinexResponse<bool>> Delete(int checklisItemId);

        Task<LanrinexResponse<ChecklistItem>> EditDescription(int checklisItemId, string checklistItemdescription);

        Task<LanrinexResponse<ChecklistItem>> EditStatus(int checklisItemId, bool isCompleted);
    }
}
