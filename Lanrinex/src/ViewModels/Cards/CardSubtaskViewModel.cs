/*
 * Represents one subtask for binding. Status decides a status color and a text color, and the two
 * assignment flags depend on whether SubtaskMember has a positive ID. These derived getters
 * recompute on every read, and their change notifications are raised by hand from the Status
 * setter and from RefreshCounter.
 */
using Lanrinex.Models;

namespace Lanrinex.ViewModels.Cards
{
    public class CardSubtaskViewModel : BaseViewModel
    {
        private string _description;
        private CardSubtaskStatus _status;
        private bool _isAssigned;
        private bool _isNotAssigned;
        private string _statusColor;
        private UserProfileViewModel _subtaskMember;

        public bool _isCompleted;
        
        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public CardSubtaskStatus Status
        {
            get => _status;
            set
            {
                SetProperty(ref _status, value);
                // StatusColor and TextColor are computed from Status, so they are announced here
                // after every set, whether or not the value changed.
                OnPropertyChanged(nameof(StatusColor));
                OnPropertyChanged(nameof(TextColor));
            }
        }

        public bool IsAssigned
        {
            // A null member or ID 0 counts as unassigned. For example, ID 12 gives IsAssigned true
            // and IsNotAssigned false, and a negative ID makes both flags false.
            get => (_subtaskMember?.ID ?? 0) > 0;
            set => SetProperty(ref _isAssigned, value);
        }

        public bool IsNotAssigned
        {
            get => (_subtaskMember?.ID ?? 0) == 0;
            set => SetProperty(ref _isNotAssigned, value);
        }

        public string StatusColor
        {
            get => GetStatusColor();
            set => SetProperty(ref _statusColor, value);
        }

        public UserProfileViewModel SubtaskMember
        {
            // The getter also calls RefreshCounter, so reading SubtaskMember raises the
            // IsNotAssigned and IsAssigned notifications.
            get
            {
                RefreshCounter();
                return _subtaskMember;
            }
            set
            {
                SetProperty(ref _subtaskMember, value);
                RefreshCounter();
            }
        }

        private bool IsCompleted
        {
            // A subtask counts as completed only when Status is Done; this selects the lighter
            // text color.
            get => this.Status == CardSubtaskStatus.Done;
            set => SetProperty(ref _isCompleted, value);
        }

        private string _textColor;
        public string TextColor
        {
            get
            {
                if (IsCompleted)
                {
                    return "#999999";
                }
                return "#303030";
            }
            set => SetProperty(ref _textColor, value);
        }

        private string GetStatusColor()
        {
            switch (Status)
            {
                case CardSubtaskStatus.InProgress:
                    return "#00C853";
                case CardSubtaskStatus.Blocked:
                    return "#f44336";
                case CardSubtaskStatus.Done:
                    return "#212121";
                case CardSubtaskStatus.ToDo:
                default:
                    return "#B2EBF2";
            }
        }

        private int _cardId;
        public int CardId {
            get => _cardId;
            set => SetProperty(ref _cardId, value);
        }

        public CardSubtaskViewModel(int cardId)
        {
            // Writes the backing field directly, so no change notification is raised for the
            // initial card ID.
            this._cardId = cardId;
        }

        /// <summary>
        /// Raises both assignment notifications so bindings re-read the computed flags after the
        /// member changes.
        /// </summary>
        public void RefreshCounter()
        {
            OnPropertyChanged(nameof(IsNotAssigned));
            OnPropertyChanged(nameof(IsAssigned));
        }
    }

}
