namespace Lanrinex.Support
{
    /// <summary>
    /// Tab indexes of the card edit page (CardEditViewModel.CardTabs). They are ints, not an enum,
    /// because NavigationService unboxes the sender as an int.
    /// </summary>
    public static class CardEditSelectIndex
    {
        public const int CardInfo = 0;
        public const int Discussion = 3;
    }
}
