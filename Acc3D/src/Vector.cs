namespace Acc3D
{
    /// <summary>
    /// An acceleration in mg on the three axes. It is never changed once made, so a reading can
    /// be handed from the window to the threads that send it.
    /// </summary>
    public class Vector
    {
        public int X { get; }
        public int Y { get; }
        public int Z { get; }

        public Vector(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// This vector less the other, axis by axis.
        /// </summary>
        public Vector Subtract(Vector other)
        {
            return new Vector(X - other.X, Y - other.Y, Z - other.Z);
        }
    }
}
