namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// One priority of the priority popup; ID holds the ProjectBoardCardPriority value.
    /// </summary>
    public class CardPriorityFlagViewModel : BaseViewModel
    {
        private string _name;
        private string _color;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Color
        {
            get => _color;
            set => SetProperty(ref _color, value);
        }
    }
}
