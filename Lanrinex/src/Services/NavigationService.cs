/*
 * Drives Xamarin.Forms navigation. It builds the page for a TargetPage value and then replaces
 * Application.Current.MainPage, swaps the Detail of a MainPage master-detail, or pushes onto the
 * navigation stack. It also opens Rg.Plugins popups for a TargetPopup value and shows toast
 * messages on the main thread. The shorter NavigateToPage overloads all call the four-argument
 * version, filling id with 0 and sender with null. The sender argument changes type by target: a
 * bool, an int tab index, a view model, a DTO or a listener. It is cast without checks, so a
 * mismatched type throws.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Autofac;
using Lanrinex.DataTransferObjects;
using Lanrinex.Resources;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;

using Xamarin.Essentials;
using Xamarin.Forms;

using Lanrinex.ViewModels;
using Lanrinex.ViewModels.Cards;
using Lanrinex.ViewModels.Lookups;
using Lanrinex.Views;
using Rg.Plugins.Popup.Services;
using Lanrinex.Views.Popups;

using System.Collections.Generic;
using Lanrinex.Models;

namespace Lanrinex.Services
{
    public class NavigationService : INavigationService
    {
        private int tabIndex;

        /// <summary>
        /// Only suits targets that read neither id nor sender, because unboxing the null sender to
        /// bool or int throws for the account-expired, card edit and project detail targets.
        /// </summary>
        public async Task NavigateToPage(TargetPage navigationPage, bool stackPage)
        {
            await NavigateToPage(navigationPage, stackPage, id: default(int), sender: null);
        }

        /// <summary>
        /// For targets that read sender but not id, such as the account-expired pages, which unbox
        /// it as a bool.
        /// </summary>
        public async Task NavigateToPage(TargetPage navigationPage, bool stackPage, object sender)
        {
            await NavigateToPage(navigationPage, stackPage, id: default(int), sender: sender);
        }

        /// <summary>
        /// For targets keyed by an id alone, such as Timer or CardCreate.
        /// </summary>
        public async Task NavigateToPage(TargetPage navigationPage, bool stackPage, int id)
        {
            await NavigateToPage(navigationPage, stackPage, id, sender: null);
        }

        public async Task NavigateToPage(TargetPage navigationPage, bool stackPage, int id, object sender)
        {
            // The top of the root page's navigation stack, or null when the stack is empty.
            var page = GetCurrentPage();

            // Marks top-level destinations that belong in the master-detail's Detail area instead
            // of being pushed or set as the root.
            var detailPage = false;

            // Create pages
            Page targetPage;
            switch (navigationPage)
            {
                case TargetPage.Login:
                    var accountService = new AccountService();
                    // Going to login first logs the user out, resolving the notification
                    // registration service from the Autofac container, and only then builds the
                    // page.
                    await accountService.LogOut(App.GetContainer().Resolve<INotificationRegistrationService>());
                    targetPage = new LoginPage();
                    break;

                case TargetPage.TrialExpired:
                    targetPage = new TrialExpiredPage();
                    break;

                case TargetPage.AccountExpiredOwnerAndAdmin:
                    // Here sender must be a boxed bool, which is handed straight to the page
                    // constructor.
                    targetPage = new AccountExpiredAdminPage((bool)sender);
                    break;

                case TargetPage.AccountExpiredMemberManagerAndRegular:
                    targetPage = new AccountExpiredMemberPage((bool)sender);
                    break;

                case TargetPage.Companies:
                    targetPage = new CompaniesPage();
                    break;

                case TargetPage.Timers:
                    targetPage = new TimerTabbedPage(null);
                    detailPage = true;
                    break;

                case TargetPage.Workspace:
                    targetPage = new WorkspacePage(null);
                    detailPage = true;
                    break;

                case TargetPage.Settings:
                    targetPage = new SettingPage();
                    detailPage = true;
                    break;

                case TargetPage.Timer:
                    targetPage = new TimerPage(id);
                    break;

                case TargetPage.CardCreate:
                    targetPage = new CardCreatePage(id);
                    break;

                case TargetPage.CardEdit:
                    // The id and the boxed int in sender go to CardTabbedPage, so id 42 with
                    // sender 1 builds CardTabbedPage(42, 1). This local shadows the tabIndex
                    // field.
                    int tabIndex= (int)sender;
                    targetPage = new CardTabbedPage(id, tabIndex);
                    break;

                case TargetPage.About:
                    targetPage = new AboutPage();
                    break;

                case TargetPage.Notifications:
                    targetPage = new NotificationsPage();
                    detailPage = true;
                    break;

                case TargetPage.Search:
                    targetPage = new SearchPage();
                    detailPage = true;
                    break;

                case TargetPage.Projects:
                    targetPage = new ProjectsPage();
                    detailPage = true;
                    break;

                case TargetPage.ProjectDetail:
                    // Same pattern as card edit: sender must be a boxed int tab index.
                    var projectTabIndex = (int)sender;
                    targetPage = new ProjectTabbedPage(id, projectTabIndex);
                    break;

                // Any other target falls back to a new MainPage wrapped in a NavigationPage.
                default:
                    targetPage = new NavigationPage(new MainPage(null));
                    break;
            }

            // Navigate to the page
            if (page == null)
            {
                // With nothing on the stack, the new page becomes the root.
                Application.Current.MainPage = targetPage;
            }
            else
            {
                MainPage mainPage = null;
                Page stackedPage = null;

                // The first page of the Detail stack is captured only when the current page is the
                // MainPage itself, so it can be compared with the target.
                if (page is MainPage)
                {
                    mainPage = (MainPage)page;
                    stackedPage = mainPage.Detail.Navigation.NavigationStack.FirstOrDefault();
                }

                // Switch to the right page in the MasterDetail
                if (mainPage != null && detailPage)
                {
                    // The Detail stack is popped to its root first, so a detail target chosen from
                    // a pushed child returns to the root level.
                    await mainPage.Detail.Navigation.PopToRootAsync();

                    // The Detail is replaced only when its root page has a different type from the
                    // target. Choosing the destination already shown keeps the existing instance,
                    // and the freshly built page is discarded.
                    if (stackedPage == null || stackedPage.GetType() != targetPage.GetType())
                    {
                        mainPage.Detail = new NavigationPage(targetPage);
                    }

                    // Closes the master menu whether or not the Detail was replaced.
                    mainPage.IsPresented = false;
                }
                // Push (stack) the page if requested
                else if (stackPage)
                {
                    // Stacking pushes onto Application.Current.MainPage's navigation, not onto the
                    // Detail, even when the root is the master-detail page.
                    await Application.Current.MainPage.Navigation.PushAsync(targetPage);
                }
                else
                {
                    // Otherwise the target replaces the whole root, which drops the existing
                    // navigation history.
                    Application.Current.MainPage = targetPage;
                }
            }
        }

        /// <summary>
        /// Separate overload for pages built from a TimeEntryDTO. It has no master-detail handling
        /// and only sets the root or pushes.
        /// </summary>
        public async Task NavigateToPage(TargetPage navigationPage, bool stackPage, TimeEntryDTO timeEntryDTO)
        {
            var page = GetCurrentPage();
            // Create pages
            Page targetPage;
            switch (navigationPage)
            {
                case TargetPage.TimeEntry:
                    targetPage = new TimeEntryPage(timeEntryDTO);
                    break;

                default:
                    targetPage = new NavigationPage(new MainPage(null));
                    break;
            }

            // Navigate to the page
            if (page == null)
            {
                Application.Current.MainPage = targetPage;
            }
            // Push (stack) the page if requested
            else if (stackPage)
            {
                await Application.Current.MainPage.Navigation.PushAsync(targetPage);
            }
            else
            {
                Application.Current.MainPage = targetPage;
            }
        }

        public void NavigateBack()
        {
            // The returned task is not awaited, so this returns before the pop finishes.
            Application.Current.MainPage.Navigation.PopAsync();
        }

        private Page GetCurrentPage()
        {
            // Looks only at the root page's stack, never inside a master-detail's Detail stack.
            return Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault();
        }

        public async Task DisplayPopup(TargetPopup targetPopup, object sender, params object[] parameters)
        {
            // Each popup reads its values from sender, cast to the type named in its case, and
            // from the positional parameters. Their order and boxed types must match the casts
            // exactly. Every popup is pushed with animation.
            switch (targetPopup)
            {
                case TargetPopup.CardMembers:
                    var vmCIVCM = (CardInformationViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new LookupCardMembersPopup(vmCIVCM.ID), true);
                    break;

                case TargetPopup.CardDescription:
                    var vmCIVCD = (CardInformationViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new CardDescriptionPopup(vmCIVCD.ID, vmCIVCD.Description), true);
                    break;

                case TargetPopup.CardLabels:
                    var vmCIVCL = (CardInformationViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new LookupCardLabelsPopup(vmCIVCL.ID), true);
                    break;

                case TargetPopup.CardSubtaskDescription:
                    var vmCSSTVD = (CardSubtaskViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new CardSubtaskDescriptionPopup(vmCSSTVD.CardId, vmCSSTVD.ID, vmCSSTVD.Description), true);
                    break;

                case TargetPopup.CardSubtaskStatus:
                    var vmCSSTVS = (CardSubtaskViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new LookupCardSubtaskStatusPopup(vmCSSTVS.CardId, vmCSSTVS.ID), true);
                    break;

                case TargetPopup.CardSubtaskAssignMember:
                    var vmCSSTVM = (CardSubtaskViewModel)sender;
                    // SubtaskMember may be null, in which case a null member id is passed.
                    await PopupNavigation.Instance.PushAsync(new LookupCardSubtaskAssignMemberPopup(vmCSSTVM.CardId, vmCSSTVM.ID, vmCSSTVM.SubtaskMember?.ID), true);
                    break;

                case TargetPopup.CardChecklistDescription:
                    var vmCCHL = (CardChecklistViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new CardChecklistDescriptionPopup(vmCCHL.CardId, vmCCHL.ID, vmCCHL.Title), true);
                    break;

                case TargetPopup.CardChecklistItemDescription:
                    var vmCCHLI = (CardChecklistItemViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new CardChecklistItemDescriptionPopup(vmCCHLI.ProjectBoardCardCheckListId, vmCCHLI.ID, vmCCHLI.Title), true);
                    break;

                case TargetPopup.CardNoteDescription:
                    var vmN = (NoteViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new CardNoteDescriptionPopup(vmN), true);
                    break;

                case TargetPopup.CardAttachmentDescription:
                    var vmA = (AttachmentViewModel)sender;
                    // The display name is preferred. The file name is used only when DisplayName
                    // is null, not when it is an empty string.
                    await PopupNavigation.Instance.PushAsync(new CardAttachmentDescriptionPopup(vmA.ID, vmA.ProjectBoardCardAttachmentId, vmA.DisplayName ?? vmA.FileName), true);
                    break;

                case TargetPopup.CardAttachementImage:
                    var vmIA = (AttachmentViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new CardAttachementImagePopup(vmIA.ProjectBoardCardAttachmentId, vmIA.AttachementUrl, vmIA.FileName, vmIA.FileSize), true);
                    break;

                case TargetPopup.CardTimeEntryEdit:
                    // Here sender is the TimeEntryDTO itself rather than a view model.
                    await PopupNavigation.Instance.PushAsync(new CardTimeEntryEditPopup((DataTransferObjects.TimeEntryDTO)sender), true);
                    break;

                case TargetPopup.LookupProjects:
                    await PopupNavigation.Instance.PushAsync(new LookupProjectsPage((LookupProjectsViewModel.ILookupProjectListener)sender), true);
                    break;

                case TargetPopup.LookupProjectItems:
                    await PopupNavigation.Instance.PushAsync(new LookupProjectItemsPage((LookupProjectItemsViewModel.ILookupProjectItemListener)sender, (int)parameters[0]), true);
                    break;

                case TargetPopup.LookupBoards:
                    await PopupNavigation.Instance.PushAsync(new LookupBoardsPage((LookupBoardsViewModel.ILookupBoardListener)sender, (int)parameters[0]), true);
                    break;

                case TargetPopup.LookupCards:
                    await PopupNavigation.Instance.PushAsync(new LookupCardsPage((LookupCardsViewModel.ILookupCardListener)sender, (int)parameters[0]), true);
                    break;

                case TargetPopup.LookupBoardLists:
                    // Board lists need two boxed ints, parameters[0] and parameters[1], in that
                    // order.
                    await PopupNavigation.Instance.PushAsync(new LookupBoardListsPopup((CardEditBoardListViewModel.ILookupBoardListListener)sender, (int)parameters[0], (int)parameters[1]), true);
                    break;

                case TargetPopup.TimePicker:
                    // parameters[0] must be a boxed TimeSpan and parameters[1] a boxed int.
                    // Passing an int in place of the TimeSpan throws.
                    await PopupNavigation.Instance.PushAsync(new TimePickerPopup((TimePickerViewModel.ILookupTimePickerListener)sender, (TimeSpan)parameters[0], (int)parameters[1]), true);
                    break;

                case TargetPopup.LookupCustomers:
                    await PopupNavigation.Instance.PushAsync(new LookupCustomersPage((LookupCustomersViewModel.ILookupCustomerListener)sender, (int)parameters[0]), true);
                    break;

                case TargetPopup.ProjectEdit:
                    // Project edit and member assignment ignore sender and take only parameters[0]
                    // as an int.
                    await PopupNavigation.Instance.PushAsync(new ProjectEditPage((int)parameters[0]), true);
                    break;

                case TargetPopup.ProjectAssignMembers:
                    await PopupNavigation.Instance.PushAsync(new LookupProjectMembersPopup((int)parameters[0]), true);
                    break;

                case TargetPopup.CardPriority:
                    var vmCEVCF = (CardEditViewModel)sender;
                    await PopupNavigation.Instance.PushAsync(new LookupCardPriorityFlag(vmCEVCF.ID), true);
                    break;

                // Popup targets without a case are silently ignored.
                default:
                    break;
            }
        }

        public void HideTopPopup()
        {
            // Closes the topmost popup without awaiting the returned task.
            PopupNavigation.Instance.PopAsync();
        }

        public void DisplayMessage(string message)
        {
            // Posted to the main thread so any thread can call it. The method returns before the
            // toast appears, and null or empty text shows nothing.
            MainThread.BeginInvokeOnMainThread(new Action(() =>
            {
                if (!string.IsNullOrEmpty(message))
                {
                    DependencyService.Get<ILanrinexToast>().ShortAlert(message);
                }
            }));
        }

        public void DisplayMessage(List<MessageInfo> messages)
        {
            MainThread.BeginInvokeOnMainThread(new Action(() =>
            {
                if (messages.Any())
                {
                    // Descriptions are joined with a trailing newline after each one, so messages
                    // "A" and "B" give "A\nB\n", shown as one long toast. An empty list shows
                    // nothing.
                    DependencyService.Get<ILanrinexToast>().LongAlert(messages.Aggregate(string.Empty, (current, message) => current + message.Description + "\n"));
                }
            }));
        }

        public void DisplayMessage(IList<string> messages)
        {
            MainThread.BeginInvokeOnMainThread(new Action(() =>
            {
                if (messages.Any())
                {
                    // Same joining as the MessageInfo overload, applied to plain strings.
                    DependencyService.Get<ILanrinexToast>().LongAlert(messages.Aggregate(string.Empty, (current, message) => current + message + "\n"));
                }
            }));
        }
    }
}
