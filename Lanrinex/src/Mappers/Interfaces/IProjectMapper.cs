/*
 * Maps Project models to lookup, detail and edit view models through overloads of
 * MapModelToViewModel, and maps an edit view model back to a new Project.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers.Interfaces
{
    public interface IProjectMapper
    {
        LookupProjectViewModel MapModelToViewModel(Project project);

        void MapModelToViewModel(Project project, LookupProjectViewModel projectViewModel);

        void MapModelToViewModel(Project project, ProjectDetailViewModel viewModel);

        void MapModelToViewModel(Project project, ProjectEditViewModel viewModel);

        Project MapViewModelToModel(ProjectEditViewModel projectEditViewModel);
    }
}
