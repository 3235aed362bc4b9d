/*
 * Declares a factory contract producing GuiLib instances from a configuration value and an index.
 */
namespace Simulator
{
	public interface ILibLoader
	{
		ushort IntId { get; }
		GuiLib GetInstance(ushort config, int idx);
	}
}
