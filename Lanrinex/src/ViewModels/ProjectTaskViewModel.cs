/*
 * Holds the display state of one project task card: a title, order, sequence number, status id, an
 * optional due date and a separate due-date string. Each setter passes the new value to the base
 * class's SetProperty.
 */
using System;
namespace Lanrinex.ViewModels
{
    public class ProjectTaskViewModel : BaseViewModel
	{
		#region Properties

		string _cardTitle;
		public string CardTitle
		{
			get => _cardTitle;
			set => SetProperty(ref _cardTitle, value);
		}

		int _order;
		public int Order
		{
			get => _order;
			set => SetProperty(ref _order, value);
		}

		int _sequenceNumber;
		public int SequenceNumber
		{
			get => _sequenceNumber;
			set => SetProperty(ref _sequenceNumber, value);
		}

		int _statusId;
		public int StatusId
		{
			get => _statusId;
			set => SetProperty(ref _statusId, value);
		}

		/// <summary>
		/// Nullable, so a task may have no due date; DueDateDisplay is not derived from it here and
		/// is set on its own.
		/// </summary>
		DateTime? _dueDate;
		public DateTime? DueDate
		{
			get => _dueDate;
			set => SetProperty(ref _dueDate, value);
		}

		string _dueDateDisplay;
		public string DueDateDisplay
		{
            get => _dueDateDisplay;
            set => SetProperty(ref _dueDateDisplay, value);
		}

        #endregion
    }
}
