namespace Sage.PL.Common.Interfaces
{
    /// <summary>
    /// The host's service container.
    /// </summary>
    public interface IServiceFactory
    {
        T Resolve<T>();
        T Resolve<T>(string name);
    }
}
