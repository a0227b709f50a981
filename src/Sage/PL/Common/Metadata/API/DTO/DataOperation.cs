/*
 * Describes an operation bound to a data path: how the record is sent, its priority and whether
 * the record is updated first, in a shape XmlSerializer can read and write.
 */
using System.Xml.Serialization;
using Sage.PL.App.Interfaces.Enums;
using Sage.PL.Common.Metadata.API.DataModifications;
using Sage.PL.Common.Metadata.API.Extensions;

namespace Sage.PL.Common.Metadata.API.DTO
{
    /// <summary>
    /// An operation offered for a data path.
    /// </summary>
    public class DataOperation
    {
        public DataOperation()
        {
        }

        public DataOperation(string dataXPath, string operationName, object tags = null)
        {
            this.DataXPath = dataXPath;
            this.OperationName = operationName;
            // A tags object is stored as its ToString text; null stays null.
            this.Tags = tags?.ToString();
        }

        public string DataXPath { get; set; }

        public string OperationName { get; set; }

        public string Tags { get; set; }

        /// <summary>
        /// XmlSerializer handles the link type only through this string attribute, because the enum
        /// property below carries XmlIgnore.
        /// </summary>
        [XmlAttribute("LinkType")]
        public string LinkTypeString { get; set; }

        [XmlIgnore]
        public LinkType? LinkType { get; set; }

        public DataTransferMode DataTransferMode { get; set; }

        /// <summary>
        /// Comma-separated element names or paths sent in ChangesData/ModificationData mode.
        /// </summary>
        public string SelectedDataElements { get; set; }

        public int ExecutionPriority { get; set; }

        public bool UpdateRecordBeforeExecution { get; set; }

        /// <summary>
        /// Decided by the IsUpdateOperation string extension applied to OperationName.
        /// </summary>
        public bool IsUpdateOperation() => this.OperationName.IsUpdateOperation();
    }
}
