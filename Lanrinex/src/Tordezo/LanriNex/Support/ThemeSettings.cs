/*
 * Holds one Theme value with a file name and three named string settings.
 */
namespace Tordezo.LanriNex.Support
{
public class ThemeSettings
{
public Theme Theme { get; set; }
public string FileName { get; set; }
public string Primary { get; set; }
public string Dark { get; set; }
public string Light { get; set; }
}
}
