// Stand-in for the Syncfusion.SfTabView.XForms package (not served here): a tab view that shows its selected item and reports selection changes.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.TabView
{
    public enum TabDisplayMode
    {
        ImageWithText
    }

    public enum TabHeaderPosition
    {
        Bottom
    }

    public enum SelectionIndicatorPosition
    {
        Bottom
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }
        public SelectionIndicatorPosition Position { get; set; }
        public double StrokeThickness { get; set; }
    }

    public class SelectionChangedEventArgs : EventArgs
    {
        public int Index { get; set; }
    }

    public class SfTabItem : ContentView
    {
        public string Title { get; set; }
        public Color SelectionColor { get; set; }
        public Color TitleFontColor { get; set; }
        public Color FontIconFontColor { get; set; }
        public string FontIconFontFamily { get; set; }
        public string IconFont { get; set; }
    }

    /// <summary>
    /// Holds every item as a child, so all of them inherit its BindingContext, and shows only the
    /// one at SelectedIndex (0 at first). Changing SelectedIndex raises SelectionChanged.
    /// </summary>
    [ContentProperty(nameof(Items))]
    public class SfTabView : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfTabView), 0,
            propertyChanged: OnSelectedIndexChanged);

        readonly Grid _panel = new Grid();

        public SfTabView()
        {
            Items.CollectionChanged += OnItemsChanged;
            Content = _panel;
        }

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public ObservableCollection<SfTabItem> Items { get; } = new ObservableCollection<SfTabItem>();

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// These hold values only: the stub draws no tab headers, selection indicator or swiping,
        /// so tabs change only through SelectedIndex, unlike Syncfusion's tab view.
        /// </summary>
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }
        public TabDisplayMode DisplayMode { get; set; }
        public TabHeaderPosition TabHeaderPosition { get; set; }
        public bool EnableSwiping { get; set; }
        public Color ScrollButtonForegroundColor { get; set; }
        public double TabHeight { get; set; }
        public int VisibleHeaderCount { get; set; }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (SfTabItem item in e.NewItems)
                _panel.Children.Add(item);
            ShowSelected();
        }

        void ShowSelected()
        {
            for (int i = 0; i < Items.Count; i++)
                Items[i].IsVisible = i == SelectedIndex;
        }

        static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tabView = (SfTabView)bindable;
            tabView.ShowSelected();
            tabView.SelectionChanged?.Invoke(tabView, new SelectionChangedEventArgs { Index = (int)newValue });
        }
    }
}
