/*
 * Copies an Attachment model into an AttachmentViewModel, either into a new instance or into one
 * the caller already holds. The uploading member is mapped through UserProfileMapper.
 */
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;

namespace Lanrinex.Mappers
{
    internal class AttachmentMapper : Interfaces.IAttachmentMapper
    {
        public AttachmentViewModel MapModelToViewModel(Attachment attachment)
        {
            AttachmentViewModel attachmentViewModel = new AttachmentViewModel();
            MapModelViewModel(attachment, attachmentViewModel);
            return attachmentViewModel;
        }

        /// <summary>
        /// Overwrites each listed field of the given view model, so an existing item can be
        /// refreshed in place.
        /// </summary>
        public void MapModelViewModel(Attachment attachment, AttachmentViewModel attachmentViewModel)
        {
            attachmentViewModel.ID = attachment.ID;
            attachmentViewModel.ProjectBoardCardAttachmentId = attachment.ProjectBoardCardAttachment_Id;
            attachmentViewModel.DisplayName = attachment.DisplayName;
            attachmentViewModel.PreviewUrl = attachment.PreviewUrl;
            attachmentViewModel.AttachementUrl = attachment.AttachementUrl;
            // Description prefers DisplayName and falls back to FileName when DisplayName is null
            // or empty, e.g. DisplayName "" with FileName "plan.pdf" gives "plan.pdf".
            attachmentViewModel.Description = !string.IsNullOrEmpty(attachment.DisplayName) ? attachment.DisplayName : attachment.FileName;
            // CreationDate and UploadDate both carry the upload date.
            attachmentViewModel.CreationDate = attachment.UploadDate;
            attachmentViewModel.FileName = attachment.FileName;
            attachmentViewModel.FileSize = attachment.FileSize;
            attachmentViewModel.FileType = attachment.FileType;
            attachmentViewModel.IsCover = attachment.IsCover;
            attachmentViewModel.UploadDate = attachment.UploadDate;
            attachmentViewModel.Member = new UserProfileMapper().MapModelToUserProfileViewModel(attachment.Member);
        }
    }
}
