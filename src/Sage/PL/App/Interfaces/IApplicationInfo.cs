/*
 * Declares an interface with one read-only module code property.
 */
namespace Sage.PL.App.Interfaces
{
    public interface IApplicationInfo
    {
        string ModuleCode { get; }
    }
}
