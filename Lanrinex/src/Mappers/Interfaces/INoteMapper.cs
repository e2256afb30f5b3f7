/*
 * Maps a Note model to a NoteViewModel through MapModelToTextMessage.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers.Interfaces
{
    public interface INoteMapper
    {
        NoteViewModel MapModelToTextMessage(Note note);
    }
}
