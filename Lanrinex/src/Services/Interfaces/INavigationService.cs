using System.Collections.Generic;
using System.Threading.Tasks;
using Lanrinex.DataTransferObjects;
using Lanrinex.Models;
using Lanrinex.Support;

namespace Lanrinex.Services.Interfaces
{
    /// <summary>
    /// A single entry point for page navigation, popups and user messages, so view models do not
    /// touch the platform navigation directly.
    /// </summary>
    public interface INavigationService
    {
        /// <summary>
        /// Navigates to page.
        /// </summary>
        /// <param name="navigationPage">The navigation page.</param>
        /// <param name="stackPage">if set to <c>true</c> [stack page].</param>
        Task NavigateToPage(TargetPage navigationPage, bool stackPage = true);

        /// <summary>
        /// Navigates to page.
        /// </summary>
        /// <param name="navigationPage">The navigation page.</param>
        /// <param name="stackPage">if set to <c>true</c> [stack page].</param>
        /// <param name="sender">Page that will be sent.</param>
        Task NavigateToPage(TargetPage navigationPage, bool stackPage, object sender);

        /// <summary>
        /// Navigates to page with an id as parameter.
        /// </summary>
        /// <param name="navigationPage">The navigation page.</param>
        /// <param name="stackPage">if set to <c>true</c> [stack page].</param>
        /// <param name="id">The Id that will be sent in the navigation.</param>
        Task NavigateToPage(TargetPage navigationPage, bool stackPage, int id);

        /// <summary>
        /// Navigates to page with an id as parameter.
        /// </summary>
        /// <param name="navigationPage">The navigation page.</param>
        /// <param name="stackPage">if set to <c>true</c> [stack page].</param>
        /// <param name="id">The Id that will be sent in the navigation.</param>
        /// <param name="sender">Page that will be sent.</param>
        Task NavigateToPage(TargetPage navigationPage, bool stackPage, int id, object sender);

        /// <summary>
        /// Navigates to page with a time entry as parameter.
        /// </summary>
        /// <param name="navigationPage">The navigation page.</param>
        /// <param name="stackPage">if set to <c>true</c> [stack page].</param>
        /// <param name="timeEntryDTO">The time entry DTO that will be sent in the navigation.</param>
        Task NavigateToPage(TargetPage navigationPage, bool stackPage, TimeEntryDTO timeEntryDTO);

        /// <summary>
        /// Navigates back.
        /// </summary>
        void NavigateBack();

        /// <summary>
        /// Displays the popup.
        /// </summary>
        /// <param name="targetPopup">The target popup.</param>
        Task DisplayPopup(TargetPopup targetPopup, object sender, params object[] parameters);

        /// <summary>
        /// Hides the top most popup.
        /// </summary>
        void HideTopPopup();

        /// <summary>
        /// Displays the message.
        /// </summary>
        /// <param name="message">The message.</param>
        void DisplayMessage(string message);

        /// <summary>
        /// Displays the messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        void DisplayMessage(List<MessageInfo> messages);

        /// <summary>
        /// Displays the messages.
        /// </summary>
        /// <param name="messages">The messages.</param>
        void DisplayMessage(IList<string> messages);
    }
}
