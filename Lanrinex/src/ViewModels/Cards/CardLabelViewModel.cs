/*
 * Holds one label's name, display color and status for binding, with each setter notifying through
 * SetProperty and both Can flags read from Status on every access.
 */
using Lanrinex.Models;

namespace Lanrinex.ViewModels.Cards
{
    public class CardLabelViewModel : BaseViewModel
    {
        private string _name;
        private string _displayColor;
        private ProjectLabelStatus _status;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string DisplayColor
        {
            get => _displayColor;
            set => SetProperty(ref _displayColor, value);
        }

        public ProjectLabelStatus Status
        {
            get => _status;
            set => SetProperty(ref _status, value);
        }

        /// <summary>
        /// Only Inactive allows activation and only Active allows deactivation, so any other status
        /// makes both flags false.
        /// </summary>
        public bool CanActivate => Status == ProjectLabelStatus.Inactive;

        public bool CanDeactivate => Status == ProjectLabelStatus.Active;
    }
}
