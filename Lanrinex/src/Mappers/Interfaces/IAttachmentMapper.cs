/*
 * Maps Attachment models to AttachmentViewModel, either creating a new view model or filling an
 * existing one.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers.Interfaces
{
    public interface IAttachmentMapper
    {
        AttachmentViewModel MapModelToViewModel(Attachment attachment);

        void MapModelViewModel(Attachment attachment, AttachmentViewModel attachmentViewModel);
    }
}
