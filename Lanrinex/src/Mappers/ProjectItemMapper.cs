/*
 * Copies a project item's ID, code and description into a lookup view model. It either creates the
 * view model or fills one supplied by the caller, and the creating path delegates to the filling
 * one.
 */
using Lanrinex.Mappers.Interfaces;
using Lanrinex.Models;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers
{
    class ProjectItemMapper : IProjectItemMapper
    {
        public LookupProjectItemViewModel MapModelToViewModel(ProjectItem projectItem)
        {
            var projectItemViewModel = new LookupProjectItemViewModel();

            MapModelToViewModel(projectItem, projectItemViewModel);

            return projectItemViewModel;
        }

        /// <summary>
        /// Only these three fields are written, so any other state on a reused target keeps its
        /// value.
        /// </summary>
        public void MapModelToViewModel(ProjectItem projectItem, LookupProjectItemViewModel projectItemViewModel)
        {
            projectItemViewModel.ID = projectItem.ID;
            projectItemViewModel.Code = projectItem.Code;
            projectItemViewModel.Description = projectItem.Description;
        }
    }
}
