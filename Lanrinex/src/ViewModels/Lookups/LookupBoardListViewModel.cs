/*
 * Holds the name, color text and order of one board list for a row of the board-list lookup. Each
 * setter goes through SetProperty, so bindings are notified when a value changes.
 */
namespace Lanrinex.ViewModels.Lookups
{
    public class LookupBoardListViewModel : BaseViewModel
    {
        #region Properties
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _backgroundColor;
        /// <summary>
        /// Exposed as Color but stored in _backgroundColor, and kept as a string rather than a
        /// platform color.
        /// </summary>
        public string Color
        {
            get => _backgroundColor;
            set => SetProperty(ref _backgroundColor, value);
        }

        private int _order;
        public int Order
        {
            get => _order;
            set => SetProperty(ref _order, value);
        }
        #endregion

        public LookupBoardListViewModel()
        {
        }
    }
}
