/*
 * Reads a project XML file into a ProjectConfig and renders the result as indented text. Load
 * fills the object in a fixed order. It reads the target flags first, because NX32 decides whether
 * RPCPath or VSXPath is derived, and HasProject checks that same choice. It then reads the name
 * and version, builds an IODevice per expansion device, adds an IOConfig per configured job
 * variable, and collects the voice files. ProjectConfig.ToString relies on the ToString of each
 * IOConfig and IODevice in its lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

namespace Simulator
{
    /// <summary>
    /// direction is compared with IODevice.EIODeviceType.IN, and any other value is shown as OUT.
    /// </summary>
    public class IOConfig
    {
        public string name;
        public string desc;
        public int id;
        public int direction;

        public override string ToString()
        {
            // The arguments are placed out of order as name, direction label, then id in hex. For
            // example, name "Lamp", id 26 and direction IN give "IO Lamp = IN 1A".
            return string.Format("IO {0} = {2} {1:X}", name, id, direction == (int)IODevice.EIODeviceType.IN ? "IN" : "OUT");
        }
    }
    public class ProjectConfig
    {
        /// <summary>
        /// Load appends to this list in document order, taking items from every job. Items are not
        /// merged by name, so duplicates are kept.
        /// </summary>
        public List<IOConfig> ioConfigs = new List<IOConfig>();
        /// <summary>
        /// Load adds one entry per device that has a byte-parseable addr element, in document
        /// order.
        /// </summary>
        public List<IODevice> ioExtDevices = new List<IODevice>();
        public string ProjectPath;
        public string ProjectName;
        /// <summary>
        /// Holds the raw integer from AppVer, such as 250. It is 0 when the element is missing or
        /// its text does not parse.
        /// </summary>
        public int ProjectVer;
        /// <summary>
        /// NX32 and X32 are set independently from the flag list, so both can be true. Only NX32
        /// affects which image path is derived.
        /// </summary>
        public bool NX32 = false;
        public bool X32 = false;

        /// <summary>
        /// Holds trimmed file names from the voice items, in document order.
        /// </summary>
        public List<string> Voice = new List<string>();

        public string VSXPath { get; set; }
        public string RPCPath { get; set; }

        /// <summary>
        /// A project exists only when the image path for the selected target kind is set.
        /// </summary>
        public bool HasProject
        {
            get
            {
                // Load always derives one of the two paths from a non-empty file name, so any
                // config it returns reports a project.
                return NX32 ? !string.IsNullOrWhiteSpace(RPCPath) : !string.IsNullOrWhiteSpace(VSXPath);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // The version is divided by 100 using integer division, so 250 is shown as v2.
            sb.AppendFormat("Project {0}, v{1}\n", ProjectName, ProjectVer / 100);
            sb.AppendFormat("\tX32:\t{0}\n\tNX32:\t{1}\n", X32, NX32);
            sb.Append("\tVoice:\n");
            foreach (string s in Voice)
            {
                sb.AppendFormat("\t\t{0}\n", s);
            }
            sb.Append("\tIO ext:\n");
            foreach (IODevice c in ioExtDevices)
            {
                sb.AppendFormat("\t\t{0}\n", c);
            }
            sb.Append("\tIO:\n");
            foreach (IOConfig c in ioConfigs)
            {
                sb.AppendFormat("\t\t{0}\n", c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Returns null and sets error when the XML cannot be loaded. A parse failure is retried
        /// once using code page 1252.
        /// </summary>
        public static ProjectConfig Load(string file, out string error)
        {
            ProjectConfig config = new ProjectConfig();
            XmlDocument xdoc = new XmlDocument();
            // error stays empty on success. A null return always comes with a message.
            error = "";
            try
            {
                // Only an XmlException leads to the retry. Other failures, such as a missing file,
                // go straight to the outer catch.
                xdoc.Load(file);
            }
            catch (XmlException)
            {
                try
                {
                    // Reading through a StreamReader fixes the decoding to code page 1252 for the
                    // whole file.
                    using (StreamReader reader = new StreamReader(file, Encoding.GetEncoding(1252)))
                    {
                        xdoc.Load(reader);
                    }
                }
                catch (Exception e)
                {
                    // The message from the first parse failure is discarded, so only the retry's
                    // error is reported.
                    error = e.Message;
                    return null;
                }
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }

            // Stores the full file path as passed in, not its directory.
            config.ProjectPath = file;
            
            // The XPath is absolute, so a document whose root is not RTCUIDEProject yields no
            // flags. The same applies to every later section.
            var flags = xdoc.DocumentElement.SelectNodes("/RTCUIDEProject/flags/flag");
            if (flags != null)
            {
                foreach (XmlNode node in flags)
                {
                    // The match is exact and case-sensitive after trimming, so "nx32" or unknown
                    // flags are ignored.
                    if(node.InnerText.Trim().Equals("NX32"))
                    {
                        config.NX32 = true;
                    }
                    if (node.InnerText.Trim().Equals("X32"))
                    {
                        config.X32 = true;
                    }
                }
            }

            // The image path is the project file name with its extension swapped. It is not
            // checked for existence.
            if (config.NX32)
            {
                // For example, "proj.xml" becomes "proj.rpc" in the same directory.
                config.RPCPath = Path.ChangeExtension(file, "rpc");
            }
            else
            {
                config.VSXPath = Path.ChangeExtension(file, "vsx");
            }

            var app = xdoc.DocumentElement.SelectSingleNode("/RTCUIDEProject/projectsetup/AppName");
            if (app != null)
            {
                // When AppName is absent, ProjectName stays null.
                config.ProjectName = app.InnerText.Trim();
            }
            app = xdoc.DocumentElement.SelectSingleNode("/RTCUIDEProject/projectsetup/AppVer");
            if (app != null)
            {
                // If the parse fails, ProjectVer becomes 0.
                int.TryParse(app.InnerText.Trim(), out config.ProjectVer);
            }

            var ioNets = xdoc.DocumentElement.SelectNodes("/RTCUIDEProject/ioext/ionet");
            // SelectNodes returns an empty list when nothing matches, so a project without ioext
            // simply adds no devices.
            foreach (XmlNode ioNet in ioNets)
            {
                sbyte net;
                // If the id does not parse, net stays 0, so the netid below becomes -1.
                sbyte.TryParse(ioNet.Attributes["id"].Value, out net);

                var mode = ioNet.SelectSingleNode("mode");
                // A missing mode element leaves netMode null. A missing id, name or type attribute
                // throws a NullReferenceException.
                string netMode = mode?.InnerText;

                var devs = ioNet.SelectNodes("device");
                foreach (XmlNode dev in devs)
                {
                    string devName = dev.Attributes["name"].Value;
                    var ioaddr = dev.SelectSingleNode("addr");
                    if (ioaddr != null)
                    {
                        byte addr;
                        // A device without an addr element, or with text outside 0–255, is skipped
                        // together with all its items.
                        if (byte.TryParse(ioaddr.InnerText, out addr))
                        {
                            IODevice device = new IODevice(0, 0, 0, 0, 0, 0);
                            // The device network id is one less than the XML id, so ionet id 1
                            // gives netid 0 and id 3 gives 2.
                            device.netid = (sbyte)(net-1);
                            device.address = addr;
                            device.Name = devName;
                            int din = 0, dout = 0, ain = 0, aout = 0;

                            // Resolution defaults to 16 bits when no bits element is present or it
                            // fails to parse. An unknown item type is ignored, and a repeated type
                            // overwrites the earlier one.
                            int ainres = 16, aoutres = 16;


                            var items = dev.SelectNodes("item");
                            foreach (XmlNode item in items)
                            {
                                string ioType = item.Attributes["type"].Value;
                                var pinTotal = item.SelectSingleNode("count");

                                int pinRes = 16;
                                var pinResNode = item.SelectSingleNode("bits");
                                if (pinResNode != null)
                                {
                                    // If the bits text does not parse, TryParse sets pinRes to 0,
                                    // so that item's resolution becomes 0 rather than 16.
                                    int.TryParse(pinResNode.InnerText, out pinRes);
                                }
                                int count;
                                // An item whose count is missing or does not parse is skipped, so
                                // its bits value is not applied either.
                                if (pinTotal != null && int.TryParse(pinTotal.InnerText, out count))
                                {
                                    // The log shows the XML net id before the subtraction. An
                                    // example line is "Io ext 1:5, Pump : AIN = 4".
                                    System.Console.WriteLine("Io ext {0}:{1}, {2} : {3} = {4}", net, addr, devName, ioType, count);
                                    switch (ioType)
                                    {
                                        case "AIN":
                                            ain = count;
                                            // Only AIN and AOUT items carry a resolution into the
                                            // device.
                                            ainres = pinRes;
                                            break;
                                        case "AOUT":
                                            aout = count;
                                            aoutres = pinRes;
                                            break;
                                        case "DIN":
                                            din = count;
                                            break;
                                        case "DOUT":
                                            dout = count;
                                            break;
                                    }
                                }
                            }
                            // Any type that has no accepted item is passed as a count of 0. The
                            // last two counts are always 0 here.
                            device.SetCounts(din, dout, ain, aout, 0, 0);
                            device.SetRes(ainres, aoutres);
                            config.ioExtDevices.Add(device);
                        }
                    }
                }
            }

            var jobs = xdoc.DocumentElement.SelectNodes("/RTCUIDEProject/jobs/job");

            foreach (XmlNode job in jobs)
            {
                // The path is relative to each job, so only config/item children of that job are
                // read.
                var configs = job.SelectNodes("config/item");
                foreach (XmlNode item in configs)
                {
                    // The name attribute is read before the configured check, so even unconfigured
                    // items must have one.
                    string varName = item.Attributes["name"].Value;
                    var configured = item.SelectSingleNode("configured");
                    // skip unconfigured io
                    if (configured != null && !string.IsNullOrEmpty(configured.InnerText) && configured.InnerText.Equals("1"))
                    {
                        var typeNode = item.SelectSingleNode("type");
                        if (typeNode != null)
                        {
                            int direction;
                            // The direction keeps its raw integer value. IOConfig.ToString later
                            // compares it against IN.
                            if (int.TryParse(typeNode.InnerText, out direction))
                            {
                                string desc = null;
                                var info = item.SelectSingleNode("var/info");
                                // desc stays null when var/info is missing or empty.
                                if (info != null && !string.IsNullOrEmpty(info.InnerText))
                                {
                                    desc = info.InnerText;
                                }
                                var val = item.SelectSingleNode("value");
                                if (val != null)
                                {
                                    // The nested value element is required here, otherwise the
                                    // line throws.
                                    string idText = val.SelectSingleNode("value").InnerText;
                                    int ioId;
                                    // The parse uses the default integer style, so text like
                                    // "0x1A" fails and the item is dropped without any error.
                                    if (int.TryParse(idText, out ioId))
                                    {
                                        var ioConfig = new IOConfig();
                                        ioConfig.name = varName;
                                        ioConfig.desc = desc;
                                        ioConfig.id = ioId;
                                        ioConfig.direction = direction;
                                        config.ioConfigs.Add(ioConfig);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var voices = xdoc.DocumentElement.SelectNodes("/RTCUIDEProject/voice/item");
            foreach(XmlNode voice in voices)
            {
                var fileNode = voice.SelectSingleNode("file");
                if(fileNode != null)
                {
                    // Items without a file element are skipped. An empty file element still adds
                    // an empty string.
                    config.Voice.Add(fileNode.InnerText.Trim());
                }
            }

            // The config is returned even when every optional section is absent, with only the
            // flags, path and derived image path set.
            return config;
        }
    }
}
