/*
 * Maps an XML element onto a new object by reflection. GetObject finds the element by XPath and
 * passes it to Fill. Fill sets each writable public property from an attribute of the same name
 * or, for class-typed properties, from a child element, and recurses into nested objects and list
 * items. TryConvert turns attribute text into the property's type; text it cannot convert leaves
 * the property at its default. Each object is created with Activator.CreateInstance, so the target
 * types need public parameterless constructors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using Sage.PL.Common.Metadata.API.Extensions;

namespace Sage.PL.Common.Metadata.ApplicationLayer.Server.Extensions
{
    public static class XDocumentObjectExtensions
    {
        /// <summary>
        /// Builds a T from the element at xPath (null when there is none); its node name and
        /// 1-based index among same-named siblings go out.
        /// </summary>
        public static T GetObject<T>(this XDocument document, string xPath, out string nodeName, out int nodeIndex) where T : class, new()
        {
            var element = document.GetElement(xPath);
            nodeName = element?.Name.LocalName;
            // Siblings are counted by full XName, so the second of two <Row> siblings gets 2. A
            // single element gets 1, unlike GetSegment, which writes no index for it; a missing
            // element gets 0.
            nodeIndex = element == null ? 0 : element.ElementsBeforeSelf(element.Name).Count() + 1;
            return element == null ? null : (T)Fill(typeof(T), element);
        }

        static object Fill(Type type, XElement element)
        {
            // An attribute sets the property of its name (ignoring case; [XmlAttribute] renames,
            // [XmlIgnore] skips); a class or List property is read from the child element of its
            // name (a list: one item per grandchild).
            var instance = Activator.CreateInstance(type);
            // Only public instance properties are considered; read-only properties and those
            // marked [XmlIgnore] are skipped.
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || property.IsDefined(typeof(XmlIgnoreAttribute)))
                {
                    continue;
                }
                var name = property.GetCustomAttribute<XmlAttributeAttribute>()?.AttributeName;
                if (string.IsNullOrEmpty(name))
                {
                    name = property.Name;
                }

                // A matching attribute takes precedence: the property is then never read from a
                // child element, even when the conversion fails.
                var attribute = element.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
                if (attribute != null)
                {
                    if (TryConvert(attribute.Value, property.PropertyType, out var value))
                    {
                        property.SetValue(instance, value);
                    }
                    continue;
                }

                var propertyType = property.PropertyType;
                // Strings and value types can only come from attributes, so without a matching
                // attribute they keep their default.
                if (propertyType == typeof(string) || !propertyType.IsClass)
                {
                    continue;
                }
                // Only the first child with the name is used, and the name is matched ignoring
                // case.
                var child = element.Elements().FirstOrDefault(e => string.Equals(e.Name.LocalName, name, StringComparison.OrdinalIgnoreCase));
                if (child == null)
                {
                    continue;
                }
                // Only properties declared exactly as List<T> get item-by-item filling; any other
                // class type goes to the single-object branch.
                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var itemType = propertyType.GetGenericArguments()[0];
                    var list = (IList)Activator.CreateInstance(propertyType);
                    // Each grandchild becomes one item whatever its name, so
                    // <Lines><Line/><Line/></Lines> yields two items, each built by Fill from that
                    // grandchild.
                    foreach (var item in child.Elements())
                    {
                        list.Add(Fill(itemType, item));
                    }
                    property.SetValue(instance, list);
                }
                else
                {
                    property.SetValue(instance, Fill(propertyType, child));
                }
            }
            return instance;
        }

        /// <summary>
        /// Invariant-culture conversion of attribute text; false leaves the property unset.
        /// </summary>
        static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            // A Nullable<T> property converts to T, so "5" fills an int? property with 5.
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target == typeof(string))
            {
                value = text;
                return true;
            }
            if (target == typeof(bool))
            {
                // Besides the "true" and "false" that bool.TryParse accepts in any case, the forms
                // "1" and "0" are accepted.
                if (text == "1" || text == "0")
                {
                    value = text == "1";
                    return true;
                }
                if (!bool.TryParse(text, out var b))
                {
                    return false;
                }
                value = b;
                return true;
            }
            if (target.IsEnum)
            {
                // Enum names match ignoring case; numeric text also parses, even for values that
                // have no named member.
                return Enum.TryParse(target, text, true, out value);
            }
            try
            {
                // Other types go through IConvertible with the invariant culture, so "1.5" becomes
                // 1.5 on any locale. Empty text for an int raises a FormatException, and a target
                // that is not IConvertible, such as Guid, raises an InvalidCastException; both end
                // as false below.
                value = Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }
    }
}
