/*
 * Converts project models into the view models used for lookups, project details, editing and
 * search, and maps the edit form back to a model. Most methods copy fields directly. The detail
 * mapping also rebuilds the board list on the main thread. The member mapping derives avatar flags
 * from whether an avatar URL exists.
 */
using Lanrinex.Mappers.Interfaces;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;
using System.Linq;
using Xamarin.Essentials;
using Lanrinex.Support;

namespace Lanrinex.Mappers
{
    class ProjectMapper : IProjectMapper
    {
        public LookupProjectViewModel MapModelToViewModel(Project project)
        {
            var projectViewModel = new LookupProjectViewModel();

            MapModelToViewModel(project, projectViewModel);

            return projectViewModel;
        }

        public void MapModelToViewModel(Project project, LookupProjectViewModel projectViewModel)
        {
            projectViewModel.ID = project.ID;
            projectViewModel.Name = project.Name;
            projectViewModel.CustomerName = project.CustomerName;
            projectViewModel.DisplayColor = project.DisplayColor;
            projectViewModel.IsBillable = project.IsBillable;
        }

        /// <summary>
        /// Scalar fields are set at once, but the board collection is changed only inside the
        /// main-thread callback below.
        /// </summary>
        public void MapModelToViewModel(Project project, ProjectDetailViewModel viewModel)
        {
            viewModel.ID = project.ID;
            viewModel.Name = project.Name;
            viewModel.ProjectColor = project.DisplayColor;
            viewModel.CanEdit = project.CanEdit;

            // The returned task is not awaited, so when called off the main thread the boards may
            // be filled after this method returns.
            MainThread.InvokeOnMainThreadAsync(() =>
            {
                // Clearing happens even when project.Boards is null, which leaves the list empty
                // rather than holding boards from an earlier project.
                viewModel.Boards.Clear();
                if (project.Boards != null)
                {
                    // Only active boards are kept, most recently accessed first. An active board
                    // accessed yesterday comes before one accessed last week, and boards in any
                    // other status are dropped.
                    var activeBoards = project.Boards.Where(x => x.Status == Board.ProjectBoardStatus.Active)
                        .OrderByDescending(x => x.LastAccessDate)
                        .Select(x => new BoardMapper().MapModelToViewModel(x)).ToList();

                    foreach (var itemBoard in activeBoards)
                    {
                        viewModel.Boards.Add(itemBoard);
                    }
                }
            });
        }

        public void MapModelToViewModel(Project project, ProjectEditViewModel projectEditViewModel)
        {
            projectEditViewModel.ID = project.ID;
            projectEditViewModel.Name = project.Name;
            projectEditViewModel.Description = project.Description;
            // A missing customer id becomes 0.
            projectEditViewModel.CustomerId = project.CustomerId ?? 0;
            // When no customer name is set, the default customer text from the resources is shown
            // instead.
            projectEditViewModel.CustomerName = string.IsNullOrEmpty(project.CustomerName) ? AppStrings.DefaultCustomerDDLText : project.CustomerName;
            projectEditViewModel.CanEdit = project.CanEdit;
            projectEditViewModel.CanDuplicate = project.CanDuplicate;
            projectEditViewModel.CanInvoiceClient = project.CanInvoiceClient;
            projectEditViewModel.CanInvoiceProject = project.CanInvoiceProject;
            projectEditViewModel.CanDelete = project.CanDelete;
        }

        /// <summary>
        /// Only the identity, name, customer and description go back to the model; the permission
        /// flags on the edit view model are not carried over.
        /// </summary>
        public Project MapViewModelToModel(ProjectEditViewModel projectEditViewModel)
        {
            return new Project
            {
                ID = projectEditViewModel.ID,
                Name = projectEditViewModel.Name,
                CustomerId = projectEditViewModel.CustomerId,
                CustomerName = projectEditViewModel.CustomerName,
                Description = projectEditViewModel.Description
            };
        }

        /// <summary>
        /// ShowLetter and ShowAvatar are always opposites: a user with no avatar URL shows the
        /// first letter, and any other user shows the avatar image. IsActive is true only when the
        /// project status is Active.
        /// </summary>
        public LookupProjectAssignMemberViewModel MapProjectMemberToViewModel(User user)
        {
            var userViewModel = new LookupProjectAssignMemberViewModel
            {
                ID = user.ID,
                IsAssigned = user.IsAssigned,
                IsActive = user.ProjectStatus == ProjectMemberStatus.Active,
                Member = new UserProfileViewModel
                {
                    AvatarUrl = user.AvatarUrl,
                    FirstLetter = user.FirstLetter,
                    Fullname = user.Fullname,
                    DisplayColor = user.DisplayColor,
                    ShowLetter = string.IsNullOrEmpty(user.AvatarUrl),
                    ShowAvatar = !string.IsNullOrEmpty(user.AvatarUrl)
                }
            };

            return userViewModel;
        }

		/// <summary>
		/// Copies the same five fields as the lookup mapping, but into a search result view model.
		/// </summary>
		public SearchProjectViewModel MapModelToSearchProjectViewModel(Project project)
		{
			return new SearchProjectViewModel
			{
				ID = project.ID,
				Name = project.Name,
				CustomerName = project.CustomerName,
				DisplayColor = project.DisplayColor,
				IsBillable = project.IsBillable
			};
		}
	}
}
