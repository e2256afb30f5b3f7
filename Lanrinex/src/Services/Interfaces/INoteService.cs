/*
 * Notes belong to a card: they are listed and created by card id, fetched and deleted by note id,
 * and edited with the card id, the note id and both forms of the content.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    public interface INoteService
    {
        Task<LanrinexResponse<List<Note>>> GetNotes(int cardId);

        Task<LanrinexResponse<Note>> Get(int id);

        Task<LanrinexResponse<Note>> Create(int cardId, string description, string rawDescritpion);

        Task<LanrinexResponse<bool>> Delete(int noteId);

        Task<LanrinexResponse<Note>> Edit(int cardId, int noteId, string content, string rawContent);
    }
}
