namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// One note of a card as a chat message: Author, Text and DateTime come from the chat message
    /// base, the rest is what the note template and the edit popup read.
    /// </summary>
    public class NoteViewModel : BaseViewModel
    {
        private int _userCompany_Id;
        private int _cardId;
        private string _description;
        private string _rawDescription;
        private UserProfileViewModel _member;
        private string _noteCreatedInMinutesString;

        public int UserCompany_Id
        {
            get => _userCompany_Id;
            set => SetProperty(ref _userCompany_Id, value);
        }

        public int CardId
        {
            get => _cardId;
            set => SetProperty(ref _cardId, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string RawDescription
        {
            get => _rawDescription;
            set => SetProperty(ref _rawDescription, value);
        }

        public UserProfileViewModel Member
        {
            get => _member;
            set => SetProperty(ref _member, value);
        }

        public string NoteCreatedInMinutesString
        {
            get => _noteCreatedInMinutesString;
            set => SetProperty(ref _noteCreatedInMinutesString, value);
        }
    }
}
