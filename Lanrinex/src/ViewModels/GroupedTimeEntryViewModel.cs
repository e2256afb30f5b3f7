/*
 * Holds a group of time entry rows for a grouped list: the ObservableCollection base is filled
 * from the given rows, and the extra properties carry header values such as Date and totals. Only
 * TotalMinutesString raises a change notification, so the other properties need to be set before
 * the group is bound.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Lanrinex.ViewModels {
    public class GroupedTimeEntryViewModel : ObservableCollection<GroupedTimeEntryRowViewModel> {
        public DateTime Date { get; set; }
        public int TotalMinutes { get; set; }

        private string _totalMinutesString;
        public string TotalMinutesString {
            get { return _totalMinutesString; }
            set {
                _totalMinutesString = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(TotalMinutesString)));
            }
        }

        public int TimeEntriesByCombinationCount { get; set; }
        public bool IsToday { get; set; }
        public IEnumerable<GroupedTimeEntryRowViewModel> GroupDetailRows { get; set; }
        public string Name { get; internal set; }

        public GroupedTimeEntryViewModel(string name, List<GroupedTimeEntryRowViewModel> timeEntries) : base(timeEntries) {
            Name = name;
        }
    }
}
