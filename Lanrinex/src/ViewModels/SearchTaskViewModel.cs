/*
 * Carries one task search result for binding: the task title, the board and board-list names, the
 * list's color, and the owning project's name, color and billable flag. Every property is a plain
 * backing field written through the base class's SetProperty. None is validated or derived from
 * another, and colors are kept as strings.
 */
namespace Lanrinex.ViewModels
{
    public class SearchTaskViewModel : BaseViewModel
	{
		#region Properties

		private string _title;

		public string Title
		{
			get { return _title; }
			set { SetProperty(ref _title, value); }
		}

		private string _boardName;

		public string BoardName
		{
			get { return _boardName; }
			set { SetProperty(ref _boardName, value); }
		}

		private string _projectBoardListName;

		public string ProjectBoardListName
		{
			get { return _projectBoardListName; }
			set { SetProperty(ref _projectBoardListName, value); }
		}

		private string _projectBoardListColor;

		public string ProjectBoardListColor
		{
			get { return _projectBoardListColor; }
			set { SetProperty(ref _projectBoardListColor, value); }
		}

		private string _projectName;

		public string ProjectName
		{
			get { return _projectName; }
            set => SetProperty(ref _projectName, value);
		}

		private string _projectColor;

		public string ProjectColor
		{
			get { return _projectColor; }
            set => SetProperty(ref _projectColor, value);
		}

		private bool _isProjectBillable;

		public bool IsProjectBillable
		{
			get { return _isProjectBillable; }
			set { SetProperty(ref _isProjectBillable, value); }
		}

		#endregion
	}
}
