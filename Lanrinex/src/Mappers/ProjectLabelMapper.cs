/*
 * Maps a label model onto a card label view model, either creating one or filling a supplied
 * instance. The creating method delegates to the filling one, so both copy the same fields.
 */
using Lanrinex.Mappers.Interfaces;
using Lanrinex.ViewModels.Cards;
using System;

namespace Lanrinex.Mappers
{
    public class ProjectLabelMapper : IProjectLabelMapper
    {
        public CardLabelViewModel MapModelToCardLabelViewModel(Models.Label label)
        {
            var cardLabelViewModel = new CardLabelViewModel();

            MapModelToCardLabelViewModel(label, cardLabelViewModel);

            return cardLabelViewModel;
        }

        /// <summary>
        /// Only these five properties are written, so a reused target keeps any other state it
        /// already held.
        /// </summary>
        public void MapModelToCardLabelViewModel(Models.Label label, CardLabelViewModel cardLabelViewModel)
        {
            cardLabelViewModel.ID = label.ID;
            cardLabelViewModel.Name = label.Name;
            cardLabelViewModel.Status = label.Status;
            cardLabelViewModel.DisplayColor = label.DisplayColor;
            cardLabelViewModel.Version = label.Version;
        }
    }
}
