namespace Sage.PL.App.Interfaces.Enums
{
    /// <summary>
    /// What a link server's frame does when its link is closed.
    /// </summary>
    public enum FrameClosingMode
    {
        Undefined,
        Bury,
        Minimize,
        Close,
        ExitFrame
    }
}
