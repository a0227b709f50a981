/*
 * Checks that OperationResult.Merge folds a later result into the first one and returns that first
 * instance: messages, error and break flags, the merged operation name and ResultValues are
 * combined, while ResultData is replaced only by an XDocument.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Xunit;

namespace Renderer.Tests
{
    public class OperationResultTests
    {
        [Fact]
        public void MergeAddsTheFollowingResultAndKeepsTheRecordUnlessADocumentComes()
        {
            var warning = new DataFieldMessage("/Doc/Qty", "low", MessageSeverity.Warning);
            var first = new OperationResult { ResultData = "record", ResultValues = new Dictionary<string, object> { { "Close", false } } };
            first.Messages.Add(warning);
            // This result carries ExecuteOperationArgs for "Save", which MergedOperationResults is
            // later asked about.
            var next = new OperationResult(new ExecuteOperationArgs("/Doc", "Save")) { ResultData = "other", BreakOperationsSequence = true, ResultValues = new Dictionary<string, object> { { "Close", true }, { "Refresh", true } } };
            next.Messages.Add(new DataFieldMessage("/Doc/Qty", "low", MessageSeverity.Warning));
            next.Messages.Add(new DataFieldMessage("/Doc/Name", "missing", MessageSeverity.Error));

            Assert.Same(first, first.Merge(next, null));
            // Two messages remain: the repeated warning (same path, text and severity) is not
            // added again, and the new error is added.
            Assert.Equal(2, first.Messages.Count);
            // The merged error makes IsError true, the break flag is carried over, and "Save" is
            // now reported as merged.
            Assert.True(first.IsError && first.BreakOperationsSequence && first.MergedOperationResults("Save"));
            // "Close" is overwritten with the later true and "Refresh" is added.
            Assert.Equal(new Dictionary<string, object> { { "Close", true }, { "Refresh", true } }, first.ResultValues);
            // A plain object in the later result does not replace the existing ResultData.
            Assert.Equal("record", first.ResultData);

            var document = new XDocument(new XElement("Doc"));
            // A document in the later result does replace it.
            first.Merge(new OperationResult { ResultData = document }, null);
            Assert.Same(document, first.ResultData);
        }
    }
}
