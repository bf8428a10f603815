namespace Noodles.Game
{
    /// <summary>
    /// XnaGame raises the Application* names; shells handle the short ones. Each short name is
    /// the same value as the state it stands for.
    /// </summary>
    public enum ApplicationState
    {
        ApplicationLaunching,
        ApplicationBeingSuspended,
        ApplicationBeingActivated,
        ApplicationBeingShown,
        ApplicationBeingHidden,
        ApplicationIsExiting,

        Start = ApplicationLaunching,
        Deactivate = ApplicationBeingSuspended,
        Reactivate = ApplicationBeingActivated,
        Resume = ApplicationBeingShown,
        Close = ApplicationIsExiting
    }
}
