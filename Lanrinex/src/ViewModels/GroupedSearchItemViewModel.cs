/*
 * Backs one collapsible group of search results that holds matching projects, matching tasks or
 * both, with a name and an open/closed flag that the toggle command flips. The Projects and Tasks
 * setters also announce IsProjects or IsTasks and Count, because those values are computed from
 * the collections. Changing the contents of an already assigned collection raises none of them.
 */
using System.Collections.ObjectModel;
using Lanrinex.Models;
using Xamarin.Forms;

namespace Lanrinex.ViewModels {
    public class GroupedSearchItemViewModel : BaseViewModel
    {
        #region Constructors

        public GroupedSearchItemViewModel()
        {
            IsGroupOpen = true;
            ToggleCollapseCommand = new Command(ExecuteToggleCollapse);
        }

        #endregion

        #region Private Members        

        private string _name;
        private ObservableCollection<SearchProjectViewModel> _projects;
        private ObservableCollection<SearchTaskViewModel> _tasks;
        private bool _isGroupOpen;
        private Command _toggleCollapseCommand;

        #endregion

        #region Public Properties
        
        public string Name
        {
            get { return _name; }
            set { SetProperty(ref _name, value, nameof(Name)); }
        }

        public ObservableCollection<SearchProjectViewModel> Projects
        {
            get { return _projects; }
            set
            {
                SetProperty(ref _projects, value, nameof(Projects));
                OnPropertyChanged(nameof(IsProjects));
                OnPropertyChanged(nameof(Count));
            }
        }

        public ObservableCollection<SearchTaskViewModel> Tasks
        {
            get { return _tasks; }
            set
            {
                SetProperty(ref _tasks, value, nameof(Tasks));
                OnPropertyChanged(nameof(IsTasks));
                OnPropertyChanged(nameof(Count));
            }
        }

        public bool IsProjects
        {
            // A null or empty Projects collection gives false, because the lifted comparison of
            // null with 0 is false.
            get { return Projects?.Count > 0; }
        }

        public bool IsTasks
        {
            get { return Tasks?.Count > 0; }
        }

        public bool IsGroupOpen
        {
            get { return _isGroupOpen; }
            set
            {
                SetProperty(ref _isGroupOpen, value, nameof(IsGroupOpen));
                // Keeps the derived IsGroupClosed binding in step with every assignment of
                // IsGroupOpen.
                OnPropertyChanged(nameof(IsGroupClosed));
            }
        }

        public bool IsGroupClosed
        {
            get { return !IsGroupOpen; }
        }

        public int Count
        {
            // Projects take precedence whenever they have any items; otherwise the count comes
            // from Tasks. For example, 3 projects and 5 tasks give 3, while 0 projects and 5 tasks
            // give 5.
            get { return IsProjects ? Projects.Count : Tasks.Count; }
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
