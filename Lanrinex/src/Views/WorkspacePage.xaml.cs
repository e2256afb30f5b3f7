/*
 * Builds the workspace screen by resolving services from the app container and giving them to a
 * new WorkspaceViewModel, which becomes the page's binding context. Toolbar items are then added
 * for the current platform, and each one binds its command by name to that view model. iOS gets an
 * add-task item and an icon item in the primary area, and Android gets date-view and project-view
 * entries. When a stored notification is present, appearing opens the card editor for it.
 */
using Autofac;
using Lanrinex.Models;
using Lanrinex.Services;
using Lanrinex.Services.Interfaces;
using Lanrinex.Resources;
using Lanrinex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Lanrinex.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WorkspacePage : ContentPage
    {

        /// <summary>
        /// When non-null, OnAppearing opens the card editor for this notification's EntityId.
        /// </summary>
        private NotificationMessageData _action;
        public WorkspacePage(NotificationMessageData notificationData = null)
        {
            var container = App.GetContainer();

            InitializeComponent();

            // The toolbar command bindings below look up their property names on this view model.
            BindingContext = new WorkspaceViewModel(container.Resolve<ICardService>(), container.Resolve<INavigationService>(), container.Resolve<IUserCompanyPreferenceService>());

            // The "as" cast yields null if the resource isn't an OnPlatform<string>; the value is
            // only used by the iOS icon item.
            var customFonts = (Application.Current.Resources["MaterialFontFamily"] as OnPlatform<string>);
            if (Device.RuntimePlatform == "iOS")
            {

                var menu_addTask = new ToolbarItem()
                {
                    Text = AppStrings.Action_AddTask,
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0
                };
                // This binds by property name, so a name the view model lacks leaves the item
                // without a command instead of throwing.
                menu_addTask.SetBinding(MenuItem.CommandProperty, "AddCardCommand");
                ToolbarItems.Add(menu_addTask);

                // This item has no text, only a font glyph; Priority 1 places it after add-task.
                var nav_arrow = new ToolbarItem()
                {
                    IconImageSource = new FontImageSource {
                        FontFamily = customFonts,
                        Glyph = "\ue5d3"
                    },
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1
                };
                nav_arrow.SetBinding(MenuItem.CommandProperty, "ActionSheetCommand");
                ToolbarItems.Add(nav_arrow);

            }

            // Secondary items appear in the Android overflow menu rather than as toolbar buttons.
            if (Device.RuntimePlatform == "Android")
            {
                var menu_date_view = new ToolbarItem()
                {
                    Text = AppStrings.Workspace_Date_View,
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 0
                };
                menu_date_view.SetBinding(MenuItem.CommandProperty, "DateViewCommand");
                ToolbarItems.Add(menu_date_view);

                var menu_project_view = new ToolbarItem()
                {
                    Text = AppStrings.Workspace_Project_View,
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 1
                };
                menu_project_view.SetBinding(MenuItem.CommandProperty, "ProjectViewCommand");

                ToolbarItems.Add(menu_project_view);
            }
        } 
        protected override void OnAppearing()
        {
            if (_action != null) 
            {
                // This runs on every appearance while _action is set; a CommentMention type
                // selects the Discussion section, and any other type selects CardInfo.
                App.GetContainer().Resolve<INavigationService>().NavigateToPage(TargetPage.CardEdit, true, _action.EntityId, (int)_action.NotificationType == (int)NotificationCenterType.CommentMention ? Support.CardEditSelectIndex.Discussion : Support.CardEditSelectIndex.CardInfo); ;
            }
        } 

    }
}
