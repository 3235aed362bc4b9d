/*
 * Keeps the library list that is serialized as XML under a settings root, plus a private index
 * over the same libraries by bus and then by name. The index is not serialized, so after a load
 * CreateTree must run to rebuild it; AddLibrary keeps the list and the index in step after that.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Serialization;
using System.Windows.Forms;

namespace Simulator
{
    [XmlRoot(ElementName="settings")]
    public class Settings
    {
        [XmlElement("libraries")]
        public List<Library> Libraries
        {
            get { return libraryList; }
            // A null assignment is ignored, so the list is never null.
            set { if (value == null) return; libraryList = value; }
        }

        public Point position;
        public Size size = Size.Empty;

        private Dictionary<string, Dictionary<string, Library>> libsByBus = new Dictionary<string, Dictionary<string, Library>>();
        private List<Library> libraryList = new List<Library>();


        /// <summary>
        /// Re-adds every library through AddLibrary, so a later duplicate bus and name replaces an
        /// earlier one; two entries for bus "i2c", name "x" leave only the second.
        /// </summary>
        public void CreateTree()
        {
            libsByBus.Clear();
            List<Library> oldList = libraryList;
            libraryList = new List<Library>();
            foreach(Library l in oldList)
            {
                AddLibrary(l);
            }
        }

        public void Clear()
        {
            libraryList.Clear();
            libsByBus.Clear();
        }

        /// <summary>
        /// A replacement removes the old object from the list and appends the new one at the end,
        /// so list order can change.
        /// </summary>
        public void AddLibrary(Library lib)
        {
            if (!libsByBus.ContainsKey(lib.bus))
            {
                libsByBus.Add(lib.bus, new Dictionary<string, Library>());
            }
            if (libsByBus[lib.bus].ContainsKey(lib.name))
            {
                libraryList.Remove(libsByBus[lib.bus][lib.name]);
                libsByBus[lib.bus][lib.name] = lib;
            }
            else
            {
                libsByBus[lib.bus].Add(lib.name, lib);
            }
            libraryList.Add(lib);
        }
        public Library GetLib(string libBus, string libName)
        {
            if (libsByBus.ContainsKey(libBus))
            {
                if(libsByBus[libBus].ContainsKey(libName))
                {
                    return libsByBus[libBus][libName];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the live inner dictionary, or null for an unknown bus; edits made through it
        /// bypass the list.
        /// </summary>
        public Dictionary<string,Library> GetBusLibs(string libBus)
        {
            if (libsByBus.ContainsKey(libBus))
            {
                return libsByBus[libBus];
            }

            return null;
        }
    }
}
