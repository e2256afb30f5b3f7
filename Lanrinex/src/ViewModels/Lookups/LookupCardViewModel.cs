/*
 * Holds a card's name and sequence number for one row of the card lookup.
 */
namespace Lanrinex.ViewModels.Lookups
{
    public class LookupCardViewModel : BaseViewModel
    {
        #region Properties
        private string _name;
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        private string _sequenceNumber;
        public string SequenceNumber
        {
            get => _sequenceNumber;
            set => SetProperty(ref _sequenceNumber, value);
        }

        /// <summary>
        /// Computed on each read, it is true for any value other than the empty string, null
        /// included.
        /// </summary>
        public bool IsSequenceNumberVisible => SequenceNumber != string.Empty;
        #endregion

        public LookupCardViewModel()
        {
        }
    }
}
