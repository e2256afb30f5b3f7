/*
 * Card lookups, creation, deletion and single-field edits are declared as asynchronous calls, each
 * wrapped in a LanrinexResponse. List queries take a page number. Edits are keyed by the card id
 * and carry only the new value.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// Card operations each return the updated card in a LanrinexResponse, so the caller can
    /// refresh its view from the result instead of patching local state.
    /// </summary>
    public interface ICardService
    {
        Task<LanrinexResponse<Card>> Get(int id);

        Task<LanrinexResponse<List<Card>>> GetByBoardId(int id, int page);

        /// <summary>
        /// The workspace view type is nested in UserCompanyPreference and is passed alongside the
        /// page, so the caller chooses which view the results belong to.
        /// </summary>
        Task<LanrinexResponse<List<Card>>> GetUserCards(int page, UserCompanyPreference.WorkspaceViewType workspaceView);

        Task<LanrinexResponse<Card>> Create(CardCreateViewModel cardCreateViewModel);

        Task<LanrinexResponse<bool>> Delete(int id);

        Task<LanrinexResponse<Card>> MarkAsDone(int cardId);

        Task<LanrinexResponse<Card>> MarkAsNotDone(int cardId);

        Task<LanrinexResponse<Card>> EditBoardList(int cardId, int boardListId);

        /// <summary>
        /// Both description and rawDescritpion are passed, so callers hand over the two forms of
        /// the same text together.
        /// </summary>
        Task<LanrinexResponse<Card>> EditDescription(int cardId, string description, string rawDescritpion);

        Task<LanrinexResponse<Card>> ManageAssignedMembers(int cardId, LookupCardAssignMemberViewModel cardAssignMemberViewModel);

        /// <summary>
        /// Due and planned start dates are passed as strings, not as date types.
        /// </summary>
        Task<LanrinexResponse<Card>> EditDueDate(int cardId, string value);

        Task<LanrinexResponse<Card>> EditPlannedStartDate(int cardId, string value);

        Task<LanrinexResponse<Card>> ManageAssignedLabels(int cardId, LookupCardAssignLabelViewModel cardAssignLabelViewModel);

        Task<LanrinexResponse<List<Card>>> GetCardsByTitle(string searchTerm);

        Task<LanrinexResponse<Card>> EditPriority(int cardId, int priority);
    }
}
