// Stand-in for Windows' printer-extension COM library: a property bag that holds its values in
// memory, and the stream over a property's bytes that it hands out.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace PrinterExtensionLib
{
    public interface IPrinterPropertyBag
    {
        int GetBool(string name);
        void SetBool(string name, int value);
        int GetInt32(string name);
        void SetInt32(string name, int value);
        string GetString(string name);
        void SetString(string name, string value);
        void GetBytes(string name, out uint length, IntPtr data);
        void SetBytes(string name, uint length, ref byte data);
        IStream GetReadStream(string name);
        IStream GetWriteStream(string name);
    }

    public interface IStream
    {
        void Read(byte[] buffer, uint count, out uint read);
        void Write(byte[] buffer, uint count, out uint written);
        void Seek(long offset, uint origin, out ulong position);
        void SetSize(ulong size);
    }

    public class PrinterPropertyBag : IPrinterPropertyBag
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public int GetBool(string name)
        {
            return (int)Get(name);
        }

        public void SetBool(string name, int value)
        {
            _values[name] = value;
        }

        public int GetInt32(string name)
        {
            return (int)Get(name);
        }

        public void SetInt32(string name, int value)
        {
            _values[name] = value;
        }

        public string GetString(string name)
        {
            return (string)Get(name);
        }

        public void SetString(string name, string value)
        {
            _values[name] = value;
        }

        /// <summary>
        /// Copies the bytes into CoTaskMem memory, whose address is written at data; the caller frees it.
        /// </summary>
        public void GetBytes(string name, out uint length, IntPtr data)
        {
            byte[] bytes = (byte[])Get(name);
            IntPtr copy = Marshal.AllocCoTaskMem(bytes.Length);
            Marshal.Copy(bytes, 0, copy, bytes.Length);
            Marshal.WriteIntPtr(data, copy);
            length = (uint)bytes.Length;
        }

        /// <summary>
        /// Stores length bytes from data on; the caller has pinned them.
        /// </summary>
        public unsafe void SetBytes(string name, uint length, ref byte data)
        {
            byte[] bytes = new byte[length];
            fixed (byte* first = &data)
            {
                Marshal.Copy((IntPtr)first, bytes, 0, (int)length);
            }
            _values[name] = bytes;
        }

        public IStream GetReadStream(string name)
        {
            return new PropertyStream(new MemoryStream((byte[])Get(name), false), null);
        }

        /// <summary>
        /// A stream that replaces the property's bytes with what is written to it.
        /// </summary>
        public IStream GetWriteStream(string name)
        {
            _values[name] = new byte[0];
            return new PropertyStream(new MemoryStream(), bytes => _values[name] = bytes);
        }

        private object Get(string name)
        {
            object value;
            if (!_values.TryGetValue(name, out value))
            {
                throw new ArgumentException("No property is named " + name + ".", "name");
            }
            return value;
        }
    }

    internal class PropertyStream : IStream
    {
        private readonly MemoryStream _data;
        private readonly Action<byte[]> _store;

        public PropertyStream(MemoryStream data, Action<byte[]> store)
        {
            _data = data;
            _store = store;
        }

        public void Read(byte[] buffer, uint count, out uint read)
        {
            read = (uint)_data.Read(buffer, 0, (int)count);
        }

        public void Write(byte[] buffer, uint count, out uint written)
        {
            _data.Write(buffer, 0, (int)count);
            written = count;
            _store(_data.ToArray());
        }

        public void Seek(long offset, uint origin, out ulong position)
        {
            position = (ulong)_data.Seek(offset, (SeekOrigin)origin);
        }

        public void SetSize(ulong size)
        {
            _data.SetLength((long)size);
            _store(_data.ToArray());
        }
    }
}
