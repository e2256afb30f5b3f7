/*
 * Keeps one card's attachment list in step with the server and lets the user open, download,
 * delete, re-describe and upload attachments. Loading starts from MessagingCenter messages from
 * CardEditViewModel that carry the card ID. A _loadedOnce flag makes later loads reuse the current
 * list until a refresh clears it. Once the refresh message has registered handlers on the board
 * hub, hub events rename, add and remove items, and popup messages replace or remove edited items.
 * The three upload commands only send the file to IAttachmentService; the list gains the new item
 * when the hub reports its creation for the current CardId.
 */
using Lanrinex.Models;
using Microsoft.AspNet.SignalR.Client;
using Lanrinex.Resources;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Plugin.FilePicker;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using XFDownloadManager;

namespace Lanrinex.ViewModels.Cards
{
    /// <summary>
    /// Every list change driven by a hub event is queued with MainThread.BeginInvokeOnMainThread
    /// before it touches the bound Attachments collection.
    /// </summary>
    public class CardAttachmentViewModel : BaseViewModel
    {
        private readonly IAttachmentService _attachmentService;
        private readonly INavigationService _navigationService;

        private bool _displayNoData;
        private bool _isAndroidMenuOpen;

        /// <summary>
        /// Loading and resorting replace this collection whole rather than changing it in place, so
        /// anything holding a reference must read the Attachments property again.
        /// </summary>
        private ObservableCollection<AttachmentViewModel> _attachments;
        private int _cardId;
        /// <summary>
        /// Set only after a successful fetch. While true, LoadAttachments returns the current list
        /// without calling the service; the refresh paths set it false to force a new fetch.
        /// </summary>
        private bool _loadedOnce;
        private bool _isRefreshing;
        /// <summary>
        /// The hub proxy whose handlers were registered last. It is compared by reference, so
        /// repeated InitializeSignalR calls skip a proxy that is already wired, while a new proxy
        /// instance gets its own handlers.
        /// </summary>
        private object _registeredHubProxy;

        #region Constructors

        public CardAttachmentViewModel(IAttachmentService attachmentService, INavigationService navigationService)
        {
            _attachmentService = attachmentService;
            _navigationService = navigationService;
            // EditAttachmentCommand and ManageAndroidMenuCommand are plain synchronous Commands;
            // the others wrap Task-returning methods in AsyncCommand.
            OpenAttachmentCommand = new AsyncCommand<AttachmentViewModel>(ExecuteOpenCommand);
            RefreshAttachmentsCommand = new AsyncCommand<AttachmentViewModel>(ExecuteRefreshAttachments);
            DeleteAttachmentCommand = new AsyncCommand<AttachmentViewModel>(ExecuteDeleteAttachment);

            AddAttachmentFromCameraCommand = new AsyncCommand(ExecuteAddAttachmentFromCamera);
            AddAttachmentFromGalleryCommand = new AsyncCommand(ExecuteAddAttachmentFromGallery);
            AddAttachmentFromFileCommand = new AsyncCommand(ExecuteAddAttachmentFromFile);

            EditAttachmentCommand = new Command<AttachmentViewModel>((AttachmentViewModel) => ExecuteEditAttachmentPopup(AttachmentViewModel));

            ManageAndroidMenuCommand = new Command(() => ExecuteManageAndroidMenu());

            // Selecting the attachment tab loads the list for that card. If the list is already
            // loaded, the current list is kept because _loadedOnce stays true.
            MessagingCenter.Subscribe<CardEditViewModel>(this, "CardAttachmentTabSelected", async cardEditViewModel =>
            {
                await InitializeAttachmentsList(cardEditViewModel.ID);
            });

            // Messages from the description popup apply a removal or an edit to this list
            // directly, without reloading from the service.
            MessagingCenter.Subscribe<CardEditAttachmentDescriptionViewModel> (this, "RemoveCardAttachment", RemoveAttachmentFromPopup);
            MessagingCenter.Subscribe<CardEditAttachmentDescriptionViewModel, AttachmentViewModel> (this, "CardAttachmentUpdate", EditAttachmentFromPopup);

            // This handler resets the cache and registers the hub handlers before loading, so hub
            // events are handled from the first refresh message onward.
            MessagingCenter.Subscribe<CardEditViewModel>(this, "RefreshCardAttachements", async cardEditViewModel =>
            {
                await RefreshCardAttachements(cardEditViewModel);
            });
        }

        #endregion

        /// <summary>
        /// Order matters: clearing _loadedOnce first makes the load that follows go to the service
        /// instead of returning the current list.
        /// </summary>
        private async Task RefreshCardAttachements(CardEditViewModel cardEditViewModel)
        {
            _loadedOnce = false;
            InitializeSignalR();
            await InitializeAttachmentsList(cardEditViewModel.ID);
        }

        /// <summary>
        /// Finds the item by ProjectBoardCardAttachmentId and puts the popup's view model at the
        /// same index, so list order is kept. If no item matches, nothing changes.
        /// </summary>
        private void EditAttachmentFromPopup(CardEditAttachmentDescriptionViewModel cardEditAttachmentDescriptionViewModel, AttachmentViewModel attachmentViewModel)
        {
            var attachment = Attachments.FirstOrDefault(x => x.ProjectBoardCardAttachmentId == cardEditAttachmentDescriptionViewModel.ProjectBoardCardAttachmentId);
            if (attachment != null)
            {
                Attachments[Attachments.IndexOf(attachment)] = attachmentViewModel;
            }
        }

        private void RemoveAttachmentFromPopup(CardEditAttachmentDescriptionViewModel cardEditAttachmentDescriptionViewModel)
        {

            RemoveAttachment(cardEditAttachmentDescriptionViewModel.ProjectBoardCardAttachmentId);
        }

        /// <summary>
        /// Shared by popup removal and the delete command. It matches on
        /// ProjectBoardCardAttachmentId alone and does nothing when no item has that ID.
        /// </summary>
        private void RemoveAttachment(int projectBoardCardAttachmentId)
        {
            var attachment = Attachments.FirstOrDefault(X =>  X.ProjectBoardCardAttachmentId == projectBoardCardAttachmentId);
            if (attachment != null)
            {
                Attachments.Remove(attachment);
            }
        }

        /// <summary>
        /// Handler for the downloader's OnFileDownloaded event. It reports success or failure based
        /// on FileSaved.
        /// </summary>
        private void Downloader_OnFileDownloaded(object sender, DownloadEventArgs e)
        {
            if (e.FileSaved)
            {
                _navigationService.DisplayMessage(AppStrings.CardEdit_DownloadAttachmentEnded);
            }
            else
            {
                _navigationService.DisplayMessage(AppStrings.CardEdit_DownloadAttachmentError);
            }
        }


        /// <summary>
        /// Stores the card ID and assigns whatever LoadAttachments returns. When the list is
        /// already loaded, that is the same collection.
        /// </summary>
        private async Task InitializeAttachmentsList(int cardId)
        {
            CardId = cardId;
            Attachments = await LoadAttachments(cardId);
        }

        /// <summary>
        /// Calls the service only while _loadedOnce is false. A successful fetch with 3 items sets
        /// DisplayList true and DisplayNoData false and returns the 3 mapped items. A successful
        /// fetch with 0 items, or a failed one, shows the no-data state and returns an empty
        /// collection. _loadedOnce becomes true on any success, even an empty one, but stays false
        /// after a failure so the next call tries again.
        /// </summary>
        private async Task<ObservableCollection<AttachmentViewModel>> LoadAttachments(int cardId)
        {
            CardId = cardId;
            if (!_loadedOnce)
            {
                var mapper = new Mappers.AttachmentMapper();

                IsBusy = true;
                var result = await _attachmentService.GetAttachments(CardId);
                if (result.IsSuccess)
                {
                    _loadedOnce = true;

                    if (result.Value.Count() != 0)
                    {
                        
                        SetListNoDataDisplay(false);
                        IsBusy = false;
                        IsRefreshing = false;
                        return new ObservableCollection<AttachmentViewModel>(result.Value
                            .Select(i => mapper.MapModelToViewModel(i))
                            .ToList());
                    }
                }
                else
                {
                    // After the errors are shown, control falls through to the no-data state
                    // below.
                    _navigationService.DisplayMessage(result.GetErrorMessages());
                }

                SetListNoDataDisplay(true);
                IsBusy = false;
                IsRefreshing = false;
                return new ObservableCollection<AttachmentViewModel>();
            }
            // Already loaded: the current list is returned unchanged, and IsBusy and IsRefreshing
            // are not touched.
            return Attachments;
        }

        /// <summary>
        /// DisplayNoData and DisplayList are always set to opposite values.
        /// </summary>
        private void SetListNoDataDisplay(bool displayNoData)
        {
            DisplayNoData = displayNoData;
            DisplayList = !displayNoData;
        }


        /// <summary>
        /// Display name and delete handlers do not filter on projectBoardCardId, so events for any
        /// card on the board reach this list. Created events are only added for this card.
        /// </summary>
        protected override void InitializeSignalR()
        {
            // If GetLanrinexHub returns null, nothing is registered and a later call can try
            // again.
            var hub = SignalRClient.GetLanrinexHub(SignalRClient.HubName.Board);
            if (hub != null && !ReferenceEquals(hub, _registeredHubProxy))
            {
                // Recorded before the handlers are attached, so the reference check above skips
                // this proxy on later calls.
                _registeredHubProxy = hub;
                // Detects when an attachment display name changes
                hub.On<int, int, string>("projectBoardCardAttachmentDisplayNameChanged",
                    (projectBoardCardId, attachmentId, displayName) =>
                    {
                        AttachmentDisplayNameChanged(attachmentId, displayName);
                    });

                // Detects when an attachment is created
                hub.On<int, int, string, int>("projectBoardCardAttachmentCreated",
                    async (projectBoardCardId, attachmentRelationId, uniqueIdentifier, attachmentId) =>
                    {
                        if (projectBoardCardId == CardId)
                        {
                            await AttachmentCreated(attachmentRelationId);
                        }
                    });

                //Detects when an attachment is deleted
                hub.On<int, int, int>("projectBoardCardAttachmentDeleted",
                    (projectBoardCardId, attachmentRelationId, attachmentId) =>
                    {
                        AttachmentDeleted(attachmentId, attachmentRelationId);
                    });
            }
        }

        /// <summary>
        /// Removes an item only when both its attachment ID and its relation ID match the event.
        /// The search runs on the main thread, against the bound collection.
        /// </summary>
        private void AttachmentDeleted(int attachmentId, int attachmentRelationId)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var attachment = Attachments.FirstOrDefault(x => x.ID == attachmentId && x.ProjectBoardCardAttachmentId == attachmentRelationId);
                if (attachment != null)
                {
                    Attachments.Remove(attachment);
                }
            });
        }

        /// <summary>
        /// Fetches the new relation by ID, maps the first element of the returned value, appends it
        /// and then resorts. The list update is queued to the main thread; on failure the service's
        /// error messages are shown instead.
        /// </summary>
        private async Task AttachmentCreated(int attachmentRelationId)
        {
            try
            {
                var mapper = new Mappers.AttachmentMapper();
                IsBusy = true;
                var result = await _attachmentService.Get(attachmentRelationId);
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (result.IsSuccess)
                    {
                        if (result.Value[0] != null)
                        {
                            Attachments.Add(mapper.MapModelToViewModel(result.Value[0]));
                            RefreshAttachmentSorting();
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
                IsBusy = false;
            }
        }

        /// <summary>
        /// Changes Description on the item whose ID matches. The item stays in the collection at
        /// the same position.
        /// </summary>
        private void AttachmentDisplayNameChanged(int attachmentId, string displayName)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                var attachment = Attachments.FirstOrDefault(x => x.ID == attachmentId);
                if (attachment != null)
                {
                    attachment.Description = displayName;
                }
            });
        }

        /// <summary>
        /// Builds a new collection sorted by UploadDate ascending, with ties broken by ID
        /// descending, and assigns it so the binding sees a new Attachments. For example, items
        /// with dates D1 (ID 4), D2 (ID 7) and D2 (ID 9), where D1 is earlier, end up ordered 4, 9,
        /// 7.
        /// </summary>
        private void  RefreshAttachmentSorting()
        {
                Attachments = new ObservableCollection<AttachmentViewModel>(Attachments.OrderBy(x => x.UploadDate).ThenByDescending(x => x.ID));
        }



        #region OpenAttachementCommand

        /// <summary>
        /// Files whose FileType starts with "image" open in a popup. Other files are downloaded,
        /// and a FileSize above 25000000 asks for confirmation first. For example, 30000000 prompts
        /// and a No stops there, while 1000 downloads at once. Downloader_OnFileDownloaded reports
        /// how the download ended.
        /// </summary>
        private async Task ExecuteOpenCommand(AttachmentViewModel obj)
        {
            var selectedFile = obj;

            // Display image player if it's an image
            if (selectedFile.FileType.StartsWith("image"))
            {
                await _navigationService.DisplayPopup(TargetPopup.CardAttachementImage, selectedFile);
            }
            else
            {
                bool confirmed;

                if (selectedFile.FileSize > 25000000)
                {
                    confirmed = await Application.Current.MainPage.DisplayAlert(AppStrings.CardEdit_DownloadAttachmentConfirmTitle, AppStrings.CardEdit_DownloadAttachmentConfirmBody, AppStrings.Yes, AppStrings.No);
                }
                else
                {
                    confirmed = true;
                }

                if (confirmed)
                {
                    IsBusy = true;
                    // The downloader is resolved through DependencyService. The file is saved with
                    // the attachment's FileName under the folder name passed here.
                    IDownloader downloader = DependencyService.Get<IDownloader>();
                    downloader.OnFileDownloaded += Downloader_OnFileDownloaded;
                    downloader.DownloadFile(selectedFile.AttachementUrl, "Lanrinex", selectedFile.FileName);
                    // DownloadFile is not awaited, so IsBusy covers only starting the download;
                    // the outcome arrives through the event.
                    IsBusy = false;
                }
            }
        }

        public AsyncCommand<AttachmentViewModel> OpenAttachmentCommand
        {
            get => _openAttachmentCommand;
            set => SetProperty(ref _openAttachmentCommand, value);
        }

        public AsyncCommand<AttachmentViewModel> _openAttachmentCommand;

        #endregion

        #region EditAttachementDescriptionCommand
        /// <summary>
        /// Opens the description popup for the item. Edits made there reach this list when the
        /// CardAttachmentUpdate or RemoveCardAttachment messages arrive.
        /// </summary>
        private void ExecuteEditAttachmentPopup(AttachmentViewModel attachmentViewModel)
        {
            _navigationService.DisplayPopup(TargetPopup.CardAttachmentDescription, attachmentViewModel);
        }

        // The command that open the edit description popup
        public Command EditAttachmentCommand
        {
            get => _editAttachmentCommand;
            set => SetProperty(ref _editAttachmentCommand, value);
        }

        private Command _editAttachmentCommand;
        #endregion

       
        #region RefreshAttachmentsCommand

        /// <summary>
        /// Clears _loadedOnce so the reload goes to the service. LoadAttachments clears
        /// IsRefreshing when the fetch ends.
        /// </summary>
        private async Task ExecuteRefreshAttachments(AttachmentViewModel obj)
        {
            _loadedOnce = false;
            _isRefreshing = true;
            await InitializeAttachmentsList(CardId);
        }

        public AsyncCommand<AttachmentViewModel> RefreshAttachmentsCommand
        {
            get => _refreshAttachmentsCommand;
            set => SetProperty(ref _refreshAttachmentsCommand, value);
        }

        private AsyncCommand<AttachmentViewModel> _refreshAttachmentsCommand;

        #endregion

        #region DeleteAttachmentCommand
        /// <summary>
        /// Asks for confirmation, then deletes on the server by relation ID. The local item is
        /// removed only after the server reports success; on failure the list stays as it is and
        /// the errors are shown.
        /// </summary>
        private async Task ExecuteDeleteAttachment(AttachmentViewModel attachmentViewModel)
        {
            var confirmed = await Application.Current.MainPage
                .DisplayAlert(AppStrings.CardEdit_DeleteAttachmentConfirmTitle, AppStrings.CardEdit_DeleteAttachmentConfirmBody, AppStrings.Yes, AppStrings.No);
            if (confirmed)
            {
                IsBusy = true;
                var result = await _attachmentService.Delete(attachmentViewModel.ProjectBoardCardAttachmentId);
                if (result.IsSuccess)
                {
                    RemoveAttachment(attachmentViewModel.ProjectBoardCardAttachmentId);
                }
                else
                {
                    _navigationService.DisplayMessage(result.GetErrorMessages());
                }
                IsBusy = false;
            }
        }

        public AsyncCommand<AttachmentViewModel> DeleteAttachmentCommand
        {
            get => _deleteAttachmentCommand;
            set => SetProperty(ref _deleteAttachmentCommand, value);
        }

        private AsyncCommand<AttachmentViewModel> _deleteAttachmentCommand;

        #endregion

        #region AddAttachment


        /// <summary>
        /// The setter also raises a change for IsAndroidMenuClosed, because that property is
        /// computed from the same field and has no setter of its own.
        /// </summary>
        public bool IsAndroidMenuOpen
        {
            get
            {
                return _isAndroidMenuOpen;
            }
            set
            {
                SetProperty(ref _isAndroidMenuOpen, value);
                OnPropertyChanged(nameof(IsAndroidMenuClosed));
            }
        }
        public bool IsAndroidMenuClosed => !_isAndroidMenuOpen;
        /// <summary>
        /// Toggles the menu open or closed. Each add command closes it before it starts.
        /// </summary>
        private void ExecuteManageAndroidMenu()
        {
            IsAndroidMenuOpen = !IsAndroidMenuOpen;
        }

        public Command ManageAndroidMenuCommand
        {
            get => _manageAndroidMenuCommand;
            set => SetProperty(ref _manageAndroidMenuCommand, value);
        }


        private Command _manageAndroidMenuCommand;



        // Add an attachment from camera
        private async Task ExecuteAddAttachmentFromCamera()
        {
            // Closes the menu, initializes the media plugin and then opens the camera. A null
            // result means no photo was taken, and nothing is uploaded. The photo stream is
            // validated before Create is called with the card ID and the photo's path. The finally
            // block clears IsBusy even if a call throws.
            IsAndroidMenuOpen = false;
            try
            {
                IsBusy = true; 
                // Take a picture from camera

                var options = new StoreCameraMediaOptions();

                await CrossMedia.Current.Initialize();
                var result = await CrossMedia.Current.TakePhotoAsync(options);

                if (result != null)
                {
                    var fileStream = result.GetStream() as FileStream;

                    // Validate the file properties
                    if (LanrinexHelper.ValidateFileToUpload(fileStream))
                    {
                        IsBusy = true;
                        var apiResult = await _attachmentService.Create(CardId, fileStream, result.Path);
                        if (!apiResult.IsSuccess)
                        {
                            _navigationService.DisplayMessage(apiResult.GetErrorMessages());
                        }
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }

        }

        public AsyncCommand AddAttachmentFromCameraCommand
        {
            get => _addAttachmentFromCameraCommand;
            set => SetProperty(ref _addAttachmentFromCameraCommand, value);
        }

        private AsyncCommand _addAttachmentFromCameraCommand;



        // Add an attachment from gallery
        private async Task ExecuteAddAttachmentFromGallery()
        {
            // Same flow as the camera command, except that PickPhotoAsync chooses an existing
            // photo.
            IsAndroidMenuOpen = false;
            try
            {
                IsBusy = true;
                    
                // Pick a picture from gallery
                await CrossMedia.Current.Initialize();
                var result = await CrossMedia.Current.PickPhotoAsync();

                if (result != null)
                {
                    var fileStream = result.GetStream() as FileStream;

                    // Validate the file properties
                    if (LanrinexHelper.ValidateFileToUpload(fileStream))
                    {
                        IsBusy = true;
                        var apiResult = await _attachmentService.Create(CardId, fileStream, result.Path);
                        if (!apiResult.IsSuccess)
                        {
                            _navigationService.DisplayMessage(apiResult.GetErrorMessages());
                        }
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }

        }

        public AsyncCommand AddAttachmentFromGalleryCommand
        {
            get => _addAttachmentFromGalleryCommand;
            set => SetProperty(ref _addAttachmentFromGalleryCommand, value);
        }

        private AsyncCommand _addAttachmentFromGalleryCommand;

        // Add an attachment from file
        private async Task ExecuteAddAttachmentFromFile()
        {
            // Same flow using the file picker. The upload is named by the picked file's FileName
            // rather than by a path.
            IsAndroidMenuOpen = false;
            try
            {
                IsBusy = true;
                // Take a file
                var file = await CrossFilePicker.Current.PickFile();
                if (file != null)
                {
                    var fileStream = file.GetStream();

                    // Validate the file properties
                    if (LanrinexHelper.ValidateFileToUpload(fileStream))
                    {
                        IsBusy = true;
                        var result = await _attachmentService.Create(CardId, fileStream, file.FileName);
                        if (!result.IsSuccess)
                        {
                            _navigationService.DisplayMessage(result.GetErrorMessages());
                        }
                    }
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public AsyncCommand AddAttachmentFromFileCommand
        {
            get => _addAttachmentFromFileCommand;
            set => SetProperty(ref _addAttachmentFromFileCommand, value);
        }

        private AsyncCommand _addAttachmentFromFileCommand;

        #endregion


        #region Properties
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }

        /// <summary>
        /// Set on every load. The created-event handler compares against it and the upload commands
        /// send it, so it must match the card being shown.
        /// </summary>
        public int CardId
        {
            get => _cardId;
            set => SetProperty(ref _cardId, value);
        }

        public bool DisplayNoData
        {
            get => _displayNoData;
            set => SetProperty(ref _displayNoData, value);
        }

        public ObservableCollection<AttachmentViewModel> Attachments
        {
            get => _attachments;
            set => SetProperty(ref _attachments, value);
        }

        /// <summary>
        /// Kept opposite to DisplayNoData by SetListNoDataDisplay.
        /// </summary>
        public bool DisplayList
        {
            get => _displayList;
            set => SetProperty(ref _displayList, value);
        }


        #endregion



        private bool _displayList;
    }
}
