namespace Sage.PL.Common.Metadata.API.DTO
{
    public class DataSource
    {
        public string Name { get; set; }

        /// <summary>
        /// "Query" for a server-mode source.
        /// </summary>
        public string Type { get; set; }

        public bool Cache { get; set; }
    }
}
