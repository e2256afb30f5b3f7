/*
 * Attachment operations for cards: list a card's attachments, fetch by ID, rename, delete, and
 * upload from a Stream with a file name. Get by ID also returns a list.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lanrinex.Models;

namespace Lanrinex.Services.Interfaces
{
    public interface IAttachmentService
    {
        Task<Support.LanrinexResponse<List<Attachment>>> GetAttachments(int cardId);

        Task<Support.LanrinexResponse<List<Attachment>>> Get(int id);

        Task<Support.LanrinexResponse<Attachment>> EditFileName(int Id, string fileName);

        Task<Support.LanrinexResponse<bool>> Delete(int id);

        Task<Support.LanrinexResponse<bool>> Create(int cardId, Stream stream, string filename);
    }
}
