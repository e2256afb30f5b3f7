/*
 * Converts time entries between the stored TimeEntry model, a transfer object, and the list and
 * edit view models, in both directions. Toward the view, minutes become formatted hour strings and
 * TimeSpans. A missing project, service item, board or card becomes a zero id with an empty name,
 * or with a placeholder dropdown text in the editors. New entries start now and end one hour
 * later. Toward the model, the edit paths truncate the duration to minutes, round billable minutes
 * by the current company's settings and set the member. Company and user settings are read through
 * LanrinexHelper on each call that needs them, so a current company or user must be available
 * then.
 */
using Lanrinex.Mappers.Interfaces;
using System;
using Lanrinex.Models;
using Lanrinex.ViewModels;
using Lanrinex.DataTransferObjects;
using Lanrinex.Support;
using Lanrinex.Resources;

namespace Lanrinex.Mappers
{
    /// <summary>
    /// Holds no state. Overloads that take a view model fill that object in place, and the
    /// single-argument form creates a fresh one and delegates to them.
    /// </summary>
    class TimeEntryMapper : ITimeEntryMapper
    {
        /// <summary>
        /// Creates an empty view model and fills it through the two-argument overload, so both
        /// forms map identically.
        /// </summary>
        public TimeEntryViewModel MapModelToViewModel(TimeEntry timeEntry)
        {
            TimeEntryViewModel timeEntryViewModel = new TimeEntryViewModel();
            MapModelToViewModel(timeEntry, timeEntryViewModel);
            return timeEntryViewModel;
        }

        public void MapModelToViewModel(TimeEntry timeEntry, TimeEntryViewModel timeEntryViewModel)
        {
            timeEntryViewModel.ID = timeEntry.ID;
            timeEntryViewModel.HoursString = FormatHelper.GetTimeStringFromMinutes(timeEntry.Minutes);
            // The minutes argument of TimeSpan carries into hours, so 135 minutes become a
            // duration of 2:15.
            timeEntryViewModel.Duration = new TimeSpan(0, timeEntry.Minutes, 0);
            timeEntryViewModel.BillableHoursString = FormatHelper.GetTimeStringFromMinutes(timeEntry.BillableMinutes);
            timeEntryViewModel.CreationDate = timeEntry.CreationDate;
            // An ID of zero or less marks an unsaved entry, which shows today's date instead of
            // its stored working date.
            timeEntryViewModel.WorkingDate = (timeEntry.ID > 0) ? timeEntry.WorkingDate : DateTime.Now;
            timeEntryViewModel.Note = timeEntry.Note;
            timeEntryViewModel.CanEdit = true;
            timeEntryViewModel.TimeTrackingType = LanrinexHelper.GetCurrentCompany().TimeTrackingType;
            timeEntryViewModel.ProjectId = timeEntry.Project?.ID ?? 0;
            timeEntryViewModel.ProjectName = timeEntry.Project?.Name ?? string.Empty;
            // Related objects may be missing. An absent one maps to id 0, an empty name, white as
            // the project color and not billable, rather than throwing.
            timeEntryViewModel.ProjectColor = timeEntry.Project?.DisplayColor ?? "#FFFFFF";
            timeEntryViewModel.CustomerName = timeEntry.Project?.CustomerName ?? string.Empty;
            timeEntryViewModel.ProjectItemId = timeEntry.ProjectItem?.ID ?? 0;
            timeEntryViewModel.ProjectItemName = timeEntry.ProjectItem?.Code ?? string.Empty;
            timeEntryViewModel.BoardId = timeEntry.BoardId;
            timeEntryViewModel.BoardName = timeEntry.Board?.Title ?? string.Empty;
            timeEntryViewModel.CardId = timeEntry.CardId;
            timeEntryViewModel.CardName = timeEntry.Card?.Title ?? string.Empty;
            timeEntryViewModel.ProjectIsBillable = timeEntry.Project?.IsBillable ?? false;
            timeEntryViewModel.StartTime = timeEntry.StartTime;
            timeEntryViewModel.EndTime = timeEntry.EndTime;
            // The member profile is built by a fresh UserProfileMapper only when a user is loaded;
            // otherwise the view model holds null.
            timeEntryViewModel.TimeEntryMember = timeEntry.User != null ? new UserProfileMapper().MapModelToUserProfileViewModel(timeEntry.User) : null;
        }

        /// <summary>
        /// Fills an editor from a stored entry and adds the company's time and date formats and the
        /// service item rules. Unlike the list mapping, empty selections show placeholder dropdown
        /// texts instead of blank names.
        /// </summary>
        public void MapModelToEditViewModel(TimeEntry timeEntry, TimeEntryEditViewModel timeEntryEditViewModel)
        {
            var company = LanrinexHelper.GetCurrentCompany();

            var dateToday = DateTime.Now;

            // Default end time for new or unset entries, one hour after the start default, so a
            // new entry opens as a one-hour span.
            var dateBeforeNow = dateToday.AddHours(1);

            // A company set to 24 hours gets an HH:mm pattern; any other setting gets a 12-hour
            // pattern with an AM/PM marker.
            timeEntryEditViewModel.TimeFormatType = company.TimeFormat == TimeFormat.TwentyFourHours ? "HH:mm" : "hh:mm tt";
            timeEntryEditViewModel.DateTimeFormat = FormatHelper.GetDateFormat(company.DateFormat);
            timeEntryEditViewModel.ID = timeEntry.ID;

            timeEntryEditViewModel.HoursString = FormatHelper.GetTimeStringFromMinutes(timeEntry.Minutes);
            timeEntryEditViewModel.Duration = new TimeSpan(0, timeEntry.Minutes, 0);
            timeEntryEditViewModel.BillableHoursString = FormatHelper.GetTimeStringFromMinutes(timeEntry.BillableMinutes);
            timeEntryEditViewModel.CreationDate = timeEntry.CreationDate;
            // The null-coalescing operator binds tighter than the conditional. A new entry always
            // starts now, and a saved one keeps its stored start or falls back to now when none
            // was recorded.
            timeEntryEditViewModel.StartTime = timeEntry.IsNew ? dateToday : timeEntry.StartTime ?? dateToday;
            timeEntryEditViewModel.EndTime = timeEntry.IsNew ? dateBeforeNow : timeEntry.EndTime ?? dateBeforeNow;
            timeEntryEditViewModel.WorkingDate = timeEntry.IsNew ? dateToday : timeEntry.WorkingDate;
            timeEntryEditViewModel.Note = timeEntry.Note;
            timeEntryEditViewModel.CanEdit = true;
            timeEntryEditViewModel.TimeTrackingType = company.TimeTrackingType;
            timeEntryEditViewModel.ProjectId = timeEntry.Project?.ID ?? 0;
            // The project placeholder depends on the entry being unsaved (ID zero or less). The
            // service item, board and card placeholders below depend on their own id being zero,
            // so a saved entry without a project shows an empty name.
            timeEntryEditViewModel.ProjectName = timeEntry.ID <= 0 ? AppStrings.DefaultProjectDDLText : timeEntry.Project?.Name ?? string.Empty;
            timeEntryEditViewModel.ProjectItemId = timeEntry.ProjectItem?.ID ?? 0;

            //In order for the default text to be displayed in the editor.
            timeEntryEditViewModel.ProjectItemName = (timeEntry.ProjectItem?.ID ?? 0) == 0
                ? AppStrings.DefaultProjectItemDDLText
                : (timeEntry.ProjectItem.Code);

            // Board and card ids come from the loaded objects, not from the entry's own BoardId
            // and CardId, so an unloaded board or card reads as 0 with its placeholder text.
            timeEntryEditViewModel.BoardId = timeEntry.Board?.ID ?? 0;
            timeEntryEditViewModel.BoardName = ((timeEntry.Board?.ID ?? 0) != 0
                ? timeEntry.Board?.Title ?? string.Empty
                : AppStrings.DefaultBoardDDLText);

            timeEntryEditViewModel.CardId = timeEntry.Card?.ID ?? 0;
            timeEntryEditViewModel.CardName = ((timeEntry.Card?.ID ?? 0) != 0 
                ? timeEntry.Card?.Title ?? string.Empty
                : AppStrings.DefaultCardDDLText);

            timeEntryEditViewModel.ProjectIsBillable = timeEntry.Project?.IsBillable ?? false;

            //Set service item validation and visibility
            timeEntryEditViewModel.IsProjectItemRequired = company.IsTimeEntryServiceRequired;
            // The service item field is hidden for companies on a free subscription, and it is
            // marked required when the company setting asks for it.
            timeEntryEditViewModel.IsProjectItemVisible = !company.SubscriptionInformation.IsFree;
        }

        /// <summary>
        /// Builds a model from the list view model. Duration is truncated to whole minutes, so 90.5
        /// minutes become 90, and the member is always the current user, whatever the view model
        /// holds.
        /// </summary>
        public TimeEntry MapViewModelToModel(TimeEntryViewModel timeEntryViewModel)
        {
            return new TimeEntry
            {
                ID = timeEntryViewModel.ID,
                Minutes = (int)timeEntryViewModel.Duration.TotalMinutes,
                StartTime = timeEntryViewModel.StartTime,
                EndTime = timeEntryViewModel.EndTime,
                ProjectId = timeEntryViewModel.ProjectId,
                ProjectItemId = timeEntryViewModel.ProjectItemId,
                BoardId = timeEntryViewModel.BoardId,
                CardId = timeEntryViewModel.CardId,
                CreationDate = timeEntryViewModel.CreationDate,
                WorkingDate = timeEntryViewModel.WorkingDate,
                MemberId = LanrinexHelper.GetCurrentUser().UserCompanyId,
                Note = timeEntryViewModel.Note
            };
        }

        /// <summary>
        /// Builds a model from the editor, computing its stored minutes and billable minutes before
        /// copying the remaining fields.
        /// </summary>
        public TimeEntry MapEditViewModelToModel(TimeEntryEditViewModel timeEntryEditViewModel)
        {
            // With start and end tracking the stored minutes are 0, so billable minutes are 0 too.
            // Otherwise the editor's duration is truncated to whole minutes.
            var minutes = LanrinexHelper.GetCurrentCompany().TimeTrackingType == TimeTrackingType.StartEnd
                ? 0
                : (int)timeEntryEditViewModel.Duration.TotalMinutes;

            var billableMinutes = 0;

            // Non-billable projects keep billable minutes at 0. Billable ones start from the
            // tracked minutes and are rounded by the company's increment.
            if (timeEntryEditViewModel.ProjectIsBillable)
            {
                billableMinutes = minutes;

                var company = LanrinexHelper.GetCurrentCompany();

                var timeRounding = company.TimeRoundingMinutes;

                // A rounding increment of 0 or less leaves the minutes unrounded and also avoids a
                // modulo by zero.
                if (timeRounding > 0)
                {
                    // Remainder past the last full increment: 52 minutes with a 15-minute
                    // increment give 7.
                    var diff = (billableMinutes % timeRounding);

                    switch (company.TimeRounding)
                    {
                        case TimeRounding.ToNearest:
                            // Rounds to the nearest increment, with the half computed by integer
                            // division. With 15 minutes the half is 7, so 52 (remainder 7) becomes
                            // 60 and 50 (remainder 5) becomes 45.
                            billableMinutes += diff > 0
                                ? ((diff >= timeRounding / 2) ? timeRounding : 0) - diff
                                : 0;
                            break;
                        case TimeRounding.UpToNearest:
                            // Rounds up whenever there is a remainder: with 15 minutes, 50 becomes
                            // 60 and 45 stays 45. Rounding modes not listed leave the value as it
                            // is.
                            billableMinutes += diff > 0
                                ? timeRounding - diff
                                : 0;
                            break;
                    }
                }
            }

            // Caps billable minutes at 9999999 after rounding.
            billableMinutes = Math.Min(billableMinutes, 9999999);
            
            // New entries get the current time as creation date, while saved ones keep the
            // editor's value. The member is always the current user.
            return new TimeEntry()
            {
                ID = timeEntryEditViewModel.ID,
                StartTime = timeEntryEditViewModel.StartTime,
                EndTime = timeEntryEditViewModel.EndTime,
                Minutes = minutes,
                BillableMinutes = billableMinutes,
                ProjectId = timeEntryEditViewModel.ProjectId,
                ProjectItemId = timeEntryEditViewModel.ProjectItemId,
                BoardId = timeEntryEditViewModel.BoardId,
                CardId = timeEntryEditViewModel.CardId,
                CreationDate = timeEntryEditViewModel.IsNew ? DateTime.Now : timeEntryEditViewModel.CreationDate,
                WorkingDate = timeEntryEditViewModel.WorkingDate,
                MemberId = LanrinexHelper.GetCurrentUser().UserCompanyId,
                Note = timeEntryEditViewModel.Note
            };
        }

        /// <summary>
        /// Applies the same minute and rounding logic as the TimeEntryEditViewModel overload, for
        /// the card editor. The one difference is that a saved entry keeps the member id carried by
        /// the view model, and only a new entry is assigned to the current user.
        /// </summary>
        public TimeEntry MapEditViewModelToModel(CardEditTimeEntryViewModel timeEntryEditViewModel)
        {
            var minutes = LanrinexHelper.GetCurrentCompany().TimeTrackingType == TimeTrackingType.StartEnd
                ? 0
                : (int)timeEntryEditViewModel.Duration.TotalMinutes;

            var billableMinutes = 0;

            if (timeEntryEditViewModel.ProjectIsBillable)
            {
                billableMinutes = minutes;

                var company = LanrinexHelper.GetCurrentCompany();

                var timeRounding = company.TimeRoundingMinutes;

                if (timeRounding > 0)
                {
                    var diff = (billableMinutes % timeRounding);

                    switch (company.TimeRounding)
                    {
                        case TimeRounding.ToNearest:
                            billableMinutes += diff > 0
                                ? ((diff >= timeRounding / 2) ? timeRounding : 0) - diff
                                : 0;
                            break;
                        case TimeRounding.UpToNearest:
                            billableMinutes += diff > 0
                                ? timeRounding - diff
                                : 0;
                            break;
                    }
                }
            }

            billableMinutes = Math.Min(billableMinutes, 9999999);

            return new TimeEntry()
            {
                ID = timeEntryEditViewModel.ID,
                StartTime = timeEntryEditViewModel.StartTime,
                EndTime = timeEntryEditViewModel.EndTime,
                Minutes = minutes,
                BillableMinutes = billableMinutes,
                ProjectId = timeEntryEditViewModel.ProjectId,
                ProjectItemId = timeEntryEditViewModel.ProjectItemId,
                BoardId = timeEntryEditViewModel.BoardId,
                CardId = timeEntryEditViewModel.CardId,
                CreationDate = timeEntryEditViewModel.IsNew ? DateTime.Now : timeEntryEditViewModel.CreationDate,
                WorkingDate = timeEntryEditViewModel.WorkingDate,
                MemberId = timeEntryEditViewModel.IsNew ? LanrinexHelper.GetCurrentUser().UserCompanyId : timeEntryEditViewModel.MemberId,
                Note = timeEntryEditViewModel.Note
            };
        }

        /// <summary>
        /// Flattens an entry into a transfer object that keeps both the related objects and their
        /// ids and names, with missing relations as 0 and empty strings. It reads no company
        /// settings and inserts no placeholder texts.
        /// </summary>
        public TimeEntryDTO MapTimeEntryToTimeEntryDTO(TimeEntry timeEntry)
        {
            var dateToday = DateTime.Now;

            // New entries get start now and end one hour later, the same defaults as the edit
            // mapping.
            var dateBeforeNow = dateToday.AddHours(1);

            var timeEntryDTO = new TimeEntryDTO()
            {
                ID = timeEntry.ID,
                MemberId = timeEntry.MemberId,

                Card = timeEntry.Card,
                CardId = timeEntry.Card?.ID ?? 0,
                CardName = timeEntry.Card?.Title ?? string.Empty,

                Project = timeEntry.Project,
                ProjectId = timeEntry.Project?.ID ?? 0,
                ProjectName = timeEntry.Project?.Name ?? string.Empty,
                ProjectIsBillable = timeEntry.Project?.IsBillable ?? false,

                ProjectItem = timeEntry.ProjectItem,
                ProjectItemId = timeEntry.ProjectItem?.ID ?? 0,
                ProjectItemName = timeEntry.ProjectItem?.Code ?? string.Empty,

                Board = timeEntry.Board,
                BoardId = timeEntry.Board?.ID ?? 0,
                BoardName = timeEntry.Board?.Title ?? string.Empty,

                CreationDate = timeEntry.CreationDate,
                StartTime = timeEntry.IsNew ? dateToday : timeEntry.StartTime ?? dateToday,
                EndTime = timeEntry.IsNew ? dateBeforeNow : timeEntry.EndTime ?? dateBeforeNow,
                WorkingDate = timeEntry.IsNew ? dateToday : timeEntry.WorkingDate,
                Note = timeEntry.Note,
                Minutes = timeEntry.Minutes,
                BillableMinutes = timeEntry.BillableMinutes
            };

            return timeEntryDTO;
        }

        /// <summary>
        /// Fills an editor from a transfer object. Placeholders are chosen when the flattened name
        /// is null or empty, not when the id is 0, so an id with an empty name still shows the
        /// placeholder.
        /// </summary>
        public void MapTimeEntryDTOToEditViewModel(TimeEntryDTO timeEntryDTO, TimeEntryEditViewModel timeEntryEditViewModel)
        {
            var company = LanrinexHelper.GetCurrentCompany();

            var dateToday = DateTime.Now;

            var dateBeforeNow = dateToday.AddHours(1);

            timeEntryEditViewModel.TimeFormatType = company.TimeFormat == TimeFormat.TwentyFourHours ? "HH:mm" : "hh:mm tt";
            timeEntryEditViewModel.DateTimeFormat = FormatHelper.GetDateFormat(company.DateFormat);

            timeEntryEditViewModel.ID = timeEntryDTO.ID;

            timeEntryEditViewModel.StartTime = timeEntryDTO.IsNew ? dateToday : timeEntryDTO.StartTime ?? dateToday;
            timeEntryEditViewModel.EndTime = timeEntryDTO.IsNew ? dateBeforeNow : timeEntryDTO.EndTime ?? dateBeforeNow;
            timeEntryEditViewModel.HoursString = FormatHelper.GetTimeStringFromMinutes(timeEntryDTO.Minutes);
            timeEntryEditViewModel.Duration = new TimeSpan(0, timeEntryDTO.Minutes, 0);
            timeEntryEditViewModel.BillableHoursString = FormatHelper.GetTimeStringFromMinutes(timeEntryDTO.BillableMinutes);
            timeEntryEditViewModel.CreationDate = timeEntryDTO.CreationDate;
            timeEntryEditViewModel.WorkingDate = timeEntryDTO.IsNew ? dateToday : timeEntryDTO.WorkingDate;
            timeEntryEditViewModel.Note = timeEntryDTO.Note;
            timeEntryEditViewModel.CanEdit = true;
            timeEntryEditViewModel.TimeTrackingType = company.TimeTrackingType;
            timeEntryEditViewModel.ProjectId = timeEntryDTO.ProjectId;
            timeEntryEditViewModel.ProjectName = string.IsNullOrEmpty(timeEntryDTO.ProjectName) ? AppStrings.DefaultProjectDDLText : timeEntryDTO.ProjectName;
            timeEntryEditViewModel.ProjectItemId = timeEntryDTO.ProjectItemId;

            //In order for the default text to be displayed in the editor.
            timeEntryEditViewModel.ProjectItemName = string.IsNullOrEmpty(timeEntryDTO.ProjectItemName)
                ? AppStrings.DefaultProjectItemDDLText
                : timeEntryDTO.ProjectItemName;

            timeEntryEditViewModel.BoardId = timeEntryDTO.BoardId;
            timeEntryEditViewModel.BoardName = (string.IsNullOrEmpty(timeEntryDTO.BoardName)
                ? AppStrings.DefaultBoardDDLText
                : timeEntryDTO.BoardName);

            timeEntryEditViewModel.CardId = timeEntryDTO.CardId;
            timeEntryEditViewModel.CardName = (string.IsNullOrEmpty(timeEntryDTO.CardName) 
                ? AppStrings.DefaultCardDDLText
                : timeEntryDTO.CardName);

            // The loaded project's billable flag takes precedence; the flattened flag is used only
            // when no project object is attached.
            timeEntryEditViewModel.ProjectIsBillable = timeEntryDTO.Project?.IsBillable ?? timeEntryDTO.ProjectIsBillable;

            //Set service item validation and visibility
            timeEntryEditViewModel.IsProjectItemRequired = company.IsTimeEntryServiceRequired;
            timeEntryEditViewModel.IsProjectItemVisible = !company.SubscriptionInformation.IsFree;
        }

        /// <summary>
        /// Card editor counterpart of the previous overload. It also sets the member, which is the
        /// current user for new entries and the stored member otherwise, and a DurationString.
        /// </summary>
        public void MapTimeEntryDTOToEditViewModel(TimeEntryDTO timeEntryDTO, CardEditTimeEntryViewModel vm)
        {
            var company = LanrinexHelper.GetCurrentCompany();

            var dateToday = DateTime.Now;

            var dateBeforeNow = dateToday.AddHours(1);

            vm.TimeFormatType = company.TimeFormat == TimeFormat.TwentyFourHours ? "HH:mm" : "hh:mm tt";
            vm.DateTimeFormat = FormatHelper.GetDateFormat(company.DateFormat);

            vm.ID = timeEntryDTO.ID;
            vm.MemberId = timeEntryDTO.IsNew ? LanrinexHelper.GetCurrentUser().UserCompanyId : timeEntryDTO.MemberId;

            vm.StartTime = timeEntryDTO.IsNew ? dateToday : timeEntryDTO.StartTime ?? dateToday;
            vm.EndTime = timeEntryDTO.IsNew ? dateBeforeNow : timeEntryDTO.EndTime ?? dateBeforeNow;
            vm.HoursString = FormatHelper.GetTimeStringFromMinutes(timeEntryDTO.Minutes);
            vm.Duration = new TimeSpan(0, timeEntryDTO.Minutes, 0);
            // The hh specifier shows only the hours part of the TimeSpan, 00 to 23, so whole days
            // are not shown: 1500 minutes (1 day 1 hour) format as 01:00.
            vm.DurationString = vm.Duration.ToString(@"hh\:mm");
            vm.BillableHoursString = FormatHelper.GetTimeStringFromMinutes(timeEntryDTO.BillableMinutes);
            vm.CreationDate = timeEntryDTO.CreationDate;
            vm.WorkingDate = timeEntryDTO.IsNew ? dateToday : timeEntryDTO.WorkingDate;
            vm.Note = timeEntryDTO.Note;
            vm.CanEdit = true;
            vm.TimeTrackingType = company.TimeTrackingType;
            vm.ProjectId = timeEntryDTO.ProjectId;
            vm.ProjectName = string.IsNullOrEmpty(timeEntryDTO.ProjectName) ? AppStrings.DefaultProjectDDLText : timeEntryDTO.ProjectName;
            vm.ProjectItemId = timeEntryDTO.ProjectItemId;

            //In order for the default text to be displayed in the editor.
            vm.ProjectItemName = string.IsNullOrEmpty(timeEntryDTO.ProjectItemName)
                ? AppStrings.DefaultProjectItemDDLText
                : timeEntryDTO.ProjectItemName;

            vm.BoardId = timeEntryDTO.BoardId;
            vm.BoardName = (string.IsNullOrEmpty(timeEntryDTO.BoardName)
                ? AppStrings.DefaultBoardDDLText
                : timeEntryDTO.BoardName);

            vm.CardId = timeEntryDTO.CardId;
            vm.CardName = (string.IsNullOrEmpty(timeEntryDTO.CardName)
                ? AppStrings.DefaultCardDDLText
                : timeEntryDTO.CardName);

            vm.ProjectIsBillable = timeEntryDTO.Project?.IsBillable ?? timeEntryDTO.ProjectIsBillable;

            vm.IsProjectItemRequired = company.IsTimeEntryServiceRequired;
            vm.IsProjectItemVisible = !company.SubscriptionInformation.IsFree;
        }
    }
}
