/*
 * Extends data operations with reading and updating user settings, each keyed by module code, key
 * and description.
 */
using Sage.PL.Common.Metadata.API.Interfaces;

namespace Sage.PL.Common.Metadata.API.Services
{
    public interface IDataOperationsService : IDataOperations
    {
        T ReadUserSettings<T>(string moduleCode, string key, string description) where T : class;

        void UpdateUserSettings(string moduleCode, string key, string description, object settings);
    }
}
