namespace Lanrinex.Models
{
    /// <summary>
    /// Status values a card subtask can hold; the order sets the underlying values.
    /// </summary>
    public enum CardSubtaskStatus
    {
        ToDo,
        InProgress,
        Done,
        Blocked
    }
}
