/*
 * Backs one collapsible group of project tasks in a grouped list. It holds the group's header
 * values (name, color, order), its ProjectTaskViewModel items and an open/closed flag that the
 * toggle command flips. Count is read straight from GroupItems, but adding or removing items
 * raises no Count change. Code that edits GroupItems therefore calls RefreshCounter afterwards so
 * that bound counters update.
 */
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
    internal class GroupedProjectTaskViewModel : BaseViewModel
    {
        #region Constructors

        public GroupedProjectTaskViewModel()
        {
            // Groups start expanded and with an empty item list, and setting the flag through the
            // property also raises IsGroupClosed.
            IsGroupOpen = true;
            GroupItems = new ObservableCollection<ProjectTaskViewModel>();
            ToggleCollapseCommand = new Command(ExecuteToggleCollapse);
        }

        #endregion

        #region Private Members

        private string _name;
        private string _color;
        private int _order;
        private bool _isGroupOpen;
        private ObservableCollection<ProjectTaskViewModel> _groupItems;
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

        public int Order
        {
            get { return _order; }
            set { SetProperty(ref _order, value, nameof(Order)); }
        }

        public bool IsGroupOpen
        {
            get { return _isGroupOpen; }
            set
            {
                SetProperty(ref _isGroupOpen, value, nameof(IsGroupOpen));
                // IsGroupClosed has no field of its own, so its change is announced here each time
                // IsGroupOpen is assigned.
                OnPropertyChanged(nameof(IsGroupClosed));
            }
        }

        public bool IsGroupClosed
        {
            get { return !IsGroupOpen; }
        }

        public ObservableCollection<ProjectTaskViewModel> GroupItems
        {
            get { return _groupItems; }
            set { SetProperty(ref _groupItems, value, nameof(GroupItems)); }
        }

        public int Count
        {
            get { return GroupItems.Count; }
        }

        public void RefreshCounter()
        {
            // Needed after any change to the contents of GroupItems or after the collection is
            // replaced. For example, after two items are added to an empty group, a bound header
            // still shows 0 until this is called, and then shows 2.
            OnPropertyChanged(nameof(Count));
        }

        public Command ToggleCollapseCommand
        {
            get { return _toggleCollapseCommand; }
            set { SetProperty(ref _toggleCollapseCommand, value, nameof(ToggleCollapseCommand)); }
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
