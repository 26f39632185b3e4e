using System;
using System.IO;
using System.Runtime.InteropServices;

using Types = Microsoft.Samples.Printing.PrinterExtension.Types;

namespace Microsoft.Samples.Printing.PrinterExtension
{
    
    public class PrinterPropertyBag : Types.IPrinterPropertyBag 
    {
        private PrinterExtensionLib.IPrinterPropertyBag _bag;
        private PrintPropertyBagType _type;
        
        public bool GetBool(string propertyName)
        {
            try
            {
                int value = _bag.GetBool(propertyName);
                bool returnVal = true;
                if (value == 0)
                {
                    returnVal = false;
                }
                return returnVal;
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
        public byte[] GetBytes(string propertyName)
        {
            try
            {
                UInt32 length = 0;
                IntPtr pData = Marshal.AllocCoTaskMem(IntPtr.Size);
                _bag.GetBytes(propertyName, out length, pData);
                byte[] rawData = new byte[length];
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
            return new PrinterExtensionLibIStreamAdapter(_bag.GetWriteStream(propertyName), true, true, false);
        }

        public Types.PrinterProperty this[string name]
        {
            get { return new Types.PrinterProperty(this, name); }
        }

        internal PrinterPropertyBag(PrinterExtensionLib.IPrinterPropertyBag bag, PrintPropertyBagType type)
        {
            _bag = bag;
            _type = type;
        }
        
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
            return new PrinterPropertyBag(_queue.GetProperties(), PrintPropertyBagType.QueueProperties);
        }

        internal PrinterQueue(PrinterExtensionLib.PrinterQueue queue)
        {
            _queue = queue;
        }

        private void _queue_OnBidiResponseReceived(string bstrResponse, int hrStatus)
        {
            if (_onBidiResponseReceived != null )
            {
                _onBidiResponseReceived.Invoke(this, new Types.PrinterQueueEventArgs(bstrResponse, hrStatus));
            }
        }

        private event EventHandler<Types.PrinterQueueEventArgs> _onBidiResponseReceived;
    }
}
