namespace Sage.PL.Common.Metadata.API.Events
{
    /// <summary>
    /// The id of a changed record; 0 stands for all records.
    /// </summary>
    public class DataNotificationId
    {
        public int Id { get; set; }
    }
}
