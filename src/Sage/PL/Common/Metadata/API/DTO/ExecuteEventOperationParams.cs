namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// The field change passed to the ValueChanged operation.
    /// </summary>
    public class ExecuteEventOperationParams
    {
        public string FieldName { get; set; }

        public string FieldPath { get; set; }

        public object OldValue { get; set; }

        public object NewValue { get; set; }
    }
}
