namespace Sage.PL.App.Interfaces.Enums
{
    /// <summary>
    /// How far a signal travels: the publisher's module on its aggregator, its whole aggregator, or
    /// every aggregator.
    /// </summary>
    public enum EventPubSubScope
    {
        ModuleOnly = 1,
        Application = 2,
        Global = 3
    }
}
