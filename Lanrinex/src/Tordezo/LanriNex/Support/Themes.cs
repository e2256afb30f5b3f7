/*
 * Looks up theme settings in a static list, returning the Pink entry when the requested theme is
 * null or has no entry.
 */
using System.Collections.Generic;
using System.Linq;
namespace Tordezo.LanriNex.Support
{
public static class Themes
{
#region Properties
private const Theme DEFAULT_THEME = Theme.Pink;

private static readonly List<ThemeSettings> _themeSettings = new List<ThemeSettings>
{
};
#endregion


#region Methods


public static List<ThemeSettings> GetThemes() => _themeSettings;

public static ThemeSettings GetTheme(Theme? theme)
{
var settings = _themeSettings.FirstOrDefault(x => x.Theme == theme);
if (settings is null)
settings = _themeSettings.First(x => x.Theme == DEFAULT_THEME);

return settings;
}
#endregion
}
}
