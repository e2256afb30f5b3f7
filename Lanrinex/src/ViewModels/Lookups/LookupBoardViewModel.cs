/*
 * Holds the name of one board for a row of the board lookup, and notifies bindings through
 * SetProperty.
 */
namespace Lanrinex.ViewModels.Lookups
{
    public class LookupBoardViewModel : BaseViewModel
    {
        #region Properties
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        #endregion

        public LookupBoardViewModel()
        {
        }
    }
}
