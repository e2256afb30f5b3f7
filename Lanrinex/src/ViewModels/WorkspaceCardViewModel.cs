/*
 * Bindable summary of one card for a workspace listing. It holds the card's title and sequence
 * number along with the names, colours and IDs of its project, board and board list. Every
 * property is a backing field exposed through SetProperty. No value is derived from another, so
 * callers must keep the names and IDs consistent.
 */
using System;
namespace Lanrinex.ViewModels
{
    public class WorkspaceCardViewModel : BaseViewModel
    {
        private string _cardTitle;

        /// <summary>
        /// SequenceNumber is stored as a string, so any formatting happens before assignment.
        /// </summary>
        private string _sequenceNumber;

        private string _projectName;

        private string _projectColor;

        private string _boardTitle;

        private string _boardListTitle;

        private string _boardListColor;

        /// <summary>
        /// DueDate is nullable, so a card without a due date holds null rather than a default date.
        /// </summary>
        private DateTime? _dueDate;

        /// <summary>
        /// The three IDs are ints, so unset ones read as 0, and nothing checks that they match the
        /// stored names.
        /// </summary>
        private int _boardListId;

        private int _projectId;

        private int _boardId;

        public string CardTitle
        {
            get => _cardTitle;
            set => SetProperty(ref _cardTitle, value);
        }
        public string SequenceNumber
        {
            get => _sequenceNumber;
            set => SetProperty(ref _sequenceNumber, value);
        }
        public int ProjectId
        {
            get => _projectId;
            set => SetProperty(ref _projectId, value);
        }
        public string ProjectName
        {
            get => _projectName;
            set => SetProperty(ref _projectName, value);
        }
        public string ProjectColor
        {
            get => _projectColor;
            set => SetProperty(ref _projectColor, value);
        }
        public int BoardId
        {
            get => _boardId;
            set => SetProperty(ref _boardId, value);
        }
        public string BoardTitle
        {
            get => _boardTitle;
            set => SetProperty(ref _boardTitle, value);
        }
        public string BoardListTitle
        {
            get => _boardListTitle;
            set => SetProperty(ref _boardListTitle, value);
        }
        public string BoardListColor
        {
            get => _boardListColor;
            set => SetProperty(ref _boardListColor, value);
        }
        public int BoardListId
        {
            get => _boardListId;
            set => SetProperty(ref _boardListId, value);
        }
        public DateTime? DueDate
        {
            get => _dueDate;
            set => SetProperty(ref _dueDate, value);
        }
    }
}
