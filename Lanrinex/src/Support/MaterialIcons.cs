namespace Lanrinex.Support
{
    /// <summary>
    /// Material Icons glyphs used from XAML with x:Static.
    /// </summary>
    public static class MaterialIcons
    {
        public const string Check = "\uE5CA";
    }
}
