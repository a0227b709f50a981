namespace Sage.PL.Common.Metadata.API.Services
{
    /// <summary>
    /// A host service only passed on to the UI items.
    /// </summary>
    public interface IEnumValueProvider
    {
    }
}
