namespace BRITENEX.App.Controls
{
    /// <summary>
    /// Something that takes the back press while it is registered with the BackButtonManager.
    /// </summary>
    public interface IBackButtonHandler
    {
        void OnShortPress();
    }
}
