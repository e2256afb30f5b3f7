/*
 * Project labels are requested by a card id, not a project id, and come back as a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    public interface IProjectLabelService
    {
        Task<LanrinexResponse<List<ProjectLabel>>> GetProjectLabels(int cardId);
    }
}
