/*
 * Holds the bindable state of one board column: its name, order, color and the task cards in it.
 * Each setter goes through SetProperty, so bound views are told when a value is replaced.
 */
using System.Collections.ObjectModel;

namespace Lanrinex.ViewModels
{
    public class ProjectBoardListViewModel : BaseViewModel
    {
        private string _name;
        private string _order;
        private string _backgroundColor;
        private ObservableCollection<ProjectTaskViewModel> _cards;

        public string Name
        {
            get => _name;
            set { SetProperty(ref _name, value); }
        }

        public string Order
        {
            get => _order;
            set { SetProperty(ref _order, value); }
        }

        /// <summary>
        /// Color reads and writes the _backgroundColor field.
        /// </summary>
        public string Color
        {
            get => _backgroundColor;
            set { SetProperty(ref _backgroundColor, value); }
        }

        /// <summary>
        /// Replacing Cards raises a change for this property; adding to the existing collection is
        /// reported by the ObservableCollection itself.
        /// </summary>
        public ObservableCollection<ProjectTaskViewModel> Cards
        {
            get => _cards;
            set { SetProperty(ref _cards, value); }
        }
    }
}
