/*
 * A XAML markup extension that looks up Text as a key in the AppStrings resources, using the
 * culture from the multilingual plugin. A null key yields an empty string, and an unknown key
 * yields the key itself.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Plugin.Multilingual;

namespace Lanrinex.Support.Localization
{
    [ContentProperty(nameof(Text))]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
                return string.Empty;

            var translation = _resourceManager.Value.GetString(Text, _ci);

            if (translation == null)
            {
                translation = Text; // returns the key, which GETS DISPLAYED TO THE USER
            }
            return translation;
        }

        /// <summary>
        /// The culture is read once, when the instance is created, so a later culture change
        /// affects only extensions created after it.
        /// </summary>
        readonly CultureInfo _ci = CrossMultilingual.Current.CurrentCultureInfo;
        const string RESOURCE_ID = "Lanrinex.Resources.AppStrings";
       
        static readonly Lazy<ResourceManager> _resourceManager = new Lazy<ResourceManager>(
            () => new ResourceManager(RESOURCE_ID, typeof(TranslateExtension).GetTypeInfo().Assembly));
    }
}
