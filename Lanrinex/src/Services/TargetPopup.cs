/*
 * Popup targets: lookups for projects, project items, boards, board lists, cards and customers,
 * card detail popups, a time picker, and project edit, member assignment and priority popups.
 */
namespace Lanrinex.Services
{
    public enum TargetPopup
    {
        LookupProjects,
        LookupProjectItems,
        LookupBoardLists,
        LookupBoards,
        LookupCards,

        CardMembers,
        CardDescription,
        CardLabels,
        CardSubtaskStatus,
        CardSubtaskAssignMember,
        CardSubtaskDescription,
        CardChecklistDescription,
        CardChecklistItemDescription,
        CardNoteDescription,
        CardAttachmentDescription,
        CardAttachementImage,
        CardTimeEntryEdit,

        TimePicker,
        LookupCustomers,
        ProjectEdit,
        ProjectAssignMembers,
        CardPriority
    }
}
