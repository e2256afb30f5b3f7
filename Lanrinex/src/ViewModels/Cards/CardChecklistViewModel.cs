/*
 * Represents one checklist on a card, with its ordered items and a counter and progress value
 * computed from them for display. Both values are calculated on each read, and no change is raised
 * when an item changes. RefreshCounter must therefore be called after items are completed, added
 * or removed, so the bindings update.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System.Collections.ObjectModel;
using System.Linq;

namespace Lanrinex.ViewModels.Cards
{
   

    public class CardChecklistViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;

        #region Properties
        public int Order
        {
            get => _order;
            set => SetProperty(ref _order, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public int ProjectBoardCardId
        {
            get => _projectBoardCardId;
            set => SetProperty(ref _projectBoardCardId, value);
        }

        public ObservableCollection<CardChecklistItemViewModel> ChecklistItems
        {
            get => _checklistItems;
            set => SetProperty(ref _checklistItems, value);
        }

        public string ChecklistItemsCounter
        {
            get
            {
                // Completed items over the total. For example, 2 of 5 completed gives (2/5), and
                // an empty list gives (0/0).
                return "(" + ChecklistItems.Sum(x => x.IsCompleted ? 1 : 0) + "/" + ChecklistItems.Count + ")";
            }
        }

        public double ChecklistItemsProgress
        {
            get
            {
                // Fraction completed, from 0 to 1; 2 of 5 gives 0.4. An empty list divides by 1
                // instead of 0, which gives 0.
                return ChecklistItems.Sum(x => x.IsCompleted ? 1 : 0.0) / (ChecklistItems.Count > 0 ? ChecklistItems.Count : 1);
            }
        }

        public int CardId
        {
            get => _cardId;
            set => SetProperty(ref _cardId, value);
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Creates the item collection up front, so the counter and progress can be read before any
        /// item is added. The card ID is written straight to the field, so no change is raised.
        /// </summary>
        public CardChecklistViewModel(int cardId)
        {
            _cardId = cardId;
            ChecklistItems = new ObservableCollection<CardChecklistItemViewModel>();
        }

        #endregion

        #region Fields

        private string _title;
        private int _order;
        private int _projectBoardCardId;

        private ObservableCollection<CardChecklistItemViewModel> _checklistItems;
        private int _cardId;
        #endregion

        public void RefreshCounter()
        {

            OnPropertyChanged(nameof(ChecklistItemsCounter));
            OnPropertyChanged(nameof(ChecklistItemsProgress));
        }
    }
}
