/*
 * Holds one group for a grouped list of notes: the DateTime the group is keyed by, in Name, and
 * its NoteViewModel items. Both properties raise change notifications through SetProperty when
 * replaced, and the ObservableCollection reports additions and removals itself.
 */
using Lanrinex.ViewModels.Cards;
using System;
using System.Collections.ObjectModel;

namespace Lanrinex.ViewModels
{
    public class GroupedNoteViewModel : BaseViewModel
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

        private ObservableCollection<NoteViewModel> _groupItems;

        public ObservableCollection<NoteViewModel> GroupItems
        {
            get { return _groupItems; }
            set
            {
                SetProperty(ref _groupItems, value);
            }
        }
    }
}
