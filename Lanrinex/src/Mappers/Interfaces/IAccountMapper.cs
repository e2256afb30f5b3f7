/*
 * Maps a User profile model to CurrentUserViewModel, within this assembly.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;

namespace Lanrinex.Mappers.Interfaces
{
    internal interface IAccountMapper
    {
        CurrentUserViewModel MapModelToViewModel(User userProfile);
    }
}
