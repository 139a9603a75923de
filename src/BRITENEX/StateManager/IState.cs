namespace BRITENEX.StateManager
{
    /// <summary>
    /// The lifecycle hooks of a screen on the StateManager stack.
    /// </summary>
    public interface IState
    {
        void OnActivate();

        void OnMoveNext();

        void OnMovePrevious();

        void OnReload();

        bool CanPopState();
    }
}
