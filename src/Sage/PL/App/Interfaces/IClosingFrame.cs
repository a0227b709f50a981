namespace Sage.PL.App.Interfaces
{
    /// <summary>
    /// Content of a frame that the host tells when the frame closes.
    /// </summary>
    public interface IClosingFrame
    {
        void ClosingFrame();

        bool ClosingFrameLock { get; set; }
    }
}
