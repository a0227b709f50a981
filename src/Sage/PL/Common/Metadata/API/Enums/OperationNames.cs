/*
 * Constant names of standard operations, matched as plain strings against the OperationName values
 * of DataOperation and ExecuteOperationArgs.
 */
namespace Sage.PL.Common.Metadata.API.Enums
{
    public static class OperationNames
    {
        public const string New = "New";
        public const string Read = "Read";
        public const string Edit = "Edit";
        public const string Undo = "Undo";
        public const string CustomClose = "CustomClose";
    }
}
