/*
 * Describes selectable targets read from XML: each carries a profile number, descriptive text, an
 * image reference, a library name and its own settings, and Targets finds them by profile.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Simulator.data
{
    [XmlRoot(ElementName = "target")]
    public class Target
    {
        /// <summary>
        /// DefaultValue lets the serializer omit the attribute when it is false.
        /// </summary>
        [XmlAttribute(AttributeName = "hidden")]
        [DefaultValue(false)]
        public bool Hidden = false;

        [XmlAttribute(AttributeName = "profile")]
        public short Profile;

        [XmlElement(ElementName = "family")]
        public string Family;

        [XmlElement(ElementName = "type")]
        public string Type;

        [XmlElement(ElementName = "desc")]
        public string Description;

        [XmlElement(ElementName = "img")]
        public ImageData Img;

        [XmlElement(ElementName = "lib")]
        public string Lib;

        public SerializableStringKeyDictionary<string> settings;
    }

    [XmlRoot(ElementName = "targets")]
    public class Targets
    {
        public void Add(Target t)
        {
            targets.Add(t);
        }
        /// <summary>
        /// Linear scan that returns the first target whose Profile matches, or null when none does.
        /// </summary>
        public Target Get(short targetId)
        {
            foreach (Target t in targets)
            {
                if (t.Profile == targetId)
                {
                    return t;
                }
            }
            return null;
        }

        [XmlElement(ElementName = "target")]
        public List<Target> targets = new List<Target>();
    }
}
