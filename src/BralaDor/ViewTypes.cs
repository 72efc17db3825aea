namespace BralaDor
{
    /// <summary>
    /// Where the views come from: Local builds them from Resources, Phone from the server's
    /// asset bundles (ShowWebView names it TestType.Phone).
    /// </summary>
    public enum ProjectMode
    {
        Local,
        Phone,
    }

    /// <summary>
    /// Group of screens cleared together (ViewWrapper.ClearCurrentGroup); None (0) is no group.
    /// </summary>
    public enum ViewGroup
    {
        None,
        Task,
        Register,
        Remenber,
    }

    /// <summary>
    /// How a screen comes in and goes out (ShareView.Show and Back, TitleView).
    /// </summary>
    public enum ShareStyle
    {
        SmallInBigOut,
        InToOut,
        DownInTopOut,
        FromRight,
    }

    /// <summary>
    /// Kind of asset bundle loaded by PublicController.LoadItemBundle.
    /// </summary>
    public enum BundleType
    {
        Item,
        View,
        Atlas,
    }

    /// <summary>
    /// Slot of the title bar a custom button goes in (TitleView.SetCustom).
    /// </summary>
    public enum TitleCustom
    {
        Left,
        Center,
        Right,
    }
}
