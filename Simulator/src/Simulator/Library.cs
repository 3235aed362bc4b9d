/*
 * Holds the per-library settings that are saved as XML, namely bus, name, flags, window position
 * and size, and a string-to-string config map. Fields marked XmlIgnore hold state that is not
 * saved.
 */
using System.Drawing;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Simulator
{
    public class Library {
        [XmlAttribute("bus")]
        public string bus;
        [XmlAttribute("name")]
        public string name;
        /// <summary>
        /// XmlSerializer omits the attribute when the value equals this default, so an inactive
        /// library writes no "active" attribute.
        /// </summary>
        [DefaultValue(false)]
        [XmlAttribute("active")]
        public bool active = false;
        [XmlAttribute("guiVisible")]
        public bool guiVisible;
        [XmlIgnore]
        public bool configVisible;
        /// <summary>
        /// This is written through the custom dictionary's item format.
        /// </summary>
        public SerializableStringKeyDictionary<string> config = new SerializableStringKeyDictionary<string>();
        [XmlIgnore]
        public bool HasConfig = false;
        [XmlIgnore]
        public bool HasGui = false;
        [XmlElement("position")]
        public Point position;
        [XmlElement("size")]
        public Size size;
        [XmlIgnore]
        public string error;
        [XmlIgnore]
        public string warning;

        public Library() { }
        /// <summary>
        /// The count argument is ignored, so this builds the same empty object as the parameterless
        /// constructor.
        /// </summary>
        public Library(int count) { }
    }
}
