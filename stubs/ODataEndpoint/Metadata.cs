// Part of the stand-in for the Dynamics 365 OData endpoint: writes the $metadata document (EDMX 4.0 /
// CSDL) from the data file's model: enum types, entity types with keys, properties, navigation
// properties and their annotations, the entity container, and declarations of the annotation terms used.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace ODataEndpoint
{
    /// <summary>
    /// Returns the whole CSDL document as one string built from the DataStore in a fixed order: a
    /// Schema for each namespace of the annotation terms used, then the model's Schema with enum
    /// types, one entity type per entity set (key, properties, navigation properties, annotations),
    /// the bound actions and the entity container. Term types are inferred from the JSON value of
    /// each use, so booleans give Edm.Boolean, integers Edm.Int64, floats Edm.Decimal and all else
    /// Edm.String, with the last use of a term setting its type. A navigation's Partner is the
    /// first navigation on the target set pointing back with the opposite collection flag, and
    /// referential constraints are written only for single-valued navigations.
    /// </summary>
    internal static class Metadata
    {
        private const string EdmxNs = "http://docs.oasis-open.org/odata/ns/edmx";
        private const string EdmNs = "http://docs.oasis-open.org/odata/ns/edm";

        public static string Write(DataStore store)
        {
            var output = new Utf8StringWriter();
            using (var xml = XmlWriter.Create(output, new XmlWriterSettings { Indent = true }))
            {
                xml.WriteStartDocument();
                xml.WriteStartElement("edmx", "Edmx", EdmxNs);
                xml.WriteAttributeString("Version", "4.0");
                xml.WriteStartElement("edmx", "DataServices", EdmxNs);

                // Terms of the annotations in use, declared in their own namespaces and typed by their values.
                var terms = new Dictionary<string, string>();
                foreach (var set in store.Sets)
                {
                    CollectTerms(set.Annotations, terms);
                    foreach (var property in set.Properties) CollectTerms(property.Annotations, terms);
                }
                foreach (var group in terms.GroupBy(t => t.Key.Substring(0, t.Key.LastIndexOf('.'))))
                {
                    xml.WriteStartElement("Schema", EdmNs);
                    xml.WriteAttributeString("Namespace", group.Key);
                    foreach (var term in group)
                    {
                        xml.WriteStartElement("Term", EdmNs);
                        xml.WriteAttributeString("Name", term.Key.Substring(group.Key.Length + 1));
                        xml.WriteAttributeString("Type", term.Value);
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }

                xml.WriteStartElement("Schema", EdmNs);
                xml.WriteAttributeString("Namespace", store.Namespace);
                foreach (var e in store.Enums)
                {
                    xml.WriteStartElement("EnumType", EdmNs);
                    xml.WriteAttributeString("Name", e.Name);
                    foreach (var member in e.Members)
                    {
                        xml.WriteStartElement("Member", EdmNs);
                        xml.WriteAttributeString("Name", member.Key);
                        xml.WriteAttributeString("Value", member.Value.ToString());
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }
                foreach (var set in store.Sets)
                {
                    xml.WriteStartElement("EntityType", EdmNs);
                    xml.WriteAttributeString("Name", set.EntityType);
                    xml.WriteStartElement("Key", EdmNs);
                    foreach (var key in set.Key)
                    {
                        xml.WriteStartElement("PropertyRef", EdmNs);
                        xml.WriteAttributeString("Name", key);
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                    foreach (var property in set.Properties)
                    {
                        xml.WriteStartElement("Property", EdmNs);
                        xml.WriteAttributeString("Name", property.Name);
                        xml.WriteAttributeString("Type", TypeName(store, property.Type));
                        if (!property.Nullable) xml.WriteAttributeString("Nullable", "false");
                        if (property.Type == "Edm.Decimal") xml.WriteAttributeString("Scale", "variable");
                        WriteAnnotations(xml, property.Annotations);
                        xml.WriteEndElement();
                    }
                    foreach (var nav in set.Navigations)
                    {
                        var target = store.Set(nav.Target);
                        xml.WriteStartElement("NavigationProperty", EdmNs);
                        xml.WriteAttributeString("Name", nav.Name);
                        var typeName = store.Namespace + "." + target.EntityType;
                        xml.WriteAttributeString("Type", nav.Collection ? "Collection(" + typeName + ")" : typeName);
                        var partner = target.Navigations.FirstOrDefault(n => n.Target == set.Name && n.Collection != nav.Collection);
                        if (partner != null) xml.WriteAttributeString("Partner", partner.Name);
                        if (!nav.Collection)
                        {
                            foreach (var pair in nav.On)
                            {
                                xml.WriteStartElement("ReferentialConstraint", EdmNs);
                                xml.WriteAttributeString("Property", pair.Key);
                                xml.WriteAttributeString("ReferencedProperty", pair.Value);
                                xml.WriteEndElement();
                            }
                        }
                        xml.WriteEndElement();
                    }
                    WriteAnnotations(xml, set.Annotations);
                    xml.WriteEndElement();
                }

                foreach (var action in store.Actions)
                {
                    xml.WriteStartElement("Action", EdmNs);
                    xml.WriteAttributeString("Name", action.Name);
                    xml.WriteAttributeString("IsBound", "true");
                    xml.WriteStartElement("Parameter", EdmNs);
                    xml.WriteAttributeString("Name", "_bindingParameter");
                    xml.WriteAttributeString("Type", "Collection(" + store.Namespace + "." + store.Set(action.BoundTo).EntityType + ")");
                    xml.WriteEndElement();
                    foreach (var parameter in action.Parameters)
                    {
                        xml.WriteStartElement("Parameter", EdmNs);
                        xml.WriteAttributeString("Name", parameter.Key);
                        xml.WriteAttributeString("Type", TypeName(store, parameter.Value));
                        xml.WriteEndElement();
                    }
                    xml.WriteStartElement("ReturnType", EdmNs);
                    xml.WriteAttributeString("Type", TypeName(store, action.ReturnType));
                    xml.WriteEndElement();
                    xml.WriteEndElement();
                }

                xml.WriteStartElement("EntityContainer", EdmNs);
                xml.WriteAttributeString("Name", store.ContainerName);
                foreach (var set in store.Sets)
                {
                    xml.WriteStartElement("EntitySet", EdmNs);
                    xml.WriteAttributeString("Name", set.Name);
                    xml.WriteAttributeString("EntityType", store.Namespace + "." + set.EntityType);
                    foreach (var nav in set.Navigations)
                    {
                        xml.WriteStartElement("NavigationPropertyBinding", EdmNs);
                        xml.WriteAttributeString("Path", nav.Name);
                        xml.WriteAttributeString("Target", nav.Target);
                        xml.WriteEndElement();
                    }
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();

                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndDocument();
            }
            return output.ToString();
        }

        private static string TypeName(DataStore store, string type)
        {
            if (type.StartsWith("Collection(")) return "Collection(" + TypeName(store, type.Substring(11, type.Length - 12)) + ")";
            return type.StartsWith("Edm.") ? type : Qualified(store, type);
        }

        private static string Qualified(DataStore store, string typeName)
        {
            return typeName.Contains(".") ? typeName : store.Namespace + "." + typeName;
        }

        private static void CollectTerms(JObject annotations, Dictionary<string, string> terms)
        {
            if (annotations == null) return;
            foreach (var annotation in annotations.Properties())
            {
                if (annotation.Name.LastIndexOf('.') <= 0) throw new InvalidDataException("Annotation term '" + annotation.Name + "' is not namespace-qualified.");
                terms[annotation.Name] = EdmType(annotation.Value);
            }
        }

        private static string EdmType(JToken value)
        {
            switch (value.Type)
            {
                case JTokenType.Boolean: return "Edm.Boolean";
                case JTokenType.Integer: return "Edm.Int64";
                case JTokenType.Float: return "Edm.Decimal";
                default: return "Edm.String";
            }
        }

        private static void WriteAnnotations(XmlWriter xml, JObject annotations)
        {
            if (annotations == null) return;
            foreach (var annotation in annotations.Properties())
            {
                xml.WriteStartElement("Annotation", EdmNs);
                xml.WriteAttributeString("Term", annotation.Name);
                var value = annotation.Value;
                switch (value.Type)
                {
                    case JTokenType.Boolean: xml.WriteAttributeString("Bool", (bool)value ? "true" : "false"); break;
                    case JTokenType.Integer: xml.WriteAttributeString("Int", value.ToString()); break;
                    case JTokenType.Float: xml.WriteAttributeString("Decimal", value.ToString()); break;
                    default: xml.WriteAttributeString("String", (string)value); break;
                }
                xml.WriteEndElement();
            }
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }
    }
}
