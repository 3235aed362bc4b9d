// Stand-in for the Be.Windows.Forms hex editor library (no registry here serves it): the members
// this program's byte providers and hex views use.
using System;

namespace Be.Windows.Forms
{
    /// <summary>
    /// The bytes a hex box shows and edits.
    /// </summary>
    public interface IByteProvider
    {
        byte ReadByte(long index);
        void WriteByte(long index, byte value);
        void InsertBytes(long index, byte[] bs);
        void DeleteBytes(long index, long length);
        long Length { get; }
        event EventHandler LengthChanged;
        bool HasChanges();
        void ApplyChanges();
        event EventHandler Changed;
        bool SupportsWriteByte();
        bool SupportsInsertBytes();
        bool SupportsDeleteBytes();
    }
}
