/*
 * Colors an Android list cell by selection state. GetCellCore keeps the native view the base
 * renderer builds and resets the flag. Each later IsSelected change flips that flag, then paints
 * the kept view with the cell's SelectedItemBackgroundColor when it is set, or white when it is
 * cleared.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Lanrinex.CustomControls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace Lanrinex.Droid.CustomRenderers
{
	public class LanrinexViewCellRenderer : ViewCellRenderer
	{
		private View _cellCore;
		private Drawable _unselectedBackground;
		private bool _selected;

		protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
		{
			// Kept in a field so that later property changes recolor this same view.
			_cellCore = base.GetCellCore(item, convertView, parent, context);
			_selected = false;
			_unselectedBackground = _cellCore.Background;
			return _cellCore;
		}

		protected override void OnCellPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			base.OnCellPropertyChanged(sender, args);

			if (args.PropertyName == "IsSelected")
			{
				_selected = !_selected;

				if (_selected)
				{
					var cell = sender as LanrinexViewCell;
					_cellCore.SetBackgroundColor(cell.SelectedItemBackgroundColor.ToAndroid());
				}
				else
				{
					_cellCore.SetBackgroundColor(global::Android.Graphics.Color.White);
				}
			}
		}
	}
}
