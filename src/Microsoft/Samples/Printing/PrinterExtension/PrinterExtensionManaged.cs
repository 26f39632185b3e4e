/*
 * Managed wrappers over the PrinterExtensionLib COM types, exposed through the interfaces in the
 * Types namespace. PrinterExtensionManager forwards the library's queue-enumeration callback as a
 * .NET event. The event's arguments wrap each raw context in a PrinterExtensionContext only while
 * they are being enumerated. A context gives out queue and property-bag wrappers. A property bag
 * marshals values to and from the library and, for driver properties only, turns lookup failures
 * into FileNotFoundException. Property streams are exposed as System.IO.Stream through
 * PrinterExtensionLibIStreamAdapter, which maps Read, Write and Seek onto the library's IStream
 * calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

using Types = Microsoft.Samples.Printing.PrinterExtension.Types;

namespace Microsoft.Samples.Printing.PrinterExtension
{
    
    public class PrinterPropertyBag : Types.IPrinterPropertyBag 
    {
        private PrinterExtensionLib.IPrinterPropertyBag _bag;
        /// <summary>
        /// Decides in ShouldConvertExceptionType whether lookup errors are converted; only
        /// DriverProperties bags convert them.
        /// </summary>
        private PrintPropertyBagType _type;
        
        public bool GetBool(string propertyName)
        {
            try
            {
                int value = _bag.GetBool(propertyName);
                bool returnVal = true;
                // The library returns an int, so zero maps to false and any other value, such as
                // 2, maps to true.
                if (value == 0)
                {
                    returnVal = false;
                }
                return returnVal;
            }
            catch(ArgumentException e)
            {
                // For a driver-property bag, an ArgumentException surfaces as
                // FileNotFoundException with an empty message and the original as InnerException;
                // other bags rethrow it unchanged.
                if (ShouldConvertExceptionType(e))
                {
                    throw new System.IO.FileNotFoundException("", e);
                }
                else
                {
                    throw;
                }
            }
        }
        public byte[] GetBytes(string propertyName)
        {
            try
            {
                UInt32 length = 0;
                // Allocates one pointer-sized slot into which the library writes the address of
                // its own CoTask buffer holding the bytes.
                IntPtr pData = Marshal.AllocCoTaskMem(IntPtr.Size);
                try
                {
                    _bag.GetBytes(propertyName, out length, pData);
                }
                catch
                {
                    // If the call fails, only the slot has been allocated, so only the slot is
                    // freed before rethrowing.
                    Marshal.FreeCoTaskMem(pData);
                    throw;
                }
                byte[] rawData = new byte[length];
                // Copies length bytes from the buffer that the slot points to, then frees that
                // buffer before the slot itself.
                Marshal.Copy(Marshal.ReadIntPtr(pData), rawData, 0, (int)length);
                // Free the CoTask memory that is allocated.
                Marshal.FreeCoTaskMem(Marshal.ReadIntPtr(pData));
                Marshal.FreeCoTaskMem(pData);
                return rawData;
            }
            catch (ArgumentException e)
            {
                if (ShouldConvertExceptionType(e))
                {
                    throw new System.IO.FileNotFoundException("", e);
                }
                else
                {
                    throw;
                }
            }
        }
        public int GetInt(string propertyName)
        {
            try
            {
                return _bag.GetInt32(propertyName);
            }
            catch(ArgumentException e)
            {
                if (ShouldConvertExceptionType(e))
                {
                    throw new System.IO.FileNotFoundException("", e);
                }
                else
                {
                    throw;
                }
            }
        }
        public string GetString(string propertyName)
        {
            try
            {
                return _bag.GetString(propertyName);
            }
            catch(ArgumentException e)
            {
                if (ShouldConvertExceptionType(e))
                {
                    throw new System.IO.FileNotFoundException("", e);
                }
                else
                {
                    throw;
                }
            }
        }
        
        public void SetBool(string propertyName, bool value)
        {
            // The library takes an int, so true is sent as 1 and false as 0.
            int properValue = 1;
            if (value == false)
            {
                properValue = 0;
            }
            _bag.SetBool(propertyName, properValue);
        }
        
        public void SetBytes(string propertyName, byte[] data)
        {
            // Pin the data so that the managed objects do not produce stale
            // pinters
            GCHandle pinHandle = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                // The buffer is passed by reference to its first element, so an empty array throws
                // IndexOutOfRangeException at data[0] before the library is called.
                _bag.SetBytes(propertyName, Convert.ToUInt32(data.Length), ref data[0]);
            }
            finally
            {
                // Free the pinned memory.
                pinHandle.Free();
            }
        }
        
        public void SetInt(string propertyName, int value)
        {
            _bag.SetInt32(propertyName, value);
        }
        
        public void SetString(string propertyName, string value)
        {
            _bag.SetString(propertyName, value);
        }

        public System.IO.Stream GetReadStream(string propertyName)
        {
            try
            {
                // The read stream is readable and seekable but not writable. Unlike the getters
                // above, this method catches COMException for the conversion to
                // FileNotFoundException.
                return new PrinterExtensionLibIStreamAdapter(_bag.GetReadStream(propertyName), false, true, true);
            }
            catch (COMException e)
            {
                if (ShouldConvertExceptionType(e))
                {
                    throw new System.IO.FileNotFoundException("", e);
                }
                else
                {
                    throw;
                }
            }
        }

        public System.IO.Stream GetWriteStream(string propertyName)
        {
            // The write stream is writable and seekable but not readable, and its errors are never
            // converted.
            return new PrinterExtensionLibIStreamAdapter(_bag.GetWriteStream(propertyName), true, true, false);
        }

        public Types.PrinterProperty this[string name]
        {
            // Each index access builds a new PrinterProperty bound to this bag and the name.
            get { return new Types.PrinterProperty(this, name); }
        }

        internal PrinterPropertyBag(PrinterExtensionLib.IPrinterPropertyBag bag, PrintPropertyBagType type)
        {
            _bag = bag;
            _type = type;
        }
        
        /// <summary>
        /// Returns true only for a driver-property bag and only when the exception is an
        /// ArgumentException or a COMException.
        /// </summary>
        private bool ShouldConvertExceptionType(  Exception e)
        {
            //If the type is not Driver Properties then don't convert the exception.
            if (_type != PrintPropertyBagType.DriverProperties)
            {
                return false;
            }
            if (e is ArgumentException)
            {
                return true;
            }
            if (e is COMException)
            {
                return true;
            }
            return false;
        }
    }

    public sealed class PrinterQueue : Types.IPrinterQueue
    {
        private PrinterExtensionLib.PrinterQueue _queue;

        public string Name
        {
            get { return _queue.Name; }
        }

        public void SendBidiQuery(string bidiQuery)
        {
            _queue.SendBidiQuery(bidiQuery);
        }

        public IntPtr Handle
        {
            get { return _queue.Handle; }
        }

        public Types.IPrinterPropertyBag GetProperties()
        {
            // Each call wraps a fresh library bag typed as QueueProperties, so its errors are
            // never converted.
            return new PrinterPropertyBag(_queue.GetProperties(), PrintPropertyBagType.QueueProperties);
        }

        internal PrinterQueue(PrinterExtensionLib.PrinterQueue queue)
        {
            _queue = queue;
        }

        private void _queue_OnBidiResponseReceived(string bstrResponse, int hrStatus)
        {
            // Raises nothing when no handler is attached; otherwise it wraps the response text and
            // status in PrinterQueueEventArgs.
            if (_onBidiResponseReceived != null )
            {
                _onBidiResponseReceived.Invoke(this, new Types.PrinterQueueEventArgs(bstrResponse, hrStatus));
            }
        }

        private event EventHandler<Types.PrinterQueueEventArgs> _onBidiResponseReceived;
    }

    /// <summary>
    /// Kind of property bag; of the three values, only DriverProperties changes how errors are
    /// reported.
    /// </summary>
    public enum PrintPropertyBagType
    {
        QueueProperties,
        DriverProperties,
        UserProperties
    }

    /// <summary>
    /// Enables the printer-extension events for a printer driver and raises OnPrinterQueuesEnumerated
    /// when the library reports the driver's print queues.
    /// </summary>
    public class PrinterExtensionManager
    {
        private PrinterExtensionLib.PrinterExtensionManager _manager;

        public event EventHandler<PrinterQueuesEnumeratedEventArgs> OnPrinterQueuesEnumerated;

        public PrinterExtensionManager()
        {
            _manager = new PrinterExtensionLib.PrinterExtensionManager();
            // The library callback is subscribed once in the constructor, so
            // OnPrinterQueuesEnumerated can fire after EnableEvents without any further setup.
            _manager.OnPrinterQueuesEnumerated += _manager_OnPrinterQueuesEnumerated;
        }

        /// <summary>
        /// Asks the library to start reporting queues for the printer driver identified by this
        /// GUID.
        /// </summary>
        public void EnableEvents(Guid printerDriverId)
        {
            _manager.EnableEvents(printerDriverId);
        }

        public void DisableEvents()
        {
            _manager.DisableEvents();
        }

        private void _manager_OnPrinterQueuesEnumerated(PrinterExtensionLib.IPrinterExtensionContext[] contexts)
        {
            // The library callback is dropped when nobody has subscribed to
            // OnPrinterQueuesEnumerated.
            if (OnPrinterQueuesEnumerated != null)
            {
                OnPrinterQueuesEnumerated.Invoke(this, new PrinterQueuesEnumeratedEventArgs(contexts));
            }
        }
    }

    /// <summary>
    /// Enumerates one PrinterExtensionContext for each print queue context that the library reported.
    /// </summary>
    public class PrinterQueuesEnumeratedEventArgs : EventArgs, IEnumerable<PrinterExtensionContext>
    {
        private PrinterExtensionLib.IPrinterExtensionContext[] _contexts;

        public IEnumerator<PrinterExtensionContext> GetEnumerator()
        {
            // A new wrapper is created for each context on every enumeration, so enumerating twice
            // gives distinct wrapper objects over the same raw contexts.
            foreach (var context in _contexts)
            {
                yield return new PrinterExtensionContext(context);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal PrinterQueuesEnumeratedEventArgs(PrinterExtensionLib.IPrinterExtensionContext[] contexts)
        {
            _contexts = contexts;
        }
    }

    public class PrinterExtensionContext : Types.IPrinterExtensionContext
    {
        private PrinterExtensionLib.IPrinterExtensionContext _context;

        public Types.IPrinterQueue Queue
        {
            // Queue, DriverProperties and UserProperties each build a new wrapper on every read,
            // so two reads never return the same object.
            get { return new PrinterQueue(_context.PrinterQueue); }
        }

        public Types.IPrinterPropertyBag DriverProperties
        {
            get { return new PrinterPropertyBag(_context.DriverProperties, PrintPropertyBagType.DriverProperties); }
        }

        public Types.IPrinterPropertyBag UserProperties
        {
            get { return new PrinterPropertyBag(_context.UserProperties, PrintPropertyBagType.UserProperties); }
        }

        /// <summary>
        /// Exposes the raw library context for calls that the wrappers do not cover.
        /// </summary>
        public PrinterExtensionLib.IPrinterExtensionContext RealContext
        {
            get { return _context; }
        }

        internal PrinterExtensionContext(PrinterExtensionLib.IPrinterExtensionContext context)
        {
            _context = context;
        }
    }

    /// <summary>
    /// A System.IO.Stream over the stream that the library hands out for a property.
    /// </summary>
    public class PrinterExtensionLibIStreamAdapter : Stream
    {
        private PrinterExtensionLib.IStream _stream;
        private bool _canWrite;
        private bool _canSeek;
        private bool _canRead;

        public PrinterExtensionLibIStreamAdapter(PrinterExtensionLib.IStream stream, bool canWrite, bool canSeek, bool canRead)
        {
            _stream = stream;
            _canWrite = canWrite;
            _canSeek = canSeek;
            _canRead = canRead;
        }

        public override bool CanRead
        {
            get { return _canRead; }
        }

        public override bool CanSeek
        {
            get { return _canSeek; }
        }

        public override bool CanWrite
        {
            get { return _canWrite; }
        }

        public override long Length
        {
            get
            {
                // Saves the current position, seeks to the end to learn the length, then seeks
                // back, so reading Length leaves Position unchanged.
                long position = Position;
                long length = Seek(0, SeekOrigin.End);
                Seek(position, SeekOrigin.Begin);
                return length;
            }
        }

        public override long Position
        {
            // Seeking zero bytes from the current position returns the position without moving it.
            get { return Seek(0, SeekOrigin.Current); }
            set { Seek(value, SeekOrigin.Begin); }
        }

        public override void Flush()
        {
            // The library's stream stores each write as it comes.
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Reads into a temporary array of count bytes, then copies only the bytes actually
            // read into buffer at offset; at the end of the stream, read is 0 and so is the return
            // value.
            byte[] data = new byte[count];
            uint read;
            _stream.Read(data, Convert.ToUInt32(count), out read);
            Array.Copy(data, 0, buffer, offset, read);
            return (int)read;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            ulong position;
            // SeekOrigin values 0, 1 and 2 (Begin, Current, End) are passed unchanged as the
            // IStream origin, and the new absolute position is returned.
            _stream.Seek(offset, (uint)origin, out position);
            return (long)position;
        }

        public override void SetLength(long value)
        {
            // A negative length makes Convert.ToUInt64 throw OverflowException before the library
            // is called.
            _stream.SetSize(Convert.ToUInt64(value));
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The slice from offset is copied into its own array because the library's Write reads
            // from the start of the array it is given.
            byte[] data = new byte[count];
            Array.Copy(buffer, offset, data, 0, count);
            uint written;
            _stream.Write(data, Convert.ToUInt32(count), out written);
        }
    }
}
