/*
 * Shows a project's labels for one card and lets the user toggle whether each label is assigned.
 * The constructor wires the commands and starts an unawaited load that fills Labels from the label
 * service, with assigned labels first and then sorted by name. Each tap flips the item's
 * IsAssigned locally and sends the item to the card service. If the server rejects the change, the
 * whole list is reloaded so the flipped flag is replaced by the server's state. DoneCommand only
 * closes the top popup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Lanrinex.Support;
using Lanrinex.Mappers;
using Lanrinex.Services.Interfaces;
using Lanrinex.Models;
using Lanrinex.ViewModels.Lookups;

namespace Lanrinex.ViewModels.Cards
{
    public class CardAssignLabelViewModel : BaseViewModel
    {
        private readonly ICardService _cardService;
        private readonly IProjectLabelService _projectLabelService;
        private readonly INavigationService _navigationService;
        /// <summary>
        /// The card whose project labels are listed and whose label set is changed; the same id is
        /// passed to both services.
        /// </summary>
        int _cardId;

        public CardAssignLabelViewModel(int cardId, ICardService cardService, IProjectLabelService projectLabelService, INavigationService navigationService)
        {
            _cardService = cardService;
            _projectLabelService = projectLabelService;
            _navigationService = navigationService;
            _cardId = cardId;

            LabelAssignedCommand = new AsyncCommand<LookupCardAssignLabelViewModel>(ExecuteLabelAssigned);
            DoneCommand = new Command(ExecuteDone);
            // This is an async void call, so the constructor returns before the labels arrive and
            // cannot observe any exception from the load.
            InitializeProjectLabels();
        }

        ObservableCollection<LookupCardAssignLabelViewModel> _labels;
        bool _displayNoData;

        public bool DisplayNoData
        {
            get { return _displayNoData; }
            set { SetProperty(ref _displayNoData, value); }
        }

        public ObservableCollection<LookupCardAssignLabelViewModel> Labels
        {
            get
            {
                return _labels;
            }

            set
            {
                SetProperty(ref _labels, value);
            }
        }

        /// <summary>
        /// Replaces Labels with a new collection on each run, so bindings see one property change
        /// for the whole list. It is also called after a failed toggle to undo the local flip.
        /// </summary>
        async void InitializeProjectLabels()
        {
            Labels = await LoadLabels();
        }

        async Task<ObservableCollection<LookupCardAssignLabelViewModel>> LoadLabels()
        {
            var projectLabelMapper = new ProjectLabelMapper();
            IsBusy = true;
            var response = await _projectLabelService.GetProjectLabels(_cardId);

            // Gives the view an empty list to bind to while the first load is still running.
            if (Labels == null)
                Labels = new ObservableCollection<LookupCardAssignLabelViewModel>();

            if (response.IsSuccess)
            {
                // A successful but empty response falls through to the shared no-data path below,
                // the same way a failed one does.
                if (response.Value.Count != 0)
                {
                    IsBusy = false;
                    DisplayNoData = false;
                    // Sort example: assigned "Bug", unassigned "Alpha" and assigned "Api" come out
                    // as Api, Bug, Alpha. OrderByDescending on the bool puts true before false,
                    // and ThenBy orders names within each group.
                    return new ObservableCollection<LookupCardAssignLabelViewModel>(response.Value.Select(item => new LookupCardAssignLabelViewModel
                                                                                                                   {
                                                                                                                       ID = item.ID,
                                                                                                                       Label = projectLabelMapper.MapModelToCardLabelViewModel(item.Label),
                                                                                                                       IsAssigned = item.IsAssigned,
                                                                                                                       Version = item.Label.Version

                                                                                                                   }).ToList()
                                                                                                                     .OrderByDescending(z => z.IsAssigned)
                                                                                                                     .ThenBy(z => z.Label.Name)
                                                                                    );
                }
            }
            else _navigationService.DisplayMessage(response.GetErrorMessages());

            // Reached on a failed or an empty response; any error message has already been shown
            // above.
            DisplayNoData = true;
            IsBusy = false;
            return new ObservableCollection<LookupCardAssignLabelViewModel>();
        }

        AsyncCommand<LookupCardAssignLabelViewModel> _labelAssignedCommand;

        public AsyncCommand<LookupCardAssignLabelViewModel> LabelAssignedCommand
        {
            get
            {
                return _labelAssignedCommand;
            }

            set
            {
                SetProperty(ref _labelAssignedCommand, value);
            }
        }

        private async Task ExecuteLabelAssigned(LookupCardAssignLabelViewModel selectedLabel)
        {
            IsBusy = true;

            if (selectedLabel != null)
            {
                // The flag is flipped before the request, so the service receives the desired new
                // state and the item changes at once in the view.
                selectedLabel.IsAssigned = !selectedLabel.IsAssigned;
                var response = await _cardService.ManageAssignedLabels(_cardId, selectedLabel);

                if(!response.IsSuccess)
                {
                    // The reload is not awaited, so it finishes after the error message is shown
                    // and after IsBusy is cleared below.
                    InitializeProjectLabels();
                    _navigationService.DisplayMessage(response.GetErrorMessages());
                }
            }
            IsBusy = false;
        }

        Command _doneCommand;

        public Command DoneCommand
        {
            get
            {
                return _doneCommand;
            }

            set
            {
                SetProperty(ref _doneCommand, value);
            }
        }

        private void ExecuteDone()
        {
            _navigationService.HideTopPopup();
        }
    }
}
