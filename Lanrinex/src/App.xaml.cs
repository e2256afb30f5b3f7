/*
 * Starts the Xamarin.Forms application. It registers service implementations as single instances
 * in an Autofac container, builds that container once into a static field, and chooses the first
 * page from the stored login, company and subscription state. LoadPage and OnResume walk the same
 * decision chain: no login leads to the login page, no company to the company list, and an expired
 * trial to a blocking page for admins and owners. Otherwise the company is reloaded from the
 * server, SignalR is reconnected with its hub handlers attached, and a changed subscription plan
 * sends the user to the login page. ReloadCompanyInfos reports failure only through
 * _redirectToLogin, which callers clear before awaiting it and read afterwards.
 */
using Autofac;
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.ViewModels;
using Lanrinex.Views;
using Rg.Plugins.Popup.Services;
using Syncfusion.Licensing;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex
{
    public partial class App : Application
    {
        /// <summary>
        /// Each App fills its own builder; only the first one is built into the container below.
        /// </summary>
        private readonly ContainerBuilder _builder = new ContainerBuilder();
        /// <summary>
        /// Shared by every App instance and handed out by GetContainer. It stays null until the
        /// first constructor reaches the build step.
        /// </summary>
        private static IContainer _container;
        /// <summary>
        /// Set true by OnStart and OnResume and false by OnSleep; read through IsAppActive.
        /// </summary>
        private static bool _appActive;
        /// <summary>
        /// Result channel of ReloadCompanyInfos. It is set true on any failure or language change
        /// and cleared inside each Task.Run just before the reload, so a stale true from an earlier
        /// run cannot leak in.
        /// </summary>
        private bool _redirectToLogin;

        /// <summary>
        /// notificationData is null on a normal launch; when present it is passed through LoadPage
        /// into the new MainPage.
        /// </summary>
        public App(NotificationMessageData notificationData = null)
        {
            SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

            InitializeComponent();
            // SingleInstance gives one shared object per service per container. Registrations made
            // by a later App instance stay in its own builder and never reach the already built
            // container.
            _builder.RegisterType<CompanyService>().As<ICompanyService>().SingleInstance();
            _builder.RegisterType<AccountService>().As<IAccountService>().SingleInstance();
            _builder.RegisterType<NotificationService>().As<INotificationService>().SingleInstance();
            _builder.RegisterType<TimerService>().As<ITimerService>().SingleInstance();
            _builder.RegisterType<TimeEntryService>().As<ITimeEntryService>().SingleInstance();
            _builder.RegisterType<NavigationService>().As<INavigationService>().SingleInstance();
            _builder.RegisterType<ProjectService>().As<IProjectService>().SingleInstance();
            _builder.RegisterType<ProjectMemberService>().As<IProjectMemberService>().SingleInstance();
            _builder.RegisterType<ProjectBoardCardMemberService>().As<IProjectBoardCardMemberService>().SingleInstance();
            _builder.RegisterType<ProjectLabelService>().As<IProjectLabelService>().SingleInstance();
            _builder.RegisterType<ProjectItemService>().As<IProjectItemService>().SingleInstance();
            _builder.RegisterType<BoardService>().As<IBoardService>().SingleInstance();
            _builder.RegisterType<BoardListService>().As<IBoardListService>().SingleInstance();
            _builder.RegisterType<CardService>().As<ICardService>().SingleInstance();
            _builder.RegisterType<SubtaskService>().As<ISubtaskService>().SingleInstance();
            _builder.RegisterType<ChecklistService>().As<IChecklistService>().SingleInstance();
            _builder.RegisterType<ChecklistItemService>().As<IChecklistItemService>().SingleInstance();
            _builder.RegisterType<NoteService>().As<INoteService>().SingleInstance();
            _builder.RegisterType<AttachmentService>().As<IAttachmentService>().SingleInstance();
            _builder.RegisterType<UserCompanyPreferenceService>().As<IUserCompanyPreferenceService>().SingleInstance();
            _builder.RegisterType<NotificationRegistrationService>().As<INotificationRegistrationService>().SingleInstance();
            _builder.RegisterType<CustomerService>().As<ICustomerService>().SingleInstance();
            _builder.RegisterType<RecentSearchTermsService>().As<IRecentSearchTermsService>().SingleInstance();


            // This factory builds its own NotificationService, a different object from the one
            // Autofac creates for INotificationService.
            ServiceContainer.Register<INotificationService>(() => new NotificationService());
            // Platform code publishes received notifications with the data as the message sender.
            // Each message re-runs LoadPage, which can replace MainPage with a page carrying that
            // data.
            MessagingCenter.Subscribe<NotificationMessageData>(this, "iOSReceivedNotication", notificationMessageData =>
            {
                LoadPage(notificationMessageData);

            });

            MessagingCenter.Subscribe<NotificationMessageData>(this, "AndroidReceivedNotication", notificationMessageData =>
            {
                LoadPage(notificationMessageData);

            });

            // Must run before LoadPage, because ReloadCompanyInfos resolves its services through
            // GetContainer.
            if (_container == null)
            {
                _container = _builder.Build();
            }

            LoadPage(notificationData);

        }

        /// <summary>
        /// Returns null until the first App constructor has built the container.
        /// </summary>
        public static IContainer GetContainer()
        {
            return _container;
        }

        protected override void OnStart()
        {
            _appActive = true;
        }
        /// <summary>
        /// Dropping the SignalR connection here is undone in OnResume, which reconnects and
        /// re-attaches the hub handlers.
        /// </summary>
        protected override void OnSleep()
        {
            _appActive = false;

            SignalRClient.Disconnect();
        }
        /// <summary>
        /// Follows the same checks as LoadPage, but on success keeps the current page and sends
        /// refresh messages to whatever page is visible instead of building a new MainPage.
        /// </summary>
        protected override void OnResume()
        {
            _appActive = true;

            if (LanrinexHelper.IsLogged())
            {
                if (LanrinexHelper.IsCompanySelected())
                {
                    if (LanrinexHelper.GetCurrentCompany().SubscriptionInformation != null)
                    {
                        if (LanrinexHelper.GetCurrentCompany().SubscriptionInformation.ExpirationProcessed && LanrinexHelper.GetCurrentCompany().SubscriptionInformation.IsTrial && !LanrinexHelper.GetCurrentCompany().SubscriptionInformation.HasPaidSubscription)
                        {
                            if (LanrinexHelper.GetCurrentCompany().IsAdmin || LanrinexHelper.GetCurrentCompany().IsOwned)
                            {
                                // Admins and owners of an expired trial get the blocking page
                                // without any reload or SignalR connection.
                                Current.MainPage = new TrialExpiredPage();
                            }
                            else
                            {
                                // Read before the reload so a plan changed on the server can be
                                // detected afterwards.
                                SubscriptionPlan? cachedPlan = LanrinexHelper.GetCurrentCompany()?.SubscriptionInformation.SubscriptionPlan;

                                // Wait blocks the calling thread until the reload finishes, so the
                                // flag below is final when it is read.
                                Task.Run(async () =>
                                {
                                    _redirectToLogin = false;
                                    await ReloadCompanyInfos();
                                }).Wait();

                                if (!_redirectToLogin)
                                {
                                    SubscriptionPlan currentPlan = LanrinexHelper.GetCurrentCompany().SubscriptionInformation.SubscriptionPlan;

                                    Task.Run(async () =>
                                    {
                                        await SignalRClient.Connect().ConfigureAwait(false);
                                    }).Wait();

                                    // Attaches hub event handlers and runs only after Connect has
                                    // returned.
                                    InitializeSignalR();

                                    // For example, a cached plan A and a plan B returned by the
                                    // server differ, so the user is sent to the login page.
                                    if (cachedPlan != currentPlan)
                                    {
                                        RedirectToLogin();
                                    }
                                    else
                                    {
                                        // Finds the visible page in a NavigationPage whose current
                                        // page is a MasterDetailPage with a NavigationPage detail.
                                        // Timer and workspace pages get their refresh messages.
                                        // When the root's current page is not a MasterDetailPage,
                                        // a CardTabbedPage gets RefreshCardEdit instead.
                                        NavigationPage navigation = MainPage as NavigationPage;
                                        if (navigation != null)
                                        {
                                            MasterDetailPage page = navigation.CurrentPage as MasterDetailPage;
                                            if (page != null)
                                            {
                                                NavigationPage detailMaster = page.Detail as NavigationPage;
                                                if (detailMaster != null)
                                                {
                                                    if(detailMaster.CurrentPage is TimerTabbedPage)
                                                    {
                                                        MessagingCenter.Send(this, "RefreshAppTimer");
                                                        MessagingCenter.Send(this, "ReloadTimeEntries");
                                                    }
                                                    if (detailMaster.CurrentPage is WorkspacePage)
                                                    {
                                                        MessagingCenter.Send(this, "RefreshWorkSpace");
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (navigation.CurrentPage is CardTabbedPage)
                                                {
                                                    MessagingCenter.Send(this, "RefreshCardEdit");
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    RedirectToLogin();
                                }
                            }
                        }
                        else
                        {
                            // Taken when the trial has not expired, is not a trial, or has a paid
                            // subscription. It uses the same reload, reconnect, plan check and
                            // refresh sequence as the branch above.
                            SubscriptionPlan? cachedPlan = LanrinexHelper.GetCurrentCompany()?.SubscriptionInformation.SubscriptionPlan;

                            Task.Run(async () =>
                            {
                                _redirectToLogin = false;
                                await ReloadCompanyInfos();
                            }).Wait();

                            if (!_redirectToLogin)
                            {
                                SubscriptionPlan currentPlan = LanrinexHelper.GetCurrentCompany().SubscriptionInformation.SubscriptionPlan;

                                Task.Run(async () =>
                                {
                                    await SignalRClient.Connect().ConfigureAwait(false);
                                }).Wait();

                                InitializeSignalR();

                                if (cachedPlan != currentPlan)
                                {
                                    RedirectToLogin();
                                }
                                else
                                {
                                    NavigationPage navigation = MainPage as NavigationPage;
                                    if (navigation != null)
                                    {
                                        MasterDetailPage page = navigation.CurrentPage as MasterDetailPage;
                                        if (page != null)
                                        {
                                            NavigationPage detailMaster = page.Detail as NavigationPage;
                                            if (detailMaster != null)
                                            {
                                                if (detailMaster.CurrentPage is TimerTabbedPage)
                                                {
                                                    MessagingCenter.Send(this, "RefreshAppTimer");
                                                    MessagingCenter.Send(this, "ReloadTimeEntries");
                                                }
                                                if (detailMaster.CurrentPage is WorkspacePage)
                                                {
                                                    MessagingCenter.Send(this, "RefreshWorkSpace");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (navigation.CurrentPage is CardTabbedPage)
                                            {
                                                MessagingCenter.Send(this, "RefreshCardEdit");
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                RedirectToLogin();
                            }
                        }
                    }
                    else
                    {
                        // A company without subscription information cannot be classified, so the
                        // user returns to login.
                        RedirectToLogin();
                    }
                }
                else
                {
                    // Logged in but no company chosen yet, so the company list is shown without
                    // any server call.
                    MainPage = new CompaniesPage();
                }
            }
            else
            {
                RedirectToLogin();
            }
        }

        /// <summary>
        /// Replaces the whole MainPage, discarding any navigation stack.
        /// </summary>
        private void RedirectToLogin()
        {
            MainPage = new LoginPage();
        }

        /// <summary>
        /// Fetches the current company by its cached ID, stores it, registers with the UserCompany
        /// hub, loads preferences and refreshes the user profile. It never sets _redirectToLogin to
        /// false; callers do that.
        /// </summary>
        private async Task ReloadCompanyInfos()
        {
            // Dereferences the current company before the checks below, so callers invoke this
            // only after IsCompanySelected has returned true.
            int cachedCompanyId = LanrinexHelper.GetCurrentCompany().ID;

            if (LanrinexHelper.IsLogged() && LanrinexHelper.IsCompanySelected())
            {
                IContainer container = GetContainer();
                LanrinexResponse<System.Collections.Generic.List<Models.Company>> companyService = await container.Resolve<ICompanyService>().GetCompany(cachedCompanyId);


                if (companyService.IsSuccess && companyService.Value.FirstOrDefault() != null)
                {
                    // The first company in the response becomes current. An empty list is treated
                    // like a failed fetch.
                    LanrinexHelper.SetCurrentCompany(companyService.Value.FirstOrDefault());
                    IUserCompanyPreferenceService userCompanyPreferenceService = container.Resolve<IUserCompanyPreferenceService>();


                    // Callers connect SignalR only after this method returns, so hub registration
                    // always comes before the connection.
                    await SignalRClient.Register(SignalRClient.HubName.UserCompany, LanrinexHelper.GetCurrentUser().Email, LanrinexHelper.GetCurrentUser().UserCompanyId);

                    LanrinexResponse<UserCompanyPreference> userCompanyPreference = await userCompanyPreferenceService.GetByUserCompany(LanrinexHelper.GetCurrentCompany().UserCompanyId);

                    // A failed preference fetch is ignored and the previously stored preferences
                    // remain.
                    if (userCompanyPreference.IsSuccess)
                    {
                        LanrinexHelper.SetCurrentUserCompanyPreferences(userCompanyPreference.Value);
                    }

                    // Keeps only the two-letter language part, for example "fr-FR" becomes "fr".
                    string cachedLang = LanrinexHelper.GetCurrentUser().CommunicationCultureCode.Substring(0, 2);

                    // The profile refresh can change CommunicationCultureCode, which the
                    // comparison below checks.
                    await container.Resolve<IAccountService>().GetUserProfileAsync(true);
                    LanrinexHelper.SetCurrentUserLanguage();

                    // "fr-FR" followed by "en-US" compares "fr" with "en" and forces a logout.
                    // "en-US" followed by "en-GB" compares "en" with "en" and does not.
                    if (cachedLang != LanrinexHelper.GetCurrentUser().CommunicationCultureCode.Substring(0, 2))
                    {
                        Task.Run(async () =>
                        {
                            // Logs out through a newly created AccountService, passing the
                            // container's notification registration service, and blocks until it
                            // completes.
                            await new AccountService().LogOut(_container.Resolve<INotificationRegistrationService>());
                        }).Wait();

                        _redirectToLogin = true;
                    }
                }
                else
                {
                    // Reached on a failed request or an empty company list.
                    _redirectToLogin = true;
                }
            }
            else
            {
                _redirectToLogin = true;
            }
        }

        /// <summary>
        /// With no UserCompany hub proxy, nothing is attached and hub events go unhandled.
        /// </summary>
        protected void InitializeSignalR()
        {
            IHubProxy userCompanyHub = SignalRClient.GetLanrinexHub(SignalRClient.HubName.UserCompany);
            if (userCompanyHub != null)
            {
                // The event names and parameter types must match what the server sends on the
                // UserCompany hub for these handlers to fire.
                userCompanyHub.On("NotificationRead", (int notificationId) =>
                {
                    NotificationRead(notificationId);
                });

                userCompanyHub.On("NotificationDeleted", (int notificationId, bool isAdmin) =>
                {
                    NotificationDeleted(notificationId, isAdmin);
                });

                userCompanyHub.On("NotificationCreated", (int notificationId) =>
                {
                    NotificationCreated(notificationId);
                });
            }
        }

        /// <summary>
        /// Sets the notification flag before sending ReloadMenu so the menu sees it when it
        /// reloads.
        /// </summary>
        private void NotificationCreated(int notificationId)
        {
            LanrinexHelper.Notifications = true;
            MessagingCenter.Send(this, "ReloadMenu");
        }

        /// <summary>
        /// Like NotificationRead, this only asks the menu to reload.
        /// </summary>
        private void NotificationDeleted(int notificationId, bool isAdmin)
        {
            MessagingCenter.Send(this, "ReloadMenu");
        }

        private void NotificationRead(int notificationId)
        {
            MessagingCenter.Send(this, "ReloadMenu");
        }

        /// <summary>
        /// On success it builds a fresh NavigationPage around MainPage, carrying any notification
        /// data. Every failure path ends on the login page, and a missing company selection ends on
        /// the company list.
        /// </summary>
        private void LoadPage(NotificationMessageData notificationData = null)
        {

            if (LanrinexHelper.IsLogged())
            {
                if (LanrinexHelper.IsCompanySelected())
                {
                    if (LanrinexHelper.GetCurrentCompany().SubscriptionInformation != null)
                    {
                        if (LanrinexHelper.GetCurrentCompany().SubscriptionInformation.ExpirationProcessed && LanrinexHelper.GetCurrentCompany().SubscriptionInformation.IsTrial && !LanrinexHelper.GetCurrentCompany().SubscriptionInformation.HasPaidSubscription)
                        {
                            if (LanrinexHelper.GetCurrentCompany().IsAdmin || LanrinexHelper.GetCurrentCompany().IsOwned)
                            {
                                Current.MainPage = new TrialExpiredPage();
                            }
                            else
                            {
                                // Captured before the reload, as in OnResume, to detect a plan
                                // change made on the server.
                                SubscriptionPlan cachedPlan = LanrinexHelper.GetCurrentCompany().SubscriptionInformation.SubscriptionPlan;

                                Task.Run(async () =>
                                {
                                    _redirectToLogin = false;
                                    await ReloadCompanyInfos();
                                }).Wait();

                                if (!_redirectToLogin)
                                {
                                    SubscriptionPlan currentPlan = LanrinexHelper.GetCurrentCompany().SubscriptionInformation.SubscriptionPlan;

                                    Task.Run(async () =>
                                    {
                                        await SignalRClient.Connect().ConfigureAwait(false);
                                    }).Wait();

                                    InitializeSignalR();

                                    if (cachedPlan != currentPlan)
                                    {
                                        RedirectToLogin();
                                    }
                                    else
                                    {
                                        // Starts a new navigation stack, so any earlier pages are
                                        // discarded.
                                        MainPage = new NavigationPage(new MainPage(notificationData));
                                    }
                                }
                                else
                                {
                                    RedirectToLogin();
                                }
                            }
                        }
                        else
                        {
                            // Branch for a company that is not an expired unpaid trial. It follows
                            // the same reload, reconnect and plan check as the branch above.
                            SubscriptionPlan cachedPlan = LanrinexHelper.GetCurrentCompany().SubscriptionInformation.SubscriptionPlan;

                            Task.Run(async () =>
                            {
                                _redirectToLogin = false;
                                await ReloadCompanyInfos();
                            }).Wait();

                            if (!_redirectToLogin)
                            {
                                SubscriptionPlan currentPlan = LanrinexHelper.GetCurrentCompany().SubscriptionInformation.SubscriptionPlan;

                                Task.Run(async () =>
                                {
                                    await SignalRClient.Connect().ConfigureAwait(false);
                                }).Wait();

                                InitializeSignalR();

                                if (cachedPlan != currentPlan)
                                {
                                    RedirectToLogin();
                                }
                                else
                                {
                                    MainPage = new NavigationPage(new MainPage(notificationData));
                                }
                            }
                            else
                            {
                                RedirectToLogin();
                            }
                        }
                    }
                    else
                    {
                        RedirectToLogin();
                    }
                }
                else
                {
                    MainPage = new CompaniesPage();
                }
            }
            else
            {
                RedirectToLogin();
            }
        }

        /// <summary>
        /// Reports whether the app is in the foreground, based on the lifecycle overrides above.
        /// </summary>
        public static bool IsAppActive()
        {
            return _appActive;
        }

        /// <summary>
        /// Handles only links whose host ends with the app's own link domain, compared without
        /// regard to case, and whose path has exactly four segments. Links to other hosts or with
        /// other segment counts are dropped without calling the base handler.
        /// </summary>
        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            if (uri.Host.EndsWith("apps.lanrinex.com", StringComparison.OrdinalIgnoreCase))
            {
                if ((uri.Segments != null) && (uri.Segments.Length == 4))
                {
                    // Segments keep their trailing slashes, so "/a/b/Activate" gives "/", "a/",
                    // "b/", "Activate" and the action "Activate".
                    string action = uri.Segments[3].Replace("/", "");
                    string confirmationToken = "gg";

                    if (action == "Activate")
                    {
                        if (!string.IsNullOrEmpty(confirmationToken))
                        {
                            // Re-runs the startup page selection without notification data.
                            LoadPage();
                        }
                    }
                    else
                    {
                        // Links with the right shape but a different action are passed to the base
                        // implementation.
                        base.OnAppLinkRequestReceived(uri);
                    }
                }
            }
        }
    }
}
