namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// One status of the subtask status popup; ID holds the CardSubtaskStatus value sent to the
    /// server.
    /// </summary>
    public class SubtaskStatusViewModel : BaseViewModel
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
