/*
 * Notification kinds with explicit numbers wherever the sequence jumps, so each name keeps a fixed
 * integer value.
 */
namespace Lanrinex.Models
{
    public enum NotificationCenterType
    {
        StoryTitleChanged,
        StoryMoved,
        StoryDescriptionChanged,
        ComplexityChanged,
        BusinessValueChanged,
        ProjectItemChanged,
        DoneDateChanged,
        PlannedStartDateChanged,
        StartDateChanged,
        PlannedEndDateChanged,
        EstimatedTimeChanged,
        StoryDeleted,
        /// <summary>
        /// Implicit values run from 0 to 12 here, so MemberCreatedForBoard is 12 and 13 is unused.
        /// </summary>
        MemberCreatedForBoard,

        ListTitleChanged = 14,
        ListMoved = 18,
        ListDeleted,
        ListArchived,
        ArchivedListRestored,

        InvoiceViewed = 23,
        InvoiceGenerated,
        InvoicePaymentReceived,
        EstimateViewed = 27,
        EstimateAccepted,

        CardCreated = 29,
        TimeSheetApproved,
        /// <summary>
        /// Values are set out of order: TimeSheetApproved is 30, TimeSheetApprovedByDay 65,
        /// TimesheetRejected 31 and TimeSheetRejectedByDay 66. Inserting a member inside an
        /// implicit run renumbers every member after it up to the next explicit value.
        /// </summary>
        TimeSheetApprovedByDay = 65,
        TimesheetRejected = 31,
        TimeSheetRejectedByDay = 66,
        FirstLogin = 32,
        TaskAdded,
        TaskDeleted = 35,
        TaskAssigned = 37,
        TaskStatusModified,
        CheckListItemCreated,
        CheckListItemChecked = 42,
        CheckListItemUnchecked,
        StoryAttachmentAdded,
        StoryAttachmentDeleted,
        StoryAttachmentSetAsCover,
        StoryAttachmentUnsetAsCover,
        StoryNoteCreated,

        SubscriptionDowngraded = 51,
        SubscriptionUpgraded,

        /// <summary>
        /// Values continue implicitly from 52, so CommentMention is 53 and TaskOverdue is 59.
        /// </summary>
        CommentMention,

        ExpenseApproved,
        ExpenseRejected,

        TaskNewLabelAssigned,

        AssignedToTask,
        AssignedToSubTask,

        TaskOverdue,

        ApprovedTimeEntryModified = 64,

        SubscriptionMemberModified = 67,
        SubscriptionCreated,
        SubscriptionRenewed,
        ProjectBudgetAlertReached,
        SubmittedTimeEntryModified,

        /// <summary>
        /// AssignedToProject follows SubmittedTimeEntryModified at 71, so it is 72.
        /// </summary>
        AssignedToProject
    }
}
