namespace Sage.PL.Common.Metadata.ApplicationLayer.DTO
{
    /// <summary>
    /// An entry of a dictionary list.
    /// </summary>
    public class DictionaryElement
    {
        public string Title { get; set; }
    }
}
