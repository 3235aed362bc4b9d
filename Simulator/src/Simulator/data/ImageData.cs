/*
 * Holds an image path taken from an href XML attribute.
 */
using System.Xml.Serialization;

namespace Simulator.data
{
    public struct ImageData
    {
        [XmlAttribute(AttributeName = "href")]
        public string Path;
    }
}
