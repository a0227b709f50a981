/*
 * Checks that a tree grid takes its key, parent and tree-column field names from the attributes of
 * its UI metadata, and that all three are null when no UI metadata is given.
 */
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.ApplicationLayer.Server.Extensions;
using Sage.PL.Common.Metadata.ViewLayer.WPF.Renderer.ViewModel;
using Xunit;

namespace Renderer.Tests
{
    public class TreeGridUIItemTests
    {
        [Fact]
        public void TreeFieldNamesComeFromTheUIMetadataAndAreNullWithoutIt()
        {
            var ui = XDocument.Parse("<Form><TreeGrid Name='Tree' KeyFieldName='Id' ParentFieldName='ParentId' TreeColumnFieldName='Title' /></Form>");
            // GetObject reads the TreeGrid element into UIMetadata and gives back the node name,
            // which is copied onto the metadata.
            var uiMetadata = ui.GetObject<UIMetadata>("/Form/TreeGrid", out var nodeName, out _);
            uiMetadata.NodeName = nodeName;
            var metadata = new DataMetadataExt { Name = "Tree", XPath = "/Doc/Tree", TargetType = "Node", IsComplex = true };

            var tree = new TreeGridUIItem(metadata.Name, metadata, uiMetadata, null, metadata.TargetType, null);
            Assert.Equal(("Id", "ParentId", "Title"), (tree.KeyFieldName, tree.ParentFieldName, tree.TreeColumnFieldName));

            // With null UI metadata construction still succeeds and leaves all three names null.
            var bare = new TreeGridUIItem(metadata.Name, metadata, null, null, metadata.TargetType, null);
            Assert.Equal((null, null, null), (bare.KeyFieldName, bare.ParentFieldName, bare.TreeColumnFieldName));
        }
    }
}
