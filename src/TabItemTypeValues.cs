namespace VelbeMex
{
    /// <summary>
    /// The panes of the tab list: Home, Keyboard and Speaker settings.
    /// </summary>
    enum TabItemTypeValues
    {
        HS,
        KS,
        SS
    }
}
