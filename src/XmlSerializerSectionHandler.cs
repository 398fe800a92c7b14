/*
 * Builds a configuration section object by deserializing the section's XML with XmlSerializer,
 * into the type named by the section's type attribute. Both the type and target attributes must be
 * present.
 */
using System;
using System.Configuration;
using System.Xml;
using System.Xml.Serialization;

namespace Orthogonal.TagCommon
{
	/// <summary>
    /// Handler for application settings.
    /// </summary>
    public sealed class XmlSerializerSectionHandler : IConfigurationSectionHandler
    {
        public Object Create(Object parent, Object configContext, XmlNode section)
        {
            if (section.Attributes[ "type" ] == null)
                throw new ArgumentException(string.Format("configuration section '{0}' does not define the 'type' attribute", section.Name),
                    "type");

            if (section.Attributes[ "target" ] == null)
                throw new ArgumentException(string.Format("configuration section '{0}' does not define the 'target' attribute", section.Name),
                    "target");

            string typeName = section.Attributes[ "type" ].Value;
            // Passing true makes an unknown type name throw instead of returning null.
            Type t = Type.GetType(typeName, true);

            XmlSerializer serializer = new XmlSerializer( t );

            // The whole section element is deserialized, so its name and content must fit what
            // XmlSerializer expects for that type.
            return serializer.Deserialize( new XmlNodeReader(section) );
        }
    }
}
