namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    public static class XElementComparerFactory
    {
        /// <summary>
        /// Compares values and all attributes; used to refresh the UI.
        /// </summary>
        public static XElementComparer CreateComparer() => new XElementComparer();

        /// <summary>
        /// Ignores the transfer marks DataTransferMode and ChangeStatus; used to build update
        /// payloads.
        /// </summary>
        public static XElementComparer CreateComparerForUpdate() => new XElementComparer("DataTransferMode", "ChangeStatus");
    }
}
