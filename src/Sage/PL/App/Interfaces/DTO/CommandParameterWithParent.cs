namespace Sage.PL.App.Interfaces.DTO
{
    /// <summary>
    /// A command parameter with the object (menu entry, button, toolbar) the command belongs to.
    /// </summary>
    public class CommandParameterWithParent
    {
        public object Parameter { get; set; }

        public object Parent { get; set; }
    }
}
