/*
 * Backs one collapsible group of workspace cards, with a name, a color, its WorkspaceCardViewModel
 * items and an open/closed flag that the toggle command flips. Count is a stored value that bound
 * headers observe, not a value derived from the items. It does not follow GroupItems on its own,
 * so code that edits the items calls RefreshCount to copy the current item count into it.
 */
using Lanrinex.Models;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    public class GroupedWorkspaceCardViewModel : BaseViewModel
    {
        #region Constructors

        public GroupedWorkspaceCardViewModel()
        {
            // Groups start expanded and with an empty item list, so RefreshCount gives 0 until
            // items are added.
            IsGroupOpen = true;
            GroupItems = new ObservableCollection<WorkspaceCardViewModel>();
            ToggleCollapseCommand = new Command(ExecuteToggleCollapse);
        }

        #endregion

        #region Private Members

        private string _name;
        private string _color;
        private int _count;
        private bool _isGroupOpen;
        private ObservableCollection<WorkspaceCardViewModel> _groupItems;
        private Command _toggleCollapseCommand;

        #endregion

        #region Public Properties

        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(Name)); }
        }

        public string Color
        {
            get { return _color; }
            set { SetProperty(ref _color, value, nameof(Color)); }
        }

        public int Count
        {
            get { return _count; }
            set { SetProperty(ref _count, value, nameof(Count)); }
        }

        public bool IsGroupOpen
        {
            get { return _isGroupOpen; }
            set
            {
                SetProperty(ref _isGroupOpen, value, nameof(IsGroupOpen));
                // Announces the derived IsGroupClosed alongside IsGroupOpen on each assignment.
                OnPropertyChanged(nameof(IsGroupClosed));
            }
        }

        public bool IsGroupClosed
        {
            get { return !IsGroupOpen; }
        }

        public ObservableCollection<WorkspaceCardViewModel> GroupItems
        {
            get { return _groupItems; }
            set { SetProperty(ref _groupItems, value, nameof(GroupItems)); }
        }

        public Command ToggleCollapseCommand
        {
            get { return _toggleCollapseCommand; }
            set { SetProperty(ref _toggleCollapseCommand, value, nameof(ToggleCollapseCommand)); }
        }

        #endregion

        #region Public Methods

        public void RefreshCount()
        {
            // A null GroupItems gives 0 instead of throwing; for example, 4 cards give a Count of
            // 4.
            this.Count = this.GroupItems?.Count ?? 0;
        }

        #endregion

        #region Private Methods

        private void ExecuteToggleCollapse()
        {
            IsGroupOpen = !IsGroupOpen;
        }

        #endregion
    }
}
