/*
 * Converts Card models into the view models of the card screens (lookup, workspace, edit,
 * information, create, project task and search) and builds new Card models back from the edit and
 * create view models. Most mappings come as a pair: a method that creates a view model and a fill
 * method that writes into one the caller passes, so an existing screen can be refreshed. Board,
 * project and list details come from card.BoardList, with IDs defaulting to 0 and names to null
 * when it is missing. Labels and members are mapped here for the information view.
 */
using System.Net;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.Support;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.Mappers
{
    internal class CardMapper : Interfaces.ICardMapper
    {
        public LookupCardViewModel MapModelToLookupViewModel(Card card)
        {
            LookupCardViewModel cardViewModel = new LookupCardViewModel();
            MapModelToLookupViewModel(card, cardViewModel);
            return cardViewModel;
        }

        public void MapModelToLookupViewModel(Card card, LookupCardViewModel cardViewModel)
        {
            cardViewModel.ID = card.ID;
            cardViewModel.Name = card.Title;
            // With DisplaySequenceNumber set, sequence number 42 shows as "#42"; otherwise the
            // text is empty.
            cardViewModel.SequenceNumber = card.DisplaySequenceNumber ? $"#{card.SequenceNumber}" : string.Empty;
        }

        public WorkspaceCardViewModel MapModelToWorkspaceViewModel(Card card)
        {
            WorkspaceCardViewModel workspaceCardViewModel = new WorkspaceCardViewModel();
            MapModelToWorkspaceViewModel(card, workspaceCardViewModel);
            return workspaceCardViewModel;
        }

        public void MapModelToWorkspaceViewModel(Card card, WorkspaceCardViewModel workspaceCardViewModel)
        {
            workspaceCardViewModel.ID = card.ID;
            workspaceCardViewModel.ProjectId = card.BoardList?.ProjectId ?? 0;
            workspaceCardViewModel.BoardId = card.BoardList?.BoardId ?? 0;
            workspaceCardViewModel.BoardListId = card.BoardList?.ID ?? 0;
            workspaceCardViewModel.CardTitle = card.Title;
            workspaceCardViewModel.SequenceNumber = card.DisplaySequenceNumber ? $"#{card.SequenceNumber}" : string.Empty;
            workspaceCardViewModel.DueDate = card.DueDate;
            workspaceCardViewModel.ProjectName = card.BoardList?.ProjectName;
            workspaceCardViewModel.ProjectColor = card.BoardList?.ProjectColor;
            workspaceCardViewModel.BoardTitle = card.BoardList?.BoardTitle;
            workspaceCardViewModel.BoardListTitle = card.BoardList?.Title;
            workspaceCardViewModel.BoardListColor = card.BoardList?.Color;
        }

        /// <summary>
        /// Only ID, title, board list and project item are copied; every other Card property keeps
        /// its default value.
        /// </summary>
        public Card MapEditViewModelToModel(CardEditViewModel cardEditViewModel)
        {
            return new Card
            {
                ID = cardEditViewModel.ID,
                Title = cardEditViewModel.Name,
                BoardListId = cardEditViewModel.BoardListId,
                ProjectItemId = cardEditViewModel.ProjectItemId
            };
        }

        public void MapModelToEditViewModel(Card card, CardEditViewModel cardEditViewModel)
        {
            cardEditViewModel.ID = card.ID;
            cardEditViewModel.Version = card.Version;
            cardEditViewModel.ProjectId = card.BoardList?.ProjectId ?? 0;
            cardEditViewModel.ProjectName = card.BoardList?.ProjectName;
            cardEditViewModel.ProjectIsBillable = card.BoardList?.ProjectIsBillable ?? false;
            cardEditViewModel.ProjectTextColor = card.BoardList?.ProjectColor;
            cardEditViewModel.BoardId = card.BoardList?.BoardId ?? 0;
            cardEditViewModel.BoardName = card.BoardList?.Board?.Title;
            cardEditViewModel.BoardListId = card.BoardList?.ID ?? 0;
            // ProjectItemId stays null when the card has no project item, and the project item's
            // Code serves as its name.
            cardEditViewModel.ProjectItemId = card.ProjectItem?.ID;
            cardEditViewModel.ProjectItemName = card.ProjectItem?.Code;
            cardEditViewModel.Name = card.Title;
            cardEditViewModel.IsDone = card.DoneDate.HasValue;
            // A timer counts as running only when TimerId exceeds 1; a null TimerId becomes 0 and
            // so reads as stopped. The Display flags below come from this and DoneDate, so exactly
            // one button of each pair is shown.
            cardEditViewModel.IsTimerRunning = card.TimerId.GetValueOrDefault() > 1;
            cardEditViewModel.TimerId = card.TimerId.GetValueOrDefault();
            cardEditViewModel.TimerStartTime = card.TimerStartTime;
            cardEditViewModel.TimerStartTimeUtc = card.TimerStartTimeUtc;
            cardEditViewModel.DisplayMarkAsDone = !card.DoneDate.HasValue;
            cardEditViewModel.DisplayMarkAsNotDone = card.DoneDate.HasValue;
            cardEditViewModel.DisplayStartTimer = !cardEditViewModel.IsTimerRunning;
            cardEditViewModel.DisplayStopTimer = cardEditViewModel.IsTimerRunning;
            cardEditViewModel.FlagColor = card.Priority.GetColor();
        }

        public void MapModelToInformationViewModel(Card card, CardInformationViewModel cardInformationViewModel)
        {
            cardInformationViewModel.ID = card.ID;
            cardInformationViewModel.Version = card.Version;
            cardInformationViewModel.DueDate = card.DueDate;
            cardInformationViewModel.SelectedDueDate = card.DueDate;
            cardInformationViewModel.DoneDate = card.DoneDate;
            cardInformationViewModel.IsDone = card.DoneDate.HasValue;
            cardInformationViewModel.StartDate = card.StartDate;
            // For a null DateTime? ToString() gives an empty string, so these four flags tell
            // whether each date is set.
            cardInformationViewModel.IsStartDate = !string.IsNullOrEmpty(card.StartDate.ToString());
            cardInformationViewModel.IsDueDate = !string.IsNullOrEmpty(card.DueDate.ToString());
            cardInformationViewModel.IsStartDateEmpty = string.IsNullOrEmpty(card.StartDate.ToString());
            cardInformationViewModel.IsDueDateEmpty = string.IsNullOrEmpty(card.DueDate.ToString());
            cardInformationViewModel.IsTimerRunning = card.TimerId.GetValueOrDefault() > 1;
            cardInformationViewModel.StartDate = card.StartDate;
            cardInformationViewModel.SelectedStartDate = card.StartDate;
            // Description is HTML-decoded for display, while the defined and undefined flags test
            // RawDescription.
            cardInformationViewModel.Description = WebUtility.HtmlDecode(card.Description);
            cardInformationViewModel.RawDescription = card.RawDescription;
            cardInformationViewModel.IsDescriptionDefined = !string.IsNullOrEmpty(card.RawDescription);
            cardInformationViewModel.IsDescriptionNotDefined = string.IsNullOrEmpty(card.RawDescription);

            cardInformationViewModel.BoardListId = card.BoardList?.ID ?? 0;
            cardInformationViewModel.BoardListName = card.BoardList?.Title;
            cardInformationViewModel.AssignedMemberIds = new ObservableCollection<int>(card.AssignedMemberIds);
            cardInformationViewModel.BoardListColor = card.BoardList?.Color;
            cardInformationViewModel.TimerId = card.TimerId.GetValueOrDefault();
            cardInformationViewModel.BoardId = card.BoardList?.BoardId ?? 0;
            // The date format comes from the current company's DateFormat, converted by
            // FormatHelper.
            cardInformationViewModel.DateTimeFormat = FormatHelper.GetDateFormat(LanrinexHelper.GetCurrentCompany().DateFormat);

            // Estimated and logged time are reset to empty on every mapping; nothing from the card
            // is put into them here.
            cardInformationViewModel.EstimatedTime = null;
            cardInformationViewModel.IsEstimatedTimeEmpty = true;

            cardInformationViewModel.LoggedTime = null;
            cardInformationViewModel.IsLoggedTimeEmpty = true;

            // Labels is cleared before refilling, so mapping again replaces the labels rather than
            // appending.
            cardInformationViewModel.Labels.Clear();
            foreach (var item in card.Labels)
            {
                // Names over 20 characters are cut to 20 plus "...", e.g. a 25-character name
                // becomes 23 characters. The cut is written back to the card's own Label object,
                // so card.Labels holds the shortened name afterwards.
                if (item.Name.Length > 20)
                {
                    item.Name = item.Name.Substring(0, 20) + "...";
                }

                cardInformationViewModel.Labels.Add(MapModelToCardLabelsViewModel(item));

            }

            // AssignedLabelIds is cleared first, so mapping into the same view model twice
            // replaces the IDs.
            cardInformationViewModel.AssignedLabelIds.Clear();
            foreach (int item in card.AssignedLabelIds)
            {
                cardInformationViewModel.AssignedLabelIds.Add(item);
            }

            cardInformationViewModel.IsLabels = card.Labels.Count > 0;
            cardInformationViewModel.IsLabelsEmpty = card.Labels.Count == 0;

            cardInformationViewModel.Members.Clear();

            // Every member is added when MembersCount is 5 or less; above that only the first four
            // entries of card.Members are added.
            for (int i = 0; i < card.Members.Count; i++)
            {
                if (card.MembersCount <= 5 || i < 4)
                    cardInformationViewModel.Members.Add(MapModelToUserProfileViewModel(card.Members[i]));
            }

            cardInformationViewModel.AssignedMemberIds.Clear();
            foreach (int item in card.AssignedMemberIds)
            {

                cardInformationViewModel.AssignedMemberIds.Add(item);

            }

            // Above five members the count holds the members not shown: MembersCount 8 gives four
            // avatars, a count of 4 and IsMembersCount true; MembersCount 5 shows all five and
            // keeps 5.
            cardInformationViewModel.MembersCount = card.MembersCount > 5 ? card.MembersCount - 4 : card.MembersCount;
            cardInformationViewModel.IsMembersCount = card.MembersCount > 5 ? true : false;
            // HasMembers and HasNoMembers follow the loaded Members list, not MembersCount.
            cardInformationViewModel.HasMembers = card.Members.Count > 0;
            cardInformationViewModel.HasNoMembers = card.Members.Count == 0;
        }

        /// <summary>
        /// Only ID, title and board list are copied into the new Card.
        /// </summary>
        public Card MapCreateViewModelToModel(CardCreateViewModel cardCreateViewModel)
        {
            return new Card
            {
                ID = cardCreateViewModel.ID,
                Title = cardCreateViewModel.Name,
                BoardListId = cardCreateViewModel.BoardListId
            };
        }

        public void MapModelToCreateViewModel(Card card, CardCreateViewModel cardCreateViewModel)
        {
            cardCreateViewModel.ID = card.ID;
            cardCreateViewModel.ProjectId = card.BoardList?.ProjectId ?? 0;
            cardCreateViewModel.BoardId = card.BoardList?.BoardId ?? 0;
            // BoardListId comes from card.BoardListId, while project and board IDs come from
            // card.BoardList and are 0 when it is null.
            cardCreateViewModel.BoardListId = card.BoardListId;
            cardCreateViewModel.Name = card.Title;
        }

        /// <summary>
        /// BoardListMapper calls this for each card of a grouped list.
        /// </summary>
        public ProjectTaskViewModel MapModelToProjectTaskViewModel(Card card)
        {
            ProjectTaskViewModel viewModel = new ProjectTaskViewModel();
            MapModelToProjectTaskViewModel(card, viewModel);
            return viewModel;
        }

        public void MapModelToProjectTaskViewModel(Card card, ProjectTaskViewModel viewModel)
        {
            // The "later this week" window starts two days ahead, as in the workspace.
            // daysUntilSaturday counts days to the next Saturday, 0 if that date is a Saturday.
            // Both are passed as the boundaries for the due-date label.
            var firstDate = System.DateTime.Today.AddDays(2);
            // Worked case: if today is Monday, firstDate is Wednesday (3), so (6 - 3 + 7) % 7 = 3
            // and lastDate is Saturday; if firstDate is a Sunday (0), the result is 6. Adding 7
            // before the modulo keeps the value from going negative.
            int daysUntilSaturday = ((int)System.DayOfWeek.Saturday - (int)firstDate.DayOfWeek + 7) % 7;
            var lastDate = firstDate.AddDays(daysUntilSaturday);
            viewModel.ID = card.ID;
            viewModel.CardTitle = card.Title;
            // SequenceNumber is the raw number here, without the "#" prefix used by the lookup and
            // workspace views.
            viewModel.SequenceNumber = card.SequenceNumber;
            // A null Order becomes 0.
            viewModel.Order = card.Order.GetValueOrDefault();
            viewModel.StatusId = (int)card.Status;
            viewModel.DueDate = card.DueDate;
            viewModel.DueDateDisplay = card.DueDate.GetDateTypeTitle(firstDate, lastDate);
        }
        public CardLabelViewModel MapModelToCardLabelsViewModel(Label label)
        {
            CardLabelViewModel cardLabelsViewModel = new CardLabelViewModel();
            MapModelToCardLabelsViewModel(label, cardLabelsViewModel);
            return cardLabelsViewModel;
        }
        public void MapModelToCardLabelsViewModel(Label label, CardLabelViewModel cardLabelsViewModel)
        {
            cardLabelsViewModel.ID = label.ID;
            cardLabelsViewModel.DisplayColor = label.DisplayColor;
            cardLabelsViewModel.Name = label.Name;
            cardLabelsViewModel.Status = label.Status;
        }
        public UserProfileViewModel MapModelToUserProfileViewModel(User user)
        {
            UserProfileViewModel userProfileViewModel = new UserProfileViewModel();
            MapModelToUserProfileViewModel(user, userProfileViewModel);
            return userProfileViewModel;
        }

        /// <summary>
        /// ShowAvatar and ShowLetter are opposites, chosen by whether AvatarUrl is null or empty.
        /// </summary>
        public void MapModelToUserProfileViewModel(User user, UserProfileViewModel userProfileViewModel)
        {
            userProfileViewModel.ID = user.ID;
            userProfileViewModel.AvatarUrl = user.AvatarUrl;
            userProfileViewModel.DisplayColor = user.DisplayColor;
            userProfileViewModel.Email = user.Email;
            userProfileViewModel.Fullname = user.Fullname;
            userProfileViewModel.FirstLetter = user.FirstLetter;
            userProfileViewModel.ShowAvatar = !string.IsNullOrEmpty(user.AvatarUrl);
            userProfileViewModel.ShowLetter = string.IsNullOrEmpty(user.AvatarUrl);
        }

        /// <summary>
        /// The board list fields are null, and IsProjectBillable is false, when the card has no
        /// BoardList.
        /// </summary>
        public SearchTaskViewModel MapModelToSearchTaskViewModel(Card card)
        {
            return new SearchTaskViewModel
            {
                ID = card.ID,
                Title = card.Title,
                BoardName = card.BoardList?.BoardTitle,
                ProjectBoardListName = card.BoardList?.Title,
                ProjectBoardListColor = card.BoardList?.Color,
                ProjectName = card.BoardList?.ProjectName,
                ProjectColor = card.BoardList?.ProjectColor,
                IsProjectBillable = card.BoardList?.ProjectIsBillable ?? false,
            };
        }
    }
}
