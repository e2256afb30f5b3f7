/*
 * A view model for a notifications screen. It loads notifications from INotificationService one
 * page at a time, maps each to a NotificationViewModel and keeps them in a bound
 * ObservableCollection. SignalR hub events insert, remove or mark items on the main thread as they
 * arrive. Commands cover opening, deleting, marking all as read, deleting all, pull-to-refresh and
 * loading more on scroll. IsBusy gates the commands that have a can-execute predicate. Successful
 * changes send "ReloadMenu" through MessagingCenter.
 */
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
	public class NotificationsViewModel : BaseViewModel
	{

		#region [ Fields ]

		private readonly INotificationService _notificationService;
		private readonly INavigationService _navigationService;

		private bool _displayNoData;
		private bool _isRefreshing;
		/// <summary>
		/// Item count from the last successful page. CanExecuteThresholdReached needs exactly 20
		/// here, and a failed load leaves it unchanged.
		/// </summary>
		private int _lastLoadedCount;
		/// <summary>
		/// 1-based page number for the next request. It is reset to 1 on each full reload and
		/// advanced only when a page loads successfully.
		/// </summary>
		private int _nextPageToLoad;
		private ObservableCollection<NotificationViewModel> _notifications;
		/// <summary>
		/// Only NotificationCreated reads this list, to decide which pushed notifications enter the
		/// list. MarkAllAsRead and DeleteAll pass their own list with the same two types.
		/// </summary>
		private List<NotificationCenterType> _filteredNotificationTypes;
		private bool _isBusy;
		private AsyncCommand<NotificationViewModel> _selectNotificationCommand;
		private AsyncCommand<NotificationViewModel> _deleteNotificationCommand;
		private AsyncCommand _markAllAsReadCommand;
		private AsyncCommand _deleteAllCommand;
		private AsyncCommand _actionSheetCommand;
		private Command _refreshNotificationsCommand;
		private AsyncCommand _thresholdReachedCommand;


		#endregion

		#region [ Public properties ]

		public bool IsBusy
		{
			get => _isBusy;
			// Changing the flag re-evaluates the four commands that have predicates.
			// MarkAllAsRead, DeleteAll and ActionSheet have none, so IsBusy does not disable them.
			set
			{
				SetProperty(ref _isBusy, value);
				RefreshCanExcuteCommand();
			}
		}

		/// <summary>
		/// The Xamarin.Forms Command uses ChangeCanExecute, while AsyncCommand uses
		/// RaiseCanExecuteChanged. All four command properties must be assigned before IsBusy is
		/// first set.
		/// </summary>
		private void RefreshCanExcuteCommand()
		{
			RefreshNotificationsCommand.ChangeCanExecute();
			SelectNotificationCommand.RaiseCanExecuteChanged();
			DeleteNotificationCommand.RaiseCanExecuteChanged();
			ThresholdReachedCommand.RaiseCanExecuteChanged();
		}

		public bool IsRefreshing
		{
			get => _isRefreshing;
			set => SetProperty(ref _isRefreshing, value);
		}

		public bool DisplayNoData
		{
			get => _displayNoData;
			set => SetProperty(ref _displayNoData, value);
		}

		public ObservableCollection<NotificationViewModel> Notifications
		{
			get => _notifications;
			set => SetProperty(ref _notifications, value);
		}

		public NotificationsViewModel(INotificationService notificationService, INavigationService navigationService)
		{
			_notificationService = notificationService;
			_navigationService = navigationService;
			// Commands are created before the load at the end of the constructor starts, because
			// that load sets IsBusy and therefore touches these commands.
			SelectNotificationCommand = new AsyncCommand<NotificationViewModel>(ExecuteSelectEntry, CanExecuteSelectEntry);
			DeleteNotificationCommand = new AsyncCommand<NotificationViewModel>(ExecuteDeleteEntry, CanExecuteDeleteEntry);
			RefreshNotificationsCommand = new Command(RefreshNotifications, CanExecuteRefreshNotifications);
			ThresholdReachedCommand = new AsyncCommand(ThresholdReached, CanExecuteThresholdReached);
			MarkAllAsReadCommand = new AsyncCommand(ExecuteMarkAllAsRead);
			DeleteAllCommand = new AsyncCommand(ExecuteDeleteAll);
			ActionSheetCommand = new AsyncCommand(ExecuteActionSheet);
			_filteredNotificationTypes = new List<NotificationCenterType> { NotificationCenterType.CommentMention, NotificationCenterType.AssignedToTask };


			// The collection must exist before InitializeNotificationsList calls Clear on it.
			Notifications = new ObservableCollection<NotificationViewModel>();
			// The constructor does not wait for the load. The list fills in later, once the first
			// page returns.
			TaskUtilities.FireAndForgetSafeAsync(InitializeNotificationsList());
		}

		/// <summary>
		/// Used by the constructor and by pull-to-refresh. It resets paging, empties the list and
		/// adds page 1 in the order LoadNotifications returns.
		/// </summary>
		private async Task InitializeNotificationsList()
		{
			try
			{
				IsBusy = true;
				_nextPageToLoad = 1;
				// Setting the count to 0 disables ThresholdReachedCommand until page 1 comes back
				// with 20 items.
				_lastLoadedCount = 0;
				Notifications.Clear();
				var notifications = await LoadNotifications(_nextPageToLoad);

				//Inform to main menu before add notification to observable list
				MessagingCenter.Send<NotificationsViewModel>(this, "ReloadMenu");

				foreach (var nvm in notifications)
				{
					Notifications.Add(nvm);
				}

				LanrinexHelper.Notifications = false;
			}

			finally
			{
				IsBusy = false;
			}
		}

		/// <summary>
		/// Returns the mapped page and updates the paging counters. For example, page 1 returns 20
		/// items, so the next page becomes 2 and scrolling is enabled. Page 2 then returns 7, so
		/// the next page becomes 3 and scrolling stops.
		/// </summary>
		private async Task<ObservableCollection<NotificationViewModel>> LoadNotifications(int pageToLoad)
		{
			try
			{
				IsBusy = true;
				var mapper = new NotificationMapper();

				// The user's company id comes from LanrinexHelper.GetCurrentUser on every call.
				var response = await _notificationService.GetNotificationsByUser(LanrinexHelper.GetCurrentUser().UserCompanyId, true, pageToLoad);

				if (response.IsSuccess)
				{
					_nextPageToLoad++;
					// Every page updates this, so an empty page stops further paging.
					_lastLoadedCount = response.Value.Count;
					if (response.Value.Count > 0)
					{
						DisplayNoData = false;
						return new ObservableCollection<NotificationViewModel>(
							response.Value.Select(i => mapper.MapModelToViewModel(i)).OrderByDescending(x=>x.CreationDate).ToList());

					}
				}
				else
				{
					// On failure the error is shown and the counters stay as they were, so the
					// same page is requested again next time.
					_navigationService.DisplayMessage(response.GetErrorMessages());
				}
				// An empty or failed page 1 shows the no-data state. An empty later page sets it
				// to false, so the items already loaded stay visible.
				DisplayNoData = pageToLoad == 1;
				return new ObservableCollection<NotificationViewModel>();
				}
			finally
			{
				IsBusy = false;
			}
		}

		//THIS IS WHERE WE LISTEN TO THE EVENTS SENT BY SIGNALR
		protected override void InitializeSignalR()
		{
			// If the hub proxy is null, no handlers are registered and the list changes only on
			// reload or through this screen's own commands.
			var hubProxy = SignalRClient.GetLanrinexHub(SignalRClient.HubName.UserCompany);

			if (hubProxy != null)
			{
				// Hub callbacks may arrive off the UI thread, so every handler queues its list
				// changes through MainThread.BeginInvokeOnMainThread.
				hubProxy.On<int>("NotificationRead", (notificationId) =>
				{
					NotificationRead(notificationId);
				});

				hubProxy.On<int, bool>("NotificationDeleted", (notificationId, isAdmin) =>
				{
					NotificationDeleted(notificationId, isAdmin);
				});

				hubProxy.On<int>("NotificationCreated", async (notificationId) =>
				{
					await NotificationCreated(notificationId);
				});


			}
		}

		/// <summary>
		/// The hub sends only an id, so the full notification is fetched. It is inserted at the top
		/// only if its type is in _filteredNotificationTypes; any other type is ignored.
		/// </summary>
		private async Task NotificationCreated(int notificationId)
		{
			try
			{
				//we go to the server to get the notificationDetails
				MainThread.BeginInvokeOnMainThread(() => IsBusy = true);
				var mapper = new NotificationMapper();

				var result = await _notificationService.Get(notificationId);

				// The result is checked inside the queued action, so the success branch and the
				// error branch both run on the main thread.
				MainThread.BeginInvokeOnMainThread(() =>
				{
					if (result.IsSuccess)
					{
						var notificationViewModel = mapper.MapModelToViewModel(result.Value);

						if (_filteredNotificationTypes.Contains(notificationViewModel.MessageType))
						{
							Notifications.Insert(0, notificationViewModel);
						}
					}
					else
					{
						_navigationService.DisplayMessage(result.GetErrorMessages());
					}
				});
			}
			finally
			{
				// This reset is queued after the insert, so it runs after the insert has run.
				MainThread.BeginInvokeOnMainThread(() => IsBusy = false);
			}
		}

		private void NotificationDeleted(int notificationId, bool isAdmin)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				// Only items already loaded can match. A notification on a page that was never
				// fetched is ignored.
				var notification = Notifications.FirstOrDefault(x => x.ID == notificationId);
				if (notification != null)
				{
					Notifications.Remove(notification);
				}
			});
		}

		private void NotificationRead(int notificationId)
		{
			MainThread.BeginInvokeOnMainThread(() =>
			{
				var notification = Notifications.FirstOrDefault(x => x.ID == notificationId);
				if (notification != null)
				{
					// The read time is the device clock at the moment the event arrives.
					notification.ReadDate = DateTime.Now;
				}
			});
		}
		#endregion

		#region [ Commands ]


		public AsyncCommand<NotificationViewModel> SelectNotificationCommand
		{
			get => _selectNotificationCommand;
			set => SetProperty(ref _selectNotificationCommand, value);
		}

		private bool CanExecuteSelectEntry(NotificationViewModel selectedNotification) => selectedNotification != null && selectedNotification.CanEdit && !IsBusy;

		/// <summary>
		/// Navigates to the card screen tab that matches the type, then marks the item read on the
		/// server. A type outside the two cases skips navigation but is still marked read. The
		/// local ReadDate is not changed here; it changes only through the NotificationRead event
		/// or mark-all.
		/// </summary>
		private async Task ExecuteSelectEntry(NotificationViewModel selectedNotification)
		{
			// Notifications can be multiple types and we navigate to the apporpiate income screen related to each type of notification
			switch (selectedNotification.MessageType)
			{
				// Notification type related to a im-comment on a certain card
				case NotificationCenterType.CommentMention:
					await _navigationService.NavigateToPage(TargetPage.CardEdit, true, selectedNotification.EntityId, CardEditSelectIndex.Discussion);
					break;

				// Notification type related to when a new card is created or assigned to a card and selected
				case NotificationCenterType.AssignedToTask:
					await _navigationService.NavigateToPage(TargetPage.CardEdit, true, selectedNotification.EntityId, CardEditSelectIndex.CardInfo);
					break;
			}
			await _notificationService.MarkAsRead(selectedNotification.ID);
			MessagingCenter.Send<NotificationsViewModel>(this, "ReloadMenu");
		}

		public AsyncCommand<NotificationViewModel> DeleteNotificationCommand
		{
			get => _deleteNotificationCommand;

			set => SetProperty(ref _deleteNotificationCommand, value);
		}

		private bool CanExecuteDeleteEntry(NotificationViewModel selectedNotification) => selectedNotification != null && selectedNotification.CanEdit && !IsBusy;

		private async Task ExecuteDeleteEntry(NotificationViewModel selectedNotification)
		{
			try
			{
				// The confirmation is awaited before IsBusy is set. On cancel, the finally block
				// still resets IsBusy to false.
				var confirm = await Application.Current.MainPage.DisplayAlert(AppStrings.NotificationDeleteTitle, AppStrings.Notification_DeleteConfirmBody, AppStrings.ConfirmationDeleteButtonLabel, AppStrings.ConfirmationCancelButtonLabel);
				if (confirm)
				{
					IsBusy = true;
					var response = await _notificationService.Delete(selectedNotification.ID);

					if (response.IsSuccess)
					{
						// The item is found by ID in the current list. If a NotificationDeleted
						// event has already removed it, Remove receives null and returns false.
						var notification = Notifications.FirstOrDefault(X => X.ID == selectedNotification.ID);

						Notifications.Remove(notification);
						if (Notifications.Count < 1)
						{
							DisplayNoData = true;
						}
						_navigationService.DisplayMessage(AppStrings.NotificationDeletedSuccessfully);
						MessagingCenter.Send<NotificationsViewModel>(this, "ReloadMenu");
					}
					else
					{
						_navigationService.DisplayMessage(response.GetErrorMessages());
					}
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		public AsyncCommand MarkAllAsReadCommand
		{
			get => _markAllAsReadCommand;

			set => SetProperty(ref _markAllAsReadCommand, value);
		}

		private async Task ExecuteMarkAllAsRead()
		{
			try
			{
				var confirm = await Application.Current.MainPage.DisplayAlert(AppStrings.NotificationsMarkAllAsReadTitle, AppStrings.Notifications_MarkAllAsReadConfirmBody, AppStrings.ConfirmationConfirmButtonLabel, AppStrings.ConfirmationCancelButtonLabel);

				if (confirm)
				{
					IsBusy = true;
					var response = await _notificationService.MarkAllAsRead(new List<NotificationCenterType> { NotificationCenterType.CommentMention, NotificationCenterType.AssignedToTask });

					if (response.IsSuccess)
					{
						// The ReadDate updates are queued, so the success message and "ReloadMenu"
						// can run before they apply.
						MainThread.BeginInvokeOnMainThread(() =>
						{
							foreach (var notification in Notifications)
							{
								notification.ReadDate = DateTime.Now;
							}
						});

						_navigationService.DisplayMessage(AppStrings.NotificationsMarkedAllAsReadSuccessfully);
						MessagingCenter.Send<NotificationsViewModel>(this, "ReloadMenu");
					}
					else
					{
						_navigationService.DisplayMessage(response.GetErrorMessages());
					}
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		public AsyncCommand DeleteAllCommand
		{
			get => _deleteAllCommand;

			set => SetProperty(ref _deleteAllCommand, value);
		}

		private async Task ExecuteDeleteAll()
		{
			try
			{
				var confirm = await Application.Current.MainPage.DisplayAlert(AppStrings.NotificationsDeleteAllTitle, AppStrings.Notifications_DeleteAllConfirmBody, AppStrings.ConfirmationDeleteButtonLabel, AppStrings.ConfirmationCancelButtonLabel);
				if (confirm)
				{
					IsBusy = true;
					var response = await _notificationService.DeleteAll(new List<NotificationCenterType> { NotificationCenterType.CommentMention, NotificationCenterType.AssignedToTask });

					if (response.IsSuccess)
					{

						// The collection is replaced rather than cleared. The property setter
						// raises the change, so the bound view switches to the empty list.
						Notifications = new ObservableCollection<NotificationViewModel>();
						DisplayNoData = true;

						_navigationService.DisplayMessage(AppStrings.NotificationsDeletedAllSuccessfully);
						MessagingCenter.Send<NotificationsViewModel>(this, "ReloadMenu");
					}
					else
					{
						_navigationService.DisplayMessage(response.GetErrorMessages());
					}
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		public AsyncCommand ActionSheetCommand
		{
			get => _actionSheetCommand;

			set => SetProperty(ref _actionSheetCommand, value);
		}

		private async Task ExecuteActionSheet()
		{
			// The returned button title is compared with the two option strings. Cancel or
			// dismissing the sheet matches neither, so nothing runs.
			string action = await Application.Current.MainPage.DisplayActionSheet("Action", AppStrings.Action_Cancel, null, AppStrings.Notifications_MarkAllAsRead, AppStrings.Notifications_DeleteAll);
			if (action == AppStrings.Notifications_MarkAllAsRead)
			{
				await ExecuteMarkAllAsRead();
			}

			if (action == AppStrings.Notifications_DeleteAll)
			{
				await ExecuteDeleteAll();
			}
		}

		public Command RefreshNotificationsCommand
		{
			get => _refreshNotificationsCommand;
			set => SetProperty(ref _refreshNotificationsCommand, value);
		}

		/// <summary>
		/// Always true, so refresh stays enabled while busy, even though RefreshCanExcuteCommand
		/// raises its change.
		/// </summary>
		private bool CanExecuteRefreshNotifications() => true;

		private void RefreshNotifications()
		{
			// IsRefreshing is cleared at once, before the reload finishes. The reload runs
			// fire-and-forget, with IsBusy set while it is in flight.
			IsRefreshing = false;
			TaskUtilities.FireAndForgetSafeAsync(InitializeNotificationsList());
		}

		public AsyncCommand ThresholdReachedCommand
		{
			get => _thresholdReachedCommand;
			set => SetProperty(ref _thresholdReachedCommand, value);
		}

		/// <summary>
		/// Enabled only when the last successful page returned exactly 20 items and no load is
		/// running. A page of 19 or 0 items stops further paging until the next full reload.
		/// </summary>
		private bool CanExecuteThresholdReached() => _lastLoadedCount == 20 && !IsBusy;

		/// <summary>
		/// Loads _nextPageToLoad and appends it to the end of the list. A failed or empty page adds
		/// nothing.
		/// </summary>
		private async Task ThresholdReached()
		{
			try
			{
				IsBusy = true;
				var notifications = await LoadNotifications(_nextPageToLoad);
				foreach (var nvm in notifications)
				{
					Notifications.Add(nvm);
				}
			}
			finally
			{
				IsBusy = false;
			}
		}

		#endregion
	}
}
