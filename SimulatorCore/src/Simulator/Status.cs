namespace Simulator
{
    /// <summary>
    /// Values of a bus status (Bus.Status, ILibManager.SetBusStatus).
    /// </summary>
    public static class Status
    {
        public const int Off = 0;
        public const int RUNNING = 1;
        public const int CANNOT_CONNECT = 2;
    }
}
