namespace Sage.PL.App.Interfaces.DTO
{
    /// <summary>
    /// The parameter of the form's operation commands; Parameter may hold the operation's input
    /// parameters.
    /// </summary>
    public class CardIndexCommandParam : CommandParameterWithParent
    {
    }
}
