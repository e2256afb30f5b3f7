using Xamarin.Forms;

namespace Lanrinex.CustomControls
{
    public class BindableToolbarItem : ToolbarItem
    {
        #region IsVisible

        public bool IsVisible
        {
            get { return (bool)GetValue(IsVisibleProperty); }
            set { SetValue(IsVisibleProperty, value); }
        }

        /// <summary>
        /// Defaults to true so an item with no binding stays on the toolbar.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), true, BindingMode.TwoWay, propertyChanged: OnIsVisibleChanged);

        /// <summary>
        /// Keeps the page's ToolbarItems in step with IsVisible, since ToolbarItem has no
        /// visibility of its own; hiding means removing it from the page.
        /// </summary>
        private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var toolbarItem = bindable as BindableToolbarItem;
            // Before the item has a parent page there is no toolbar to change, so the change is
            // ignored at that point.
            if (toolbarItem == null || toolbarItem.Parent == null)
                return;

            // The parent is cast to ContentPage, so this item only works on a ContentPage.
            var toolbarItems = ((ContentPage)toolbarItem.Parent).ToolbarItems;

            // If the item is set as visible, add it if ToolBar doesn't contains the item yet
            if ((bool)newvalue)
            {
                // The add is queued on the main thread because the binding may change the value
                // from another thread.
                Device.BeginInvokeOnMainThread(() => { if (!toolbarItems.Contains(toolbarItem)) toolbarItems.Add(toolbarItem); });
            }
            // If the item is set as not visible, then remove it from the Toolbar
            else
            {
                Device.BeginInvokeOnMainThread(() => toolbarItems.Remove(toolbarItem));
            }
        }

        #endregion
    }
}
