using System.Globalization;

namespace Lanrinex.Support.Localization
{
    /// <summary>
    /// Representation of any culture-specific methods that are to
    /// processed on a platform-specific basis
    /// </summary>
    public interface ILocalize
    {
        /// <summary>
        /// Gets current cultural settings of the device that is running the app
        /// </summary>
        /// <returns></returns>
        CultureInfo GetCurrentCultureInfo();

        /// <summary>
        /// Sets a concrete locale to be used by the app itself,
        /// in spite of whatever the settings on the device are
        /// </summary>
        /// <param name="ci"></param>
        void SetLocale(CultureInfo ci);
    }
}
