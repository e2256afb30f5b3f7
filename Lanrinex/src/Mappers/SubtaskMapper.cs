/*
 * Maps subtasks between the model and the card subtask view model, tying each view model to its
 * card id. Reading decodes HTML in the description and fills in the assigned member. Writing
 * builds a model for creation that carries both an HTML-decoded raw description and the
 * description as typed.
 */
using Lanrinex.Mappers.Interfaces;
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using System.Net;
using System.Web;

namespace Lanrinex.Mappers
{
    class SubtaskMapper : ISubtaskMapper
    {
        public CardSubtaskViewModel MapModelToViewModel(int cardId, Subtask subtask)
        {
            var subtaskViewModel = new CardSubtaskViewModel(cardId);

            MapModelViewModel(subtask, subtaskViewModel);

            return subtaskViewModel;
        }

        public void MapModelViewModel(Subtask subtask, CardSubtaskViewModel cardSubtaskViewModel)
        {
            cardSubtaskViewModel.ID = subtask.ID;
            cardSubtaskViewModel.Description = WebUtility.HtmlDecode(subtask.Description);
            cardSubtaskViewModel.Status = subtask.Status;
            // A subtask without a user gets an empty profile, and the flags below treat a member
            // ID of 0 as unassigned.
            cardSubtaskViewModel.SubtaskMember = subtask.User != null ?
                new UserProfileMapper().MapModelToUserProfileViewModel(subtask.User) :
                new UserProfileViewModel();
            // The two assignment flags are always set as opposites from the same ID check.
            cardSubtaskViewModel.IsNotAssigned = cardSubtaskViewModel.SubtaskMember.ID == 0;
            cardSubtaskViewModel.IsAssigned = cardSubtaskViewModel.SubtaskMember.ID != 0;
        }

        public Subtask MapCreateViewModelToModel(CardSubtaskViewModel cardSubtaskViewModel)
        {
            return new Subtask
            {
                ID = cardSubtaskViewModel.ID,
                BoardCardId = cardSubtaskViewModel.CardId,
                RawDescription = HttpUtility.HtmlDecode(cardSubtaskViewModel.Description),
                Description = cardSubtaskViewModel.Description
            };
        }
    }
}
