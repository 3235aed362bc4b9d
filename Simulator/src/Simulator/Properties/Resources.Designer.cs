namespace Simulator.Properties {
    
    
    /// <summary>
    /// Typed access to Resources.resx.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new global::System.Resources.ResourceManager("Simulator.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// The file filter of Project > Open.
        /// </summary>
        internal static string OpenAppFilter {
            get {
                return ResourceManager.GetString("OpenAppFilter");
            }
        }
        
        /// <summary>
        /// Shown on a library button while its bus is running.
        /// </summary>
        internal static global::System.Drawing.Bitmap system {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("system");
            }
        }
        
        /// <summary>
        /// The taskbar thumbnail.
        /// </summary>
        internal static global::System.Drawing.Bitmap RTCU_tray {
            get {
                return (global::System.Drawing.Bitmap)ResourceManager.GetObject("RTCU_tray");
            }
        }
    }
}
