using System;
using Xamarin.Forms;
using Lanrinex.Resources;
using Lanrinex.Support;
using Lanrinex.Models;
using Lanrinex.Services.Interfaces;

namespace Lanrinex.ViewModels
{
	public class NotificationViewModel : BaseViewModel
	{
		#region [ Fields ]
		private DateTime _creationDate;
		private string _notificationBody;
		private UserProfileViewModel _notificationSender;
		private UserProfileViewModel _notificationReceiver;
		private string _notificationTaskTitle;
		private DateTime? _readDate;
		private DateTime? _viewDate;
		private string _message;
		private string _notificationPreviousValue;
		private string _entityUrl;
		private int _entityId;
		private NotificationCenterType _messageType;

		#endregion


		#region [ Public properties ]

		public DateTime CreationDate
		{
			get => _creationDate;
			set => SetProperty(ref _creationDate, value);
		}

		public DateTime? ReadDate
		{
			get => _readDate;
			set
			{
				// IsRead and NotificationStateColor are computed from ReadDate, so their change
				// must be raised here too, or bound views keep showing the old read state.
				SetProperty(ref _readDate, value);
				OnPropertyChanged("IsRead");
				OnPropertyChanged("NotificationStateColor");
			}
		}

		public DateTime? ViewDate
		{
			get => _viewDate;
			set => SetProperty(ref _viewDate, value);
		}

		public string Body
		{
			get => _notificationBody;
			set
			{
				SetProperty(ref _notificationBody, value);
			}
		}

		public string PreviousValue
		{
			get => _notificationPreviousValue;
			set => SetProperty(ref _notificationPreviousValue, value);
		}

		public string TaskTitle
		{
			get => _notificationTaskTitle;
			set => SetProperty(ref _notificationTaskTitle, value);
		}

		public string Message
		{
			get => _message;
			set => SetProperty(ref _message, value);
		}

		public string EntityURL
		{
			get => _entityUrl;
			set => SetProperty(ref _entityUrl, value);

		}

		public int EntityId
		{
			get => _entityId;
			set => SetProperty(ref _entityId, value);
		}

		public UserProfileViewModel SenderMember
		{
			get => _notificationSender;
			set => SetProperty(ref _notificationSender, value);
		}

		public UserProfileViewModel ReceiverMember
		{
			get => _notificationReceiver;
			set => SetProperty(ref _notificationReceiver, value);
		}

		/// <summary>
		/// A null date and DateTime.MinValue both count as not viewed; only a later date marks the
		/// item viewed.
		/// </summary>
		public bool IsViewed => ViewDate.GetValueOrDefault(DateTime.MinValue) > DateTime.MinValue;

		/// <summary>
		/// A null date and DateTime.MinValue both count as unread.
		/// </summary>
		public bool IsRead => ReadDate.GetValueOrDefault(DateTime.MinValue) > DateTime.MinValue;

		/// <summary>
		/// Both resource keys must exist in the application resources and hold a Color, or the
		/// lookup or cast throws when this is read.
		/// </summary>
		public string NotificationStateColor => IsRead ? ((Color)Application.Current.Resources["NavigationPrimary"]).ToHex() : ((Color)Application.Current.Resources["AccentDimColor"]).ToHex();

		public NotificationCenterType MessageType
		{
			get => _messageType;
			set => SetProperty(ref _messageType, value);
		}
		#endregion


	}
}
