/*
 * Holds one group for a grouped list of card notes: the DateTime the group is keyed by, in Name,
 * and its CardNoteViewModel items. Both properties raise change notifications through SetProperty
 * when replaced, and the ObservableCollection reports additions and removals itself.
 */
using Lanrinex.ViewModels.Cards;
using System;
using System.Collections.ObjectModel;

namespace Lanrinex.ViewModels
{
    public class GroupedCardNoteViewModel : BaseViewModel
    {
        private DateTime _name;

        public DateTime Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        private ObservableCollection<CardNoteViewModel> _groupItems;

        public ObservableCollection<CardNoteViewModel> GroupItems
        {
            get { return _groupItems; }
            set
            {
                SetProperty(ref _groupItems, value);
            }
        }
    }
}
