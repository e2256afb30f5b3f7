/*
 * Pairs a card label with a flag telling whether it is assigned, as one row of a label-assignment
 * list. Both setters notify bindings through SetProperty.
 */
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.ViewModels.Lookups
{
    public class LookupCardAssignLabelViewModel : BaseViewModel
    {
        #region Properties
        private CardLabelViewModel _label;
        public CardLabelViewModel Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        private bool _isAssigned;
        public bool IsAssigned
        {
            get => _isAssigned;
            set => SetProperty(ref _isAssigned, value);
        }

        #endregion
    }
}
