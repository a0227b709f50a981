/*
 * Checks the XPath helpers: joining path parts, indexing elements, reading an index back and
 * building an element's path in a document, then resolving it again.
 */
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.Extensions;
using Xunit;

namespace Renderer.Tests
{
    public class XPathExtensionsTests
    {
        [Fact]
        public void PathsJoinWithOneSeparatorAndIndexOnlySameNamedSiblings()
        {
            // Null parts are skipped and slashes between parts are not doubled; MakeElementIndex
            // yields "Order[2]".
            Assert.Equal("/Doc/Orders/Order[2]", XPathExtensions.Join("/Doc", "Orders/", null, XPathExtensions.MakeElementIndex("Order", 2)));
            Assert.Equal("Orders/Order", XPathExtensions.Join("Orders", "/Order"));
            // Join keeps a path relative when the first part lacks a leading slash; JoinWithRoot
            // adds one.
            Assert.Equal("/Orders/Order", XPathExtensions.JoinWithRoot("Orders", "Order"));
            Assert.Equal("Doc", "/Doc/Orders".GetFirstElement());

            Assert.Equal(3, "/Doc/Order[3]/Line[1]/Qty".GetElementIndex("Order"));
            // The bracketed number of the named step is returned, or -1 when that step has no
            // index.
            Assert.Equal(-1, "/Doc/Order/Qty".GetElementIndex("Order"));

            var doc = XDocument.Parse("<Doc><Head/><Order/><Order><Qty/></Order></Doc>");
            var qty = doc.Descendants("Qty").Single();
            // Only "Order" gets an index, because it has a same-named sibling; "Head" is not
            // counted, and the built path resolves back to the same element.
            Assert.Equal("/Doc/Order[2]/Qty", qty.GetXPath());
            Assert.Same(qty, doc.GetElement(qty.GetXPath()));
        }
    }
}
