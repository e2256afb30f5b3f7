/*
 * Swaps the navigation button icon in a master-detail page's toolbar to show whether notifications
 * are pending. On every layout pass, after the base layout, it finds the toolbar by a fixed
 * resource id and walks its children. For each image button whose drawable is a drawer arrow or a
 * bitmap, it sets one of two fixed drawables, chosen by LanrinexHelper.Notifications.
 */
using Android.Content;
using AndroidX.AppCompat.Graphics.Drawable;
using AndroidX.AppCompat.Widget;
using Android.Graphics.Drawables;
using Android.Widget;
using Lanrinex.Droid.CustomRenderers;
using Lanrinex.Services.Interfaces;
using Lanrinex.Support;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;
using AndroidX.DrawerLayout.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using ImageButton = Android.Widget.ImageButton;

namespace Lanrinex.Droid.CustomRenderers
{
	public class NavigationIconRenderer : MasterDetailPageRenderer, ILayoutRefresher
	{
		private bool _hasNotifications;

		public void RefreshLayout(bool hasNotifications)
		{
			_hasNotifications = hasNotifications;
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			base.OnLayout(changed, l, t, r, b);
			var toolbar = FindViewById<Toolbar>(2131231098);

			// If no toolbar is found, this pass leaves all icons as they are.
			if (toolbar == null)
				return;

			int childCount = toolbar.ChildCount;

			for (int index = 0; index < childCount; index++)
			{
				var child = toolbar.GetChildAt(index);
				var imageButton = child as ImageButton;
				var imageButtonIcon = (Drawable)(imageButton?.Drawable as DrawerArrowDrawable) ?? imageButton?.Drawable as BitmapDrawable;

				if (imageButtonIcon == null)
					continue;
				// The badge choice follows LanrinexHelper.Notifications, read again on every
				// layout pass.
				_hasNotifications = LanrinexHelper.Notifications;
				if (_hasNotifications)
					imageButton.SetImageDrawable(Forms.Context.GetDrawable(2131165561));
				else
					imageButton.SetImageDrawable(Forms.Context.GetDrawable(2131165560));

			}
		}
	}
}
