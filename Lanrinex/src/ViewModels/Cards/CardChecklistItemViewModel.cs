/*
 * Holds the bindable state of one checklist item: its title, order, completion flag and the IDs
 * that link it to a checklist. Setting IsCompleted also raises a change for TextColor, whose
 * getter depends only on IsCompleted, so the bound text color follows the checkbox.
 */
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Plugin.Multilingual;

namespace Lanrinex.ViewModels.Cards
{
    public class CardChecklistItemViewModel : BaseViewModel
    {
        private readonly INavigationService _navigationService;


        #region Properties
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public int Order
        {
            get => _order;
            set => SetProperty(ref _order, value);
        }

        public bool IsCompleted
        {
            get => _isCompleted;
            set
            {
                SetProperty(ref _isCompleted, value);
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public int ProjectBoardCardCheckListId
        {
            get => _projectBoardCardCheckListId;
            set => SetProperty(ref _projectBoardCardCheckListId, value);
        }

        /// <summary>
        /// Returns one fixed color string for completed items and another for open ones, based on
        /// IsCompleted alone.
        /// </summary>
        public string TextColor
        {
            get
            {
                if(IsCompleted)
                {
                    return "#999999";
                }
                return "#303030";
            }
            set => SetProperty(ref _textColor, value);
        }

        public int ChecklistId
        {
            get => _checklistId;
            set => SetProperty(ref _checklistId, value);
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The argument goes into ProjectBoardCardCheckListId; ChecklistId stays 0 until it is set.
        /// </summary>
        public CardChecklistItemViewModel(int checklistId)
        {
            ProjectBoardCardCheckListId = checklistId;
        }

        #endregion

        #region Fields

        private string _title;
        private int _order;
        private bool _isCompleted;
        private int _projectBoardCardCheckListId;
        private string _textColor;
        private int _checklistId;
        #endregion
    }
}
