/*
 * Exposes a label's name, display color and status as bindable properties whose setters notify
 * through SetProperty, while CanActivate and CanDeactivate are computed from Status each time they
 * are read.
 */
using Lanrinex.DataTransferObjects;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Xamarin.Forms;

namespace Lanrinex.ViewModels.Cards
{
    public class CardLabelsViewModel : BaseViewModel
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
        /// CanActivate is true only for Inactive and CanDeactivate only for Active, so a label with
        /// any other status can be neither activated nor deactivated.
        /// </summary>
        public bool CanActivate => Status == ProjectLabelStatus.Inactive;

        public bool CanDeactivate => Status == ProjectLabelStatus.Active;
    }
}
