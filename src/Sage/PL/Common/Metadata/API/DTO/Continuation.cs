using Sage.PL.App.Interfaces.Enums;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// Operation that a result asks to run next (ResultValues["Continuation"]) on the item at
    /// DataXPath.
    /// </summary>
    public class Continuation
    {
        public string DataXPath { get; set; }

        public string OperationName { get; set; }

        public string Tags { get; set; }

        public LinkType? LinkType { get; set; }
    }
}
