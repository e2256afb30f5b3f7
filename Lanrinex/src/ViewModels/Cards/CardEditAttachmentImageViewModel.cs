/*
 * Backs a popup that shows an image attachment's URL, name and size and offers back, menu,
 * download and delete actions. DisplayMenuCommand pushes a CardAttachementImageMenuPopup built
 * with this view model, so the menu is bound to the same instance. Downloads go through the
 * platform IDownloader from DependencyService, and the result is reported in its FileDownloaded
 * callback rather than by the command. Delete asks for confirmation, calls the attachment service
 * with the id given at construction and, on success, removes two popups.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using XFDownloadManager;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Lanrinex.Resources;
using Lanrinex.Models;
using Lanrinex.Mappers;
using Rg.Plugins.Popup.Services;
using Lanrinex.Views.Popups;

namespace Lanrinex.ViewModels.Cards
{
    public class CardEditAttachmentImageViewModel : BaseViewModel
    {
        #region services
        private readonly INavigationService _navigationService;
        private readonly IAttachmentService _attachmentService;
        #endregion

        public CardEditAttachmentImageViewModel(int attachmentId, string attachmentUrl, string attachmentName, long attachmentSize, INavigationService navigationService, IAttachmentService attachmentService)
        {
            _navigationService = navigationService;
            _attachmentService = attachmentService;

            // The id is stored twice: in the base ID property and in _attachmentId, which
            // ExecuteDelete uses.
            ID = attachmentId;
            _attachmentId = attachmentId;
            _attachmentUrl = attachmentUrl;
            _attachmentName = attachmentName;
            _attachmentSize = attachmentSize;

            BackCommand = new Command(ExecuteBack);
            DisplayMenuCommand = new AsyncCommand(ExecuteDisplayMenu);
            DownloadCommand = new AsyncCommand(ExecuteDownload);
            DeleteCommand = new AsyncCommand(ExecuteDelete);
        }

        int _attachmentId;
        
        string _attachmentUrl;
        public string AttachmentUrl
        {
            get { return _attachmentUrl; }
            set { SetProperty(ref _attachmentUrl, value); }
        }

        string _attachmentName;
        public string AttachmentName
        {
            get { return _attachmentName; }
            set { SetProperty(ref _attachmentName, value); }
        }

        long _attachmentSize;
        public long AttachmentSize
        {
            get { return _attachmentSize; }
            set { SetProperty(ref _attachmentSize, value); }
        }

        private void ExecuteBack()
        {
            _navigationService.HideTopPopup();
        }

        Command _backCommand;

        public Command BackCommand
        {
            get
            {
                return _backCommand;
            }

            set
            {
                SetProperty(ref _backCommand, value);
            }
        }

        private async Task ExecuteDisplayMenu()
        {
            // The menu popup receives this instance, so its bindings reach DownloadCommand and
            // DeleteCommand here.
            await PopupNavigation.Instance.PushAsync(new CardAttachementImageMenuPopup(this));
        }

        AsyncCommand _displayMenuCommand;

        public AsyncCommand DisplayMenuCommand
        {
            get { return _displayMenuCommand; }
            set { SetProperty(ref _displayMenuCommand, value); }
        }

        /// <summary>
        /// Declared async but never awaits: DownloadFile only starts the download, and the outcome
        /// arrives later through Downloader_OnFileDownloaded.
        /// </summary>
        private async Task ExecuteDownload()
        {
            try
            {
                var downloader = DependencyService.Get<IDownloader>();
                downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                // The file is saved under the "Lanrinex" folder with the attachment's name.
                downloader.DownloadFile(AttachmentUrl, "Lanrinex", AttachmentName);
            }
            catch
            {
                _navigationService.DisplayMessage(AppStrings.CardEdit_DownloadAttachmentError);
            }
        }

        private void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            // FileSaved is false when the platform downloader did not store the file; both
            // outcomes are shown to the user as a message.
            if(e.FileSaved)
                _navigationService.DisplayMessage(AppStrings.CardEdit_DownloadAttachmentEnded);
            else
                _navigationService.DisplayMessage(AppStrings.CardEdit_DownloadAttachmentError);
        }

        AsyncCommand _downloadCommand;

        public AsyncCommand DownloadCommand
        {
            get { return _downloadCommand; }
            set { SetProperty(ref _downloadCommand, value); }
        }

        private async Task ExecuteDelete()
        {
            // Nothing is changed unless the user confirms; a cancelled alert never sets IsBusy.
            if (await Application.Current.MainPage.DisplayAlert(AppStrings.CardEdit_DeleteAttachmentConfirmTitle, AppStrings.CardEdit_DeleteAttachmentConfirmBody, AppStrings.Yes, AppStrings.No))
            {

                IsBusy = true;
                // Deletes by _attachmentId, which holds the same value as ID.
                var response = await _attachmentService.Delete(_attachmentId);

                if (response.IsSuccess)
                {
                    // Two popups are removed: PopAsync(false) drops the top one without animation,
                    // then ExecuteBack hides the next one through the navigation service.
                    await PopupNavigation.Instance.PopAsync(false);
                    ExecuteBack();

                }
                else
                    _navigationService.DisplayMessage(response.GetErrorMessages());


                // Cleared only inside the confirmed branch, after either outcome has been handled.
                IsBusy = false;
            }
        }

        AsyncCommand _deleteCommand;
        public AsyncCommand DeleteCommand
        {
            get { return _deleteCommand; }
            set { SetProperty(ref _deleteCommand, value); }
        }
    }
}
