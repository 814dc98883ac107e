/*
 * Reads typed settings from the direct child elements of an XML node. Each loader looks up a child
 * by name and returns the caller's default when that child is absent; otherwise it parses the
 * child's text. A parse failure is rethrown as a general Exception whose message names the element
 * and which keeps the original as its inner exception. The methods are protected static, so
 * subclasses call them without an instance.
 */
using System;
using System.Xml.Linq;
using CyriRen.Atlas6.Common.PCL;

namespace CyriRen.Atlas6.Common.Client
{
    public class AtlasSettingsLinqLoader
    {
        /// <summary>
        /// An absent element yields defaultValue, but a present element with text that does not
        /// parse yields whatever GetQueryType returns, not the default.
        /// </summary>
        protected static QueryType LoadQueryType(XElement node, string name, QueryType defaultValue)
        {
            try
            {
                var settingsValue = defaultValue;
                var childNode = node.Element(name);
                if (childNode != null)
                {
                    settingsValue = GetQueryType(childNode.Value);
                }

                return settingsValue;
            }
            catch(Exception ex)
            {
                throw new Exception(string.Format("Failed while attempting to load querytype element '{0}': {1}", name, ex.Message), ex);
            }
        }

        /// <summary>
        /// The TryParse result is ignored and the match ignores case, so text that matches no
        /// member returns default(QueryType), the enum's zero value.
        /// </summary>
        protected static QueryType GetQueryType(string value)
        {
            QueryType qt;
            Enum.TryParse<QueryType>(value, true, out qt);
            return qt;
        }

        protected static int LoadInteger(XElement node, string name, int defaultValue)
        {
            try
            {
                var childNode = node.Element(name);
                // int.Parse uses the current culture. Empty text, non-digit text or a value
                // outside Int32 range throws, and the catch below wraps the error.
                return childNode != null ? int.Parse(childNode.Value) : defaultValue;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while attempting to load integer element '{0}': {1}", name, ex.Message), ex);
            }
        }
        protected static string LoadString(XElement node, string name, string defaultValue)
        {
            try
            {
                var childNode = node.Element(name);
                // An element that exists but is empty returns an empty string, not defaultValue.
                return childNode != null ? childNode.Value : defaultValue;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while attempting to load string element '{0}': {1}", name, ex.Message), ex);
            }
        }

        protected static bool LoadBoolean(XElement node, string name, bool defaultValue)
        {
            try
            {
                var childNode = node.Element(name);
                // bool.Parse accepts only "true" or "false" in any case, with surrounding
                // whitespace trimmed; text such as "1" or "yes" throws.
                return childNode != null ? bool.Parse(childNode.Value) : defaultValue;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Failed while attempting to load boolean element '{0}': {1}", name, ex.Message), ex);
            }
        }
    }
}
