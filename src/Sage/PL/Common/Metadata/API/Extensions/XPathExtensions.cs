/*
 * Builds, splits and inspects slash-separated paths whose segments may carry a bracketed 1-based
 * index, and links them to XML: GetXPath writes such a path for an XElement and GetElement
 * resolves one against an XDocument. Join is the base that the other path builders call. Parent,
 * GetLastElement and the index helpers take a path apart at its last separator or by the bracket
 * pattern. The operation-name checks look only at the last segment, so a full path such as
 * "/Doc/Update" matches as "Update". Helpers for nullable types, dictionary merging and operation
 * lookup are kept here too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using Sage.PL.Common.Metadata.API.DTO;
using Sage.PL.Common.Metadata.API.Enums;

namespace Sage.PL.Common.Metadata.API.Extensions
{
    /// <summary>
    /// One path format for data and UI paths: "/Root/Child/Item[2]/Field" (1-based index only where
    /// same-named siblings exist).
    /// </summary>
    public static class XPathExtensions
    {
        public const string Separator = "/";
        public const string Root = "/";

        /// <summary>
        /// Matches any bracketed run of decimal digits anywhere in the text, so it strips "[2]"
        /// from every segment it is applied to, not only from the last one.
        /// </summary>
        static readonly Regex IndexRegex = new Regex(@"\[\d+\]");
        /// <summary>
        /// Both sets use the default case-sensitive comparer and are checked only against the last
        /// segment of an operation name; every entry of UpdateOperations is also in
        /// OperationsWithRead.
        /// </summary>
        static readonly HashSet<string> UpdateOperations = new HashSet<string> { "Update", "UpdateWithoutValidation", "LeaveInBuffer" };
        static readonly HashSet<string> OperationsWithRead = new HashSet<string> { "Read", "Edit", "Undo", "Update", "UpdateWithoutValidation", "LeaveInBuffer" };

        public static string Join(params string[] parts) => Join((IEnumerable<string>)parts);

        /// <summary>
        /// Joins the non-empty parts with the separator; a leading separator of the first part is
        /// kept.
        /// </summary>
        public static string Join(this IEnumerable<string> parts)
        {
            // Null and empty parts are dropped first, so Join(null, "a", "") gives "a"; a null
            // sequence is treated as empty and gives "".
            var list = parts?.Where(p => !string.IsNullOrEmpty(p)).ToList() ?? new List<string>();
            if (list.Count == 0)
            {
                return string.Empty;
            }
            // Each part is split again on the separator, so repeated or trailing slashes collapse:
            // Join("/A/", "B//C") yields the segments A, B and C, and then "/A/B/C" because the
            // first kept part starts with the separator.
            var segments = list.SelectMany(p => p.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries));
            var joined = string.Join(Separator, segments);
            return list[0].StartsWith(Separator) ? Separator + joined : joined;
        }

        public static string JoinWithRoot(params string[] parts) => JoinWithRoot((IEnumerable<string>)parts);

        /// <summary>
        /// Join may already return a leading separator, so it is trimmed before Root is prefixed;
        /// JoinWithRoot("A", "B") and JoinWithRoot("/A", "B") both give "/A/B".
        /// </summary>
        public static string JoinWithRoot(this IEnumerable<string> parts) => Root + Join(parts).TrimStart(Separator[0]);

        public static string JoinWithRoot(UIMetadataNodes node) => JoinWithRoot(node.ToString());

        static string[] Segments(string path) => path.Split(new[] { Separator }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Empty segments are discarded, so "/A/B" gives "A"; an empty path or one made only of
        /// separators gives "", and null gives null.
        /// </summary>
        public static string GetFirstElement(this string path) => path == null ? null : Segments(path).FirstOrDefault() ?? string.Empty;

        public static string GetLastElement(this string path)
        {
            if (path == null)
            {
                return null;
            }
            // Unlike GetFirstElement, this works on the raw text: "A/B/" returns "" because of the
            // trailing separator, and a path without any separator is returned whole.
            int i = path.LastIndexOf(Separator, StringComparison.Ordinal);
            return i < 0 ? path : path.Substring(i + 1);
        }

        public static string Parent(this string path)
        {
            if (path == null)
            {
                return null;
            }
            int i = path.LastIndexOf(Separator, StringComparison.Ordinal);
            // "/A/B" gives "/A", while "/A" gives "" rather than "/"; a path with no separator
            // also gives "".
            return i < 0 ? string.Empty : path.Substring(0, i);
        }

        public static string Name(this string path) => GetLastElement(path);

        /// <summary>
        /// Only the indexes of the last segment are removed: "/A[1]/B[3]" gives "B".
        /// </summary>
        public static string NameWithoutIndex(this string path) => path == null ? null : IndexRegex.Replace(GetLastElement(path), string.Empty);

        public static bool NameEquals(this string path, string name) => string.Equals(NameWithoutIndex(path), name, StringComparison.Ordinal);

        /// <summary>
        /// An empty leaf drops the last segment. Otherwise Join replaces it, so
        /// ReplaceLeaf("/A/B[2]", "C") gives "/A/C". A path with no separator yields just the leaf,
        /// because Parent returns "".
        /// </summary>
        public static string ReplaceLeaf(this string path, string leaf) => string.IsNullOrEmpty(leaf) ? Parent(path) : Join(Parent(path), leaf);

        public static string RemoveElementIndexes(this string path) => path == null ? null : IndexRegex.Replace(path, string.Empty);

        public static string MakeElementIndex(string name, int index) => $"{name}[{index}]";

        /// <summary>
        /// The index of the last segment named <paramref name="name"/>; -1 when there is none or it
        /// has no index.
        /// </summary>
        public static int GetElementIndex(this string path, string name)
        {
            if (path == null)
            {
                return -1;
            }
            // Scanning from the end finds the deepest segment with that name: for "/A[2]/B/A[5]"
            // and name "A" the result is 5. The first match decides, so a matching segment without
            // an index gives -1 even when an earlier one has an index.
            foreach (var segment in Segments(path).Reverse())
            {
                if (NameWithoutIndex(segment) != name)
                {
                    continue;
                }
                // The index has to end the segment. Digits beyond the int range make int.Parse
                // throw an OverflowException.
                var m = Regex.Match(segment, @"\[(\d+)\]$");
                return m.Success ? int.Parse(m.Groups[1].Value) : -1;
            }
            return -1;
        }

        /// <summary>
        /// Null gives false; otherwise only the last segment is looked up, so "/Doc/Update" counts
        /// as an update operation.
        /// </summary>
        public static bool IsUpdateOperation(this string operationName) => operationName != null && UpdateOperations.Contains(GetLastElement(operationName));

        public static bool IsOperationWithRead(this string operationName) => operationName != null && OperationsWithRead.Contains(GetLastElement(operationName));

        /// <summary>
        /// The path of the element from the root of its tree.
        /// </summary>
        public static string GetXPath(this XElement element)
        {
            // Every element from the root down adds one segment, so the result starts with "/" and
            // then the root element's name.
            var names = element.AncestorsAndSelf().Reverse().Select(GetSegment);
            return Root + string.Join(Separator, names);
        }

        static string GetSegment(XElement e)
        {
            var name = e.Name.LocalName;
            // An index is written only when at least one sibling has the same name: the second of
            // two <Item> children becomes "Item[2]", while the root and single children stay
            // plain. Siblings are counted by their full XName, but the segment shows only the
            // local name.
            if (e.Parent == null || e.Parent.Elements(e.Name).Count() < 2)
            {
                return name;
            }
            return MakeElementIndex(name, e.ElementsBeforeSelf(e.Name).Count() + 1);
        }

        public static XElement GetElement(this XDocument document, string xPath)
        {
            // A null document or an empty path returns null without evaluating anything.
            if (document == null || string.IsNullOrEmpty(xPath))
            {
                return null;
            }
            try
            {
                // XPathSelectElement returns the first matching element or null; unprefixed names
                // such as those built by GetXPath match only elements that have no namespace.
                return document.XPathSelectElement(xPath);
            }
            catch (XPathException)
            {
                // A malformed expression returns null here as well, so callers cannot tell a bad
                // path from a missing element.
                return null;
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive; a null list yields null, not an empty sequence.
        /// </summary>
        public static IEnumerable<DataOperation> GetOperationsByName(this IList<DataOperation> operations, string operationName) =>
            operations?.Where(o => string.Equals(o.OperationName, operationName, StringComparison.Ordinal));

        /// <summary>
        /// Only a non-nullable value type is wrapped, and only when nullable is set: int becomes
        /// int?, while int?, string and null come back unchanged.
        /// </summary>
        public static Type MakeNullable(this Type type, bool nullable) =>
            nullable && type != null && type.IsValueType && Nullable.GetUnderlyingType(type) == null ? typeof(Nullable<>).MakeGenericType(type) : type;

        public static void Append<TKey, TValue>(this IDictionary<TKey, TValue> target, IDictionary<TKey, TValue> source)
        {
            if (source == null)
            {
                return;
            }
            foreach (var item in source)
            {
                // The indexer overwrites, so a value from source replaces the target's value for
                // the same key.
                target[item.Key] = item.Value;
            }
        }
    }
}
