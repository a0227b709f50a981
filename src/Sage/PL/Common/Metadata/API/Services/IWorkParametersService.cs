/*
 * Declares reading the value of a work parameter by its id.
 */
namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IWorkParametersService
    {
        object GetWorkParameterValue(string parameterId);
    }
}
