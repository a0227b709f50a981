/*
 * Compares a new and an old XML tree and reports each change under a data path. A path starts at
 * Root and joins local names with Separator, adding a position index where a name repeats. Diff
 * handles the root and Compare recurses through same-named children paired by position. CompareXml
 * returns the raw changes. The two builder methods first filter the changes by the selected
 * element names, then write them into a copy of the current tree. One copy keeps only the changed
 * parts and their ancestors; the other is a full copy with ChangeStatus marks. Attributes named in
 * the constructor are left out of every comparison.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sage.PL.Common.Metadata.API.Extensions;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Tools
{
    /// <summary>
    /// Tells which parts of a record changed, keyed by data path (XPathExtensions format).
    /// </summary>
    public class XElementComparer
    {
        /// <summary>
        /// The attribute set on marked copies. Listing it among the ignored names stops earlier
        /// marks from counting as changes.
        /// </summary>
        const string ChangeStatus = "ChangeStatus";
        /// <summary>
        /// Appended to the key of a leaf whose text was cleared, so the key differs from the one
        /// used for the element's own Modified change.
        /// </summary>
        const string TextKey = "/#";
        /// <summary>
        /// Matched against an attribute's local name only, so a listed name is ignored in every
        /// namespace.
        /// </summary>
        readonly HashSet<string> ignoredAttributes;

        public XElementComparer(params string[] ignoredAttributes)
        {
            this.ignoredAttributes = new HashSet<string>(ignoredAttributes);
        }

        /// <summary>
        /// New is null for a removed element. NewParent is set only for an added or removed child,
        /// and gives the element on the new side under which it belongs.
        /// </summary>
        class Change
        {
            public string Key;
            public XmlElementChangeType Type;
            public XElement New;
            public XElement Old;
            public XElement NewParent;
        }

        /// <summary>
        /// The changes by data path; the element is the new one, or the old one for a removed
        /// element.
        /// </summary>
        public Dictionary<string, (XmlElementChangeType changeType, XElement element)> CompareXml(XElement newRoot, XElement oldRoot) =>
            this.Diff(newRoot, oldRoot).ToDictionary(c => c.Key, c => (c.Type, c.New ?? c.Old));

        /// <summary>
        /// A copy of current holding only the changed elements (whole rows inside collections) and
        /// their ancestors, with removed ones marked.
        /// </summary>
        public XElement GetXmlWithChangedOnlyAndAttribs(XElement current, XElement stored, string[] selectedElements)
        {
            // The root copy takes only the attributes. Map links each source element to its copy,
            // so every element is copied at most once.
            var result = new XElement(current.Name, current.Attributes());
            var map = new Dictionary<XElement, XElement> { [current] = result };
            // Returns the copy of e. If there is none yet, it creates an attribute-only shell and,
            // recursively, the missing ancestor shells; the recursion stops at current, which is
            // always mapped.
            XElement Ensure(XElement e)
            {
                if (!map.TryGetValue(e, out var copy))
                {
                    copy = new XElement(e.Name, e.Attributes());
                    Ensure(e.Parent).Add(copy);
                    map[e] = copy;
                }
                return copy;
            }
            // Copies the whole subtree and maps every element in it, so later changes inside it
            // add nothing. An element that is already mapped, even as an empty shell from Ensure,
            // is left as it is.
            void CopyDeep(XElement e)
            {
                if (map.ContainsKey(e))
                {
                    return;
                }
                var copy = new XElement(e);
                Ensure(e.Parent).Add(copy);
                // The copy has the same structure, so walking both trees in document order pairs
                // each source element with its copy.
                foreach (var (source, target) in e.DescendantsAndSelf().Zip(copy.DescendantsAndSelf()))
                {
                    map[source] = target;
                }
            }
            // Returns the outermost ancestor-or-self below current whose parent holds at least two
            // children of its name. Example: with two Item elements under Items, a change to
            // Item/Price gives that Item, which is then copied whole.
            XElement Row(XElement e) =>
                e.AncestorsAndSelf().LastOrDefault(a => a != current && a.Parent != null && a.Parent.Elements(a.Name).Skip(1).Any());

            foreach (var c in this.Diff(current, stored).Where(c => IsSelected(c.Key, selectedElements)))
            {
                // A removed element is no longer in the current tree, so its row is looked up from
                // the new-side parent.
                var row = Row(c.New ?? c.NewParent);
                if (row != null)
                {
                    CopyDeep(row);
                }
                if (c.New == null)
                {
                    // The stored element goes back under a shell of its new-side parent, marked
                    // Removed.
                    Ensure(c.NewParent).Add(Marked(c.Old, XmlElementChangeType.Removed));
                }
                else if (c.Type == XmlElementChangeType.Modified && c.New.HasElements)
                {
                    // A modified element with children gets only a shell carrying its current
                    // attributes. Its changed children arrive as separate changes.
                    Ensure(c.New);
                }
                else
                {
                    // Added, replaced and modified leaf elements are copied whole, and so is a
                    // leaf whose text was cleared, since that "/#" change still has New set.
                    CopyDeep(c.New);
                }
            }
            return result;
        }

        /// <summary>
        /// A full copy of current whose changed elements carry ChangeStatus; removed elements are
        /// put back from stored, marked Removed.
        /// </summary>
        public XDocument CreateXmlWithChangeStatus(XDocument current, XDocument stored, string[] selectedElements)
        {
            // Deep copy of current. Map pairs each original element with its copy in document
            // order, so changes found on current can be marked on the copy.
            var result = new XDocument(current);
            if (current.Root == null)
            {
                return result;
            }
            var map = current.Root.DescendantsAndSelf().Zip(result.Root.DescendantsAndSelf(), (c, r) => (c, r)).ToDictionary(x => x.c, x => x.r);
            // With stored null, Diff reports the root as Added and only the root is marked.
            foreach (var c in this.Diff(current.Root, stored?.Root).Where(c => IsSelected(c.Key, selectedElements)).ToList())
            {
                if (c.New == null)
                {
                    // A removed child is added back after the existing children of its parent's
                    // copy.
                    map[c.NewParent].Add(Marked(c.Old, XmlElementChangeType.Removed));
                }
                else
                {
                    // A Removed change that still has New is a cleared leaf text, so the element
                    // itself is marked Modified.
                    map[c.New].SetAttributeValue(ChangeStatus, c.Type == XmlElementChangeType.Removed ? XmlElementChangeType.Modified : c.Type);
                }
            }
            return result;
        }

        /// <summary>
        /// A deep copy, so marking never alters the stored tree.
        /// </summary>
        static XElement Marked(XElement element, XmlElementChangeType status)
        {
            var copy = new XElement(element);
            copy.SetAttributeValue(ChangeStatus, status);
            return copy;
        }

        /// <summary>
        /// True when the change lies at or under one of the selected element names or paths.
        /// </summary>
        static bool IsSelected(string key, string[] selectedElements)
        {
            // A null selection keeps every change. An empty array keeps none, because Any over
            // nothing is false.
            if (selectedElements == null)
            {
                return true;
            }
            // Indexes are removed and a trailing separator is added, so a selected name matches
            // only whole path segments. For example, Item matches a segment Item but not
            // ItemGroup. Selected entries are trimmed of spaces and slashes, empty entries are
            // skipped, and an entry with inner separators must match a run of consecutive
            // segments.
            var path = key.RemoveElementIndexes() + XPathExtensions.Separator;
            return selectedElements.Select(s => s.Trim().Trim('/')).Where(s => s.Length > 0)
                .Any(s => path.Contains(XPathExtensions.Separator + s + XPathExtensions.Separator));
        }

        /// <summary>
        /// Two null roots give no changes. If one root is missing or the names differ, the result
        /// is a single change for the root with no recursion.
        /// </summary>
        List<Change> Diff(XElement newRoot, XElement oldRoot)
        {
            var changes = new List<Change>();
            if (newRoot == null && oldRoot == null)
            {
                return changes;
            }
            var key = XPathExtensions.Root + (newRoot ?? oldRoot).Name.LocalName;
            if (newRoot == null || oldRoot == null || newRoot.Name != oldRoot.Name)
            {
                var type = newRoot == null ? XmlElementChangeType.Removed : oldRoot == null ? XmlElementChangeType.Added : XmlElementChangeType.Replaced;
                changes.Add(new Change { Key = key, Type = type, New = newRoot, Old = oldRoot });
                return changes;
            }
            this.Compare(newRoot, oldRoot, key, changes);
            return changes;
        }

        void Compare(XElement n, XElement o, string key, List<Change> changes)
        {
            // Pairs children by name and position among same-named siblings. Added/Removed elements
            // are not looked into; a leaf that gained or lost elements while holding text is
            // Replaced; a cleared leaf is Removed as "path/#".
            bool nComplex = n.HasElements, oComplex = o.HasElements;
            // A leaf and a complex element count as Replaced only when the leaf has text. Example:
            // new <A>x</A> against old <A><B/></A> is Replaced. An empty leaf against <A><B/></A>
            // falls through, and B is reported as Removed.
            if (nComplex != oComplex && !string.IsNullOrEmpty((nComplex ? o : n).Value))
            {
                changes.Add(new Change { Key = key, Type = XmlElementChangeType.Replaced, New = n, Old = o });
                return;
            }

            bool modified = !this.AttributesEqual(n, o);
            if (!nComplex && !oComplex && n.Value != o.Value)
            {
                // Cleared text gives a "/#" Removed change; the element itself is Modified only if
                // its attributes differ too.
                if (n.Value.Length == 0)
                {
                    changes.Add(new Change { Key = key + TextKey, Type = XmlElementChangeType.Removed, New = n, Old = o });
                }
                else
                {
                    modified = true;
                }
            }
            if (modified)
            {
                changes.Add(new Change { Key = key, Type = XmlElementChangeType.Modified, New = n, Old = o });
            }

            // Child names are taken from both sides, new first, each name once.
            foreach (var name in n.Elements().Concat(o.Elements()).Select(e => e.Name).Distinct())
            {
                var newElements = n.Elements(name).ToList();
                var oldElements = o.Elements(name).ToList();
                int count = Math.Max(newElements.Count, oldElements.Count);
                for (int i = 0; i < count; i++)
                {
                    // The index is added only when either side has more than one element of the
                    // name. Example: two new Item elements against one old give indexes 1 and 2:
                    // the first pair is compared and the second is Added.
                    var childKey = key + XPathExtensions.Separator + (count > 1 ? XPathExtensions.MakeElementIndex(name.LocalName, i + 1) : name.LocalName);
                    if (i >= oldElements.Count)
                    {
                        changes.Add(new Change { Key = childKey, Type = XmlElementChangeType.Added, New = newElements[i], NewParent = n });
                    }
                    else if (i >= newElements.Count)
                    {
                        changes.Add(new Change { Key = childKey, Type = XmlElementChangeType.Removed, Old = oldElements[i], NewParent = n });
                    }
                    else
                    {
                        this.Compare(newElements[i], oldElements[i], childKey, changes);
                    }
                }
            }
        }

        /// <summary>
        /// Order does not matter: both sides must have the same number of compared attributes, and
        /// each name must carry the same value.
        /// </summary>
        bool AttributesEqual(XElement a, XElement b)
        {
            var x = this.Attributes(a);
            var y = this.Attributes(b);
            return x.Count == y.Count && x.All(p => y.TryGetValue(p.Key, out var v) && v == p.Value);
        }

        Dictionary<XName, string> Attributes(XElement e) =>
            e.Attributes().Where(a => !a.IsNamespaceDeclaration && !this.ignoredAttributes.Contains(a.Name.LocalName)).ToDictionary(a => a.Name, a => a.Value);
    }
}
