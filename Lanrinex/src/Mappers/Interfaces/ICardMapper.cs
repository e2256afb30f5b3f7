/*
 * Card mapping contract. Models go to lookup, workspace, edit, information and create view models,
 * mostly with both a returning overload and a fill-in-place one. Edit and create view models come
 * back as new Card models, and labels and users map to their own view models.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers.Interfaces
{
    public interface ICardMapper
    {
        LookupCardViewModel MapModelToLookupViewModel(Card card);

        void MapModelToLookupViewModel(Card card, LookupCardViewModel cardViewModel);

        WorkspaceCardViewModel MapModelToWorkspaceViewModel(Card card);

        void MapModelToWorkspaceViewModel(Card card, WorkspaceCardViewModel workspaceCardViewModel);

        Card MapEditViewModelToModel(CardEditViewModel cardEditViewModel);

        void MapModelToEditViewModel(Card card, CardEditViewModel cardEditViewModel);

        /// <summary>
        /// Information view models have only a fill-in-place form; no overload returns a new one.
        /// </summary>
        void MapModelToInformationViewModel(Card card, CardInformationViewModel cardOverviewViewModel);

        Card MapCreateViewModelToModel(CardCreateViewModel cardCreateViewModel);

        void MapModelToCreateViewModel(Card card, CardCreateViewModel cardCreateViewModel);

        CardLabelViewModel MapModelToCardLabelsViewModel(Label label);

        void MapModelToCardLabelsViewModel(Label label, CardLabelViewModel cardLabelsViewModel);

        UserProfileViewModel MapModelToUserProfileViewModel(User user);

        void MapModelToUserProfileViewModel(User user, UserProfileViewModel userProfileViewModel);

    }
}
