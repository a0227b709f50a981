namespace Sage.PL.App.Interfaces.Enums
{
    /// <summary>
    /// Kind of link between a client form and the form serving it; ForceId is 4 (the server-mode
    /// drop fallback).
    /// </summary>
    public enum LinkType
    {
        Undefined = 0,
        Id = 1,
        OnObject = 2,
        Item = 3,
        ForceId = 4,
        Selector = 5,
        Container = 6
    }
}
