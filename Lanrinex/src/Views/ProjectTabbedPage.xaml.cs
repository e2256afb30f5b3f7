/*
 * Builds a project detail page that creates its own view model from services resolved out of the
 * app container, binds toolbar items to that view model's commands and visibility flags, and opens
 * on a given tab. iOS and other platforms get different toolbar layouts. Once the page is detached
 * from its parent, the view model's hub subscriptions are stopped.
 */
using Autofac;
using Lanrinex.CustomControls;
using Lanrinex.Services.Interfaces;
using Lanrinex.ViewModels;
using Plugin.Multilingual;
using Syncfusion.XForms.TabView;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Application = Xamarin.Forms.Application;

namespace Lanrinex.Views
{
    using Resources;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProjectTabbedPage : ContentPage
    {
        public ProjectTabbedPage(int projectId, int tabIndex)
        {
            InitializeComponent();

            // The `as` cast yields null instead of throwing if the resource has another type; the
            // value is used only for the iOS icon glyph.
            var fontFamily = Application.Current.Resources["MaterialFontFamily"] as OnPlatform<string>;
            var container = App.GetContainer();

            // OnParentSet casts BindingContext back to this type, so assigning a different kind of
            // object as BindingContext would make that cast throw.
            var viewModel = new ProjectDetailViewModel(projectId, container.Resolve<IProjectService>(), container.Resolve<INavigationService>());

            // Toolbar items inherit the page's binding context, so the string paths below resolve
            // against this view model.
            BindingContext = viewModel;

            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS shows two primary items, "add task" and an icon that opens an action sheet;
                // other platforms put edit, assign-members and delete in the secondary overflow
                // menu.
                var addTaskItem = new BindableToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 0,
                    Text = AppStrings.Action_AddTask
                };
                // Paths are matched to view model property names at runtime, so a renamed property
                // silently breaks the binding.
                addTaskItem.SetBinding(MenuItem.CommandProperty, "AddTaskCommand");
                addTaskItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "DisplayAddTask");
                ToolbarItems.Add(addTaskItem);

                var moreItem = new BindableToolbarItem
                {
                    Order = ToolbarItemOrder.Primary,
                    Priority = 1,
                    IconImageSource = new FontImageSource { FontFamily = fontFamily, Glyph = "\U0000e5d3" }
                };
                moreItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "CanEdit");
                moreItem.SetBinding(MenuItem.CommandProperty, "ActionSheetCommand");
                ToolbarItems.Add(moreItem);
            }
            else
            {
                var editItem = new BindableToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 0,
                    IsVisible = false,
                    Text = AppStrings.EditProject_Action
                };
                // The binding to CanEdit replaces the initial IsVisible value once it resolves.
                editItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "CanEdit");
                editItem.SetBinding(MenuItem.CommandProperty, "ProjectEditCommand");
                ToolbarItems.Add(editItem);

                var assignMembersItem = new BindableToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 0,
                    IsVisible = false,
                    Text = AppStrings.AssignProjectMembers_Action
                };
                assignMembersItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "CanEdit");
                assignMembersItem.SetBinding(MenuItem.CommandProperty, "ProjectAssignMembersCommand");
                ToolbarItems.Add(assignMembersItem);

                var deleteItem = new BindableToolbarItem
                {
                    Order = ToolbarItemOrder.Secondary,
                    Priority = 0,
                    IsVisible = true,
                    Text = AppStrings.DeleteProject_Action
                };
                // Despite the initial true, this item is hidden whenever CanEdit is false.
                deleteItem.SetBinding(BindableToolbarItem.IsVisibleProperty, "CanEdit");
                deleteItem.SetBinding(MenuItem.CommandProperty, "ProjectDeleteCommand");
                ToolbarItems.Add(deleteItem);
            }

            // TabView comes from the XAML, so it exists only after InitializeComponent; tabIndex
            // is not range-checked here.
            TabView.SelectedIndex = tabIndex;
        }

        /// <summary>
        /// A page popped off the navigation stack loses its parent and is not shown again, so its
        /// view model stops following the hubs.
        /// </summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // OnParentSet also runs when the page is attached, so only the null-parent case stops
            // the subscriptions.
            if (Parent == null)
            {
                ((ProjectDetailViewModel)BindingContext).StopHubSubscriptions();
            }
        }
    }
}
