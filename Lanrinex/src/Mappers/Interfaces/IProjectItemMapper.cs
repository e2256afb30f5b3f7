/*
 * Maps ProjectItem models to project-item lookup view models, either returning a new one or
 * filling one given.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers.Interfaces
{
    public interface IProjectItemMapper
    {
        LookupProjectItemViewModel MapModelToViewModel(ProjectItem projectItem);

        void MapModelToViewModel(ProjectItem projectItem, LookupProjectItemViewModel projectItemViewModel);
    }
}
