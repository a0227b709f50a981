/*
 * Holds field messages as a list, with an add that skips duplicates and the highest severity
 * across all messages.
 */
using System.Collections.Generic;
using System.Linq;

namespace Sage.PL.Common.Metadata.API.DTO
{
    public class DataFieldMessagesList : List<DataFieldMessage>
    {
        public DataFieldMessagesList()
        {
        }

        public DataFieldMessagesList(IEnumerable<DataFieldMessage> messages) : base(messages)
        {
        }

        /// <summary>
        /// An empty list reports OK; otherwise the largest enum value wins, so Info and Warning
        /// give Warning.
        /// </summary>
        public MessageSeverity HighestSeverity => this.Count == 0 ? MessageSeverity.OK : this.Max(m => m.Severity);

        /// <summary>
        /// Adds the message unless an equal one is already present.
        /// </summary>
        public void Merge(DataFieldMessage message)
        {
            // Contains uses DataFieldMessage.Equals, so the same path, text and severity count as
            // a duplicate.
            if (!this.Contains(message))
            {
                this.Add(message);
            }
        }
    }
}
