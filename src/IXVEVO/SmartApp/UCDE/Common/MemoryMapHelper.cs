/*
 * Wraps one named memory-mapped file for exchanging text. OpenSharedMemory must run before
 * WriteMemory or ReadString, both of which work from offset 0, and Dispose releases the view
 * before the map.
 */
using System;
using System.IO.MemoryMappedFiles;
using IXVEVO.SmartApp.UCDE.Win32.Exe;

namespace IXVEVO.SmartApp.UCDE.Common
{
    /// <summary>
    /// Opens the named shared memory that the calling application created and reads or writes it
    /// as UTF-8 text.
    /// </summary>
    public class MemoryMapHelper : IDisposable
    {
        private MemoryMappedFile _map;
        private MemoryMappedViewAccessor _view;
        private long _size;

        public static byte[] StringToByte(string value)
        {
            return value.StringToBytes();
        }

        public void OpenSharedMemory(string key, long size)
        {
            // CreateOrOpen attaches to a map of this name if one exists and creates it otherwise,
            // so a missing map is not an error here.
            _map = MemoryMappedFile.CreateOrOpen(key, size);
            _view = _map.CreateViewAccessor(0, size);
            _size = size;
        }

        public void WriteMemory(byte[] data)
        {
            _view.WriteArray(0, data, 0, data.Length);
        }

        public string ReadString()
        {
            // The whole view size is read, so any bytes past the written text come back as well.
            byte[] data = new byte[_size];
            _view.ReadArray(0, data, 0, data.Length);
            return data.ByteToString();
        }

        public void Dispose()
        {
            _view?.Dispose();
            _map?.Dispose();
        }
    }
}
