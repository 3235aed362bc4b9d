namespace Simulator.Properties {

    internal sealed partial class Settings {

        /// <summary>
        /// Every setting is written with its value: Mono writes a setting that was never set,
        /// still at its default, as an empty value, which then reads back as empty.
        /// </summary>
        public override void Save() {
            foreach (global::System.Configuration.SettingsProperty p in Properties) {
                this[p.Name] = this[p.Name];
            }
            base.Save();
        }
    }
}
