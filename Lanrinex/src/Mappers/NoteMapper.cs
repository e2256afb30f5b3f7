/*
 * Converts a note model into the chat-style view model shown for a card. It copies the
 * identifiers, HTML-decodes the content for display and builds the author data from the note's
 * member.
 */
using Lanrinex.Mappers.Interfaces;
using Lanrinex.Resources;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;
using System;
using System.Net;
using Syncfusion.XForms.Chat;
using Xamarin.Forms;

namespace Lanrinex.Mappers
{
    class NoteMapper : INoteMapper
    {
        public NoteViewModel MapModelToTextMessage(Models.Note note)
        {
            // note.Member is dereferenced directly, so it must be set. A missing avatar URL falls
            // back to a default avatar built from the member's colour. Times use local time, and
            // D2 pads to two digits, so 9:05 shows as "09:05".
            var noteViewModel = new NoteViewModel()
            {
				ID = note.ID,
				UserCompany_Id = note.UserCompany_Id,
				CardId = note.CardId,
				Description = WebUtility.HtmlDecode(note.Content),
                RawDescription = note.RawContent,
                Member = new UserProfileMapper().MapModelToUserProfileViewModel(note.Member),
                Author = new Author()
                {
                    Name = note.Member.Fullname,
                    Avatar = string.IsNullOrEmpty(note.Member.AvatarUrl) ? LanrinexHelper.GetDefaultMemberAvatar(note.Member.DisplayColor) : note.Member.AvatarUrl
                },
				Text = note.RawContent,
				DateTime = note.CreationDate.ToLocalTime(),
				NoteCreatedInMinutesString = note.CreationDate.ToLocalTime().Hour.ToString("D2") + ":" + note.CreationDate.ToLocalTime().Minute.ToString("D2"),
			};

			return noteViewModel;
        }
    }
}
