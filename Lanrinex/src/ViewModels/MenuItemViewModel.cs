/*
 * Plain data for one menu entry, with no change notification of its own.
 */
using Lanrinex.Services;

namespace Lanrinex.ViewModels
{
    public class MenuItemViewModel
    {
        public MenuItemType Type { get; set; }
        public string Title { get; set; }
        public string Icon { get; set; }
        public bool IsDisabled { get; set; }
        public bool IncludeBubbleCount { get; set; }
    }
}
