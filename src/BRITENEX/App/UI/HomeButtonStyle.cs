namespace BRITENEX.App.UI
{
    /// <summary>
    /// What the control bar's home button does: nothing on the root screens (Home), a back press
    /// elsewhere (Back).
    /// </summary>
    public enum HomeButtonStyle
    {
        Home,
        Back
    }
}
