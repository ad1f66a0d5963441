// stand-in for Managed DirectX's X-file API: a stream over one data object's bytes
using System.IO;
using System.Text;

namespace Microsoft.DirectX
{
    public class GraphicsStream : MemoryStream
    {
        internal GraphicsStream(byte[] data)
        {
            Write(data);
            Position = 0;
        }
        public void Write(byte[] data)
        {
            Write(data, 0, data.Length);
        }
        public string Read(bool unicode)
        {
            byte[] rest = new byte[Length - Position];
            Read(rest, 0, rest.Length);
            return (unicode ? Encoding.Unicode : Encoding.ASCII).GetString(rest);
        }
    }
}
