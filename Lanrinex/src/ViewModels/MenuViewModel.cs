using Lanrinex.Mappers;
using Lanrinex.Models;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Lanrinex.ViewModels
{
	/// <summary>
	/// Side menu view model. Shows the current user's profile, the company name and the
	/// unread-notification badge. Lists the menu items the subscription allows.
	/// </summary>
	public class MenuViewModel : BaseViewModel
	{
		#region [ Fields ]

		private readonly IAccountService _accountService;
		private readonly INotificationService _notificationService;
		private readonly INavigationService _navigationService;

		private ObservableCollection<MenuItemViewModel> _menuItems;
		private UserProfileViewModel _userProfile;
		private string _currentCompanyName;
		private int _activeNotificationCount;
		private bool _displayActiveNotificationCount;

		#endregion

		#region [ Public properties ]

		public int ActiveNotificationCount
		{
			get => _activeNotificationCount;
			set
			{
				SetProperty(ref _activeNotificationCount, value);
				// Keeps the badge flag in step with the count; the badge shows only for a count
				// above zero.
				DisplayActiveNotificationCount = value > 0;
			}
		}

		public bool DisplayActiveNotificationCount
		{
			get => _displayActiveNotificationCount;
			set => SetProperty(ref _displayActiveNotificationCount, value);
		}

		public MenuViewModel(IAccountService accountService, INotificationService notificationService, INavigationService navigationService)
		{
			_accountService = accountService;
			_navigationService = navigationService;
			_notificationService = notificationService;
			SelectMenuCommand = new Support.EventToCommand.RelayCommand(ExecuteSelectMenu, CanExecuteSelectMenu);
			MenuItems = new ObservableCollection<MenuItemViewModel>();
			// LoadMenuInfo is async void and not awaited, so the menu stays empty until it
			// finishes.
			LoadMenuInfo();

			// One subscription per sender type, because MessagingCenter matches messages on the
			// sender's type.
			MessagingCenter.Subscribe<App>(this, "ReloadMenu", ReloadMenu);
			MessagingCenter.Subscribe<NotificationsViewModel>(this, "ReloadMenu", ReloadMenu);
			MessagingCenter.Subscribe<LoginViewModel>(this, "ReloadMenu", ReloadMenu);

		}

		private void ReloadMenu(object obj)
		{
			// Live events send this off the main thread, where the menu list may not be rebuilt.
			MainThread.BeginInvokeOnMainThread(LoadMenuInfo);
		}

		/// <summary>
		/// Collection of related menu items.
		/// </summary>
		public ObservableCollection<MenuItemViewModel> MenuItems
		{
			get => _menuItems;
			set => SetProperty(ref _menuItems, value);
		}

		public UserProfileViewModel UserProfile
		{
			get => _userProfile;
			set => SetProperty(ref _userProfile, value);
		}

		public string CurrentCompanyName
		{
			get => _currentCompanyName;
			set => SetProperty(ref _currentCompanyName, value);
		}
		#endregion

		#region [ Private methods ]

		/// <summary>
		/// Loads the profile, then the company name, then starts the notification count without
		/// awaiting it. The menu is therefore built before the count arrives.
		/// </summary>
		private async void LoadMenuInfo()
		{
			var userProfileMapper = new UserProfileMapper();
			var profileResponse = await _accountService.GetUserProfileAsync();
			// A failed or empty profile load keeps the previous UserProfile.
			if (profileResponse != null && profileResponse.IsSuccess && profileResponse.Value != null)
			{
				UserProfile = userProfileMapper.MapModelToUserProfileViewModel(profileResponse.Value);
			}
			var company = LanrinexHelper.GetCurrentCompany();
			CurrentCompanyName = company.Name;
			GetNotifications();

			BuildMenu(company);
		}




		private void BuildMenu()
		{
			BuildMenu(LanrinexHelper.GetCurrentCompany());
		}

		private async void GetNotifications()
		{
			IsBusy = true;
			var response = await _notificationService.GetNotificationsByUser(LanrinexHelper.GetCurrentUser().UserCompanyId, false);
			if (response.IsSuccess)
			{

				if (response.Value != null)
				{
					// Unread means neither read nor viewed. For example, three notifications where
					// one is read, one viewed and one neither give a count of 1.
					ActiveNotificationCount = response.Value.Count(x => x.ReadDate == null && x.ViewDate == null);

					// NotificationsViewModel sets this shared flag back to false once it has shown
					// its list.
					LanrinexHelper.Notifications = ActiveNotificationCount > 0;
				}
			}
			else
			{
				_navigationService.DisplayMessage(response.GetErrorMessages());
			}
			IsBusy = false;
		}

		/// <summary>
		/// A free subscription hides Time tracking. A company without subscription information is
		/// treated as not free.
		/// </summary>
		private void BuildMenu(Company currentCompany)
		{
			bool isSubscriptionFree = false;

			if (currentCompany.SubscriptionInformation != null)
			{
				isSubscriptionFree = currentCompany.SubscriptionInformation.IsFree;
			}


			var menuItemViewModels = new ObservableCollection<MenuItemViewModel>
			{
				new MenuItemViewModel { Type = MenuItemType.Workspace, Title = AppStrings.Menu_Workspace, Icon = ((char)0xE0EE).ToString() },
				new MenuItemViewModel { Type = MenuItemType.Projects, Title = AppStrings.Menu_Projects, Icon = ((char)0xEB3F).ToString() },
				new MenuItemViewModel { Type = MenuItemType.TimeTracking, Title = AppStrings.Menu_TimeTracking, Icon = ((char)0xE192).ToString(), IsDisabled = isSubscriptionFree },
				new MenuItemViewModel { Type = MenuItemType.Notifications, Title = AppStrings.Menu_Notifications, Icon = ((char)0xE7F4).ToString(),IncludeBubbleCount = true },
				new MenuItemViewModel { Type = MenuItemType.Search, Title = AppStrings.Menu_Search, Icon = ((char)0xE8B6).ToString() },
				new MenuItemViewModel { Type = MenuItemType.Settings, Title = AppStrings.Menu_Settings, Icon = ((char)0xE8B8).ToString() },
				new MenuItemViewModel { Type = MenuItemType.HelpCenter, Title = AppStrings.Menu_HelpCenter, Icon = ((char)0xE8FD).ToString() }
			};

			// The existing collection is cleared and refilled rather than replaced, so bound views
			// keep the same instance.
			MenuItems.Clear();
			foreach (var item in menuItemViewModels.Where(x => !x.IsDisabled))
			{
				MenuItems.Add(item);
			}
		}

		#endregion
		#region [ Commands ]

		private bool CanExecuteSelectMenu(object selectedItem) => true;

		private void ExecuteSelectMenu(object selectedItem)
		{
			// The parameter must be a MenuItemViewModel; any other type throws here.
			switch (((MenuItemViewModel)selectedItem).Type)
			{
				case MenuItemType.Workspace:
					_navigationService.NavigateToPage(TargetPage.Workspace, false);
					break;
				case MenuItemType.Projects:
					_navigationService.NavigateToPage(TargetPage.Projects, false);
					break;
				case MenuItemType.TimeTracking:
					_navigationService.NavigateToPage(TargetPage.Main, false);
					break;
				case MenuItemType.Notifications:
					_navigationService.NavigateToPage(TargetPage.Notifications, false);
					break;
				case MenuItemType.Search:
					_navigationService.NavigateToPage(TargetPage.Search, false);
					break;
				case MenuItemType.Settings:
					_navigationService.NavigateToPage(TargetPage.Settings, false);
					break;
				case MenuItemType.HelpCenter:
					// Opens the help link outside the app; the returned task is not awaited.
					Launcher.OpenAsync(AppStrings.HelpCenterURL);
					break;
				case MenuItemType.About:
				default:
					break;
			}
		}

		public Support.EventToCommand.RelayCommand SelectMenuCommand { get; set; }

		#endregion
	}
}
