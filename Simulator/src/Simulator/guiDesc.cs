/*
 * XML description model whose root "descriptions" element lists areas, buses and libraries side by
 * side. Each bus names its area, and each library its bus, through attributes. The XmlIgnore
 * dictionaries on Area and Bus are not read from XML. Bus also carries a runtime status that
 * raises StatusChanged whenever it is set.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Simulator
{
    [XmlRoot(ElementName = "area") ]
    public class Area {
        [XmlAttribute("name")]
        public string name;
        [XmlAttribute("title")]
        public string title;
        [XmlElement("desc")]
        public string desc;
        /// <summary>
        /// An element without an "order" attribute keeps 10. LibImpl.Order follows the same rule.
        /// </summary>
        [XmlAttribute("order")]
        public int order = 10;
        [XmlIgnore]
        public Dictionary<string, Bus> busses = new Dictionary<string, Bus>();
    }

    [XmlRoot(ElementName = "bus")]
    public class Bus {
        [XmlAttribute("area")]
        public string area;
        [XmlAttribute("name")]
        public string name;
        [XmlAttribute("title")]
        public string title;
        [XmlElement("desc")]
        public string desc;

        private EventHandler statusChanged;
        /// <summary>
        /// Handlers are added and removed without a lock, by swapping in a new combined delegate
        /// only if the field still holds the one that was read.
        /// </summary>
        public event EventHandler StatusChanged
        {
            add
            {
                EventHandler handler = statusChanged;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(comparand, value);
                    // If another thread changed the field in the meantime, CompareExchange returns
                    // that newer delegate, which differs from comparand, so the loop retries from
                    // it.
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref statusChanged, newHandler, comparand);
                }
                while (handler != comparand);
            }
            remove
            {
                EventHandler handler = statusChanged;
                EventHandler comparand;
                do
                {
                    comparand = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(comparand, value);
                    handler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref statusChanged, newHandler, comparand);
                }
                while (handler != comparand);
            }
        }

        private int status;

        [XmlIgnore]
        public int Status
        {
            get { return status; }
            // The event fires on every assignment, even when the value is unchanged.
            set { status = value; OnStatusChanged(EventArgs.Empty); }
        }

        protected virtual void OnStatusChanged(EventArgs e)
        {
            // The field is read once, so a handler removed on another thread cannot make it null
            // between the check and the call.
            statusChanged?.Invoke(this, e);
        }

        [XmlIgnore]
        public Dictionary<string, LibImpl> libraries = new Dictionary<string, LibImpl>();
    }

    [XmlRoot(ElementName = "lib")]
    public class LibImpl {
        [XmlAttribute("bus")]
        public string bus;
        [XmlAttribute("name")]
        public string name;
        [XmlAttribute("title")]
        public string title;
        [XmlElement("desc")]
        public string desc;
        [XmlAttribute("order")]
        public int Order = 10;
        [XmlIgnore]
        public GuiLib lib = null;
    }

    [XmlRoot(ElementName = "descriptions")]
    public class Descriptions {
        /// <summary>
        /// XmlElement on a list puts each entry directly under the root, with no wrapping list
        /// element.
        /// </summary>
        [XmlElement("area")]
        public List<Area> areas = new List<Area>();
        [XmlElement("bus")]
        public List<Bus> busses = new List<Bus>();
        [XmlElement("lib")]
        public List<LibImpl> libraries = new List<LibImpl>();
    }
}
