// Stand-in for the Syncfusion.SfRichTextEditor.XForms package (not served here): an editor holding HtmlText, no toolbar.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.RichTextEditor
{
    public class ToolbarSettings
    {
        public Color ToolbarBackgroundColor { get; set; }
    }

    /// <summary>
    /// Edits HtmlText as plain text in an Editor; its height stays within MaximumHeightRequest.
    /// </summary>
    public class SfRichTextEditor : ContentView
    {
        public static readonly BindableProperty HtmlTextProperty = BindableProperty.Create(nameof(HtmlText), typeof(string), typeof(SfRichTextEditor), null, BindingMode.TwoWay);

        readonly Editor _editor = new Editor();

        public SfRichTextEditor()
        {
            // HTML is neither parsed nor rendered: the editor's text is bound straight to
            // HtmlText, so markup shows as typed characters, unlike Syncfusion's editor, which
            // formats it.
            _editor.SetBinding(Editor.TextProperty, new Binding(nameof(HtmlText), BindingMode.TwoWay, source: this));
            Content = _editor;
        }

        public string HtmlText
        {
            get { return (string)GetValue(HtmlTextProperty); }
            set { SetValue(HtmlTextProperty, value); }
        }

        public EditorAutoSizeOption AutoSize
        {
            get { return _editor.AutoSize; }
            set { _editor.AutoSize = value; }
        }

        public string DefaultFont
        {
            get { return _editor.FontFamily; }
            set { _editor.FontFamily = value; }
        }

        public double MaximumHeightRequest { get; set; } = double.PositiveInfinity;
        public bool ShowToolbar { get; set; }
        public ToolbarSettings ToolbarSettings { get; set; }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            var size = base.OnMeasure(widthConstraint, heightConstraint);
            return new SizeRequest(new Size(size.Request.Width, Math.Min(size.Request.Height, MaximumHeightRequest)), size.Minimum);
        }
    }
}
