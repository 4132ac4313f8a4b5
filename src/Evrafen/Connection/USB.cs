/*
 * Drives a serial link through the FTD2XX driver. Open picks a device by its index in the driver's
 * device list, sets the baud rate, 8-bit no-parity framing with the chosen stop bits and no flow
 * control while RTS is low, and then raises RTS. Read, Write and Close all use the handle that
 * Open stores, so Open must succeed first. BaudRate and StopBits are sent to the device only
 * during Open. Read reports failure as -1 and Write as 65535.
 */
using System;
using System.Linq;

namespace Evrafen.Connection
{
    class USB : IConnection
    {
        /// <summary>
        /// Set by Open and used by every later driver call.
        /// </summary>
        IntPtr ftHandle;
        byte StopBits = 0;
        /// <summary>
        /// Must be assigned before Open, which is the only place it is sent.
        /// </summary>
        public UInt32 BaudRate = 38400;
        public string SerialNumber = "";

        public bool Open(UInt32 devnum)
        {
            // The list is fetched before opening so that the entry at the same index devnum can
            // supply the serial number.
            FTD2XX.DeviceListInfoNode[] list;
            UInt32 numDevices = 0;
            FTD2XX.GetDeviceInfoList(out list, ref numDevices);
            FTD2XX.FT_STATUS ftStatus = FTD2XX.Open(devnum, ref ftHandle);
            if (ftStatus == FTD2XX.FT_STATUS.FT_OK)
            {
                // RTS is held low while the line is configured and raised only after every setting
                // succeeds; any failure closes the handle again and returns false.
                if (!ClrRts())
                { Close(); return false; }
                if (!SetBaudRate(BaudRate))
                { Close(); return false; }
                if (!SetDataParms())
                { Close(); return false; }
                if (!SetFlowControl())	// We will not use flow-control
                { Close(); return false; }
                if (!SetRts())
                { Close(); return false; }
                // Keeps only the first 8 characters of the serial number.
                SerialNumber = list[devnum].SerialNumber.Substring(0, 8);
                return true;
            }
            else
                return false;	// Unable to open device
        }

        private bool SetBaudRate(UInt32 dwBaudRate)
        {
            FTD2XX.FT_STATUS ftStatus = FTD2XX.SetBaudRate(ftHandle, dwBaudRate);
            if (ftStatus == FTD2XX.FT_STATUS.FT_OK)
                return true;
            else
                return false;
        }

        public bool SetStopBits(int bits)
        {
            // Any value other than 1 or 2 leaves the previous setting and returns false.
            // The new value applies only at the next Open, since only SetDataParms sends it.
            switch (bits)
            {
                case 1:
                    StopBits = FTD2XX.FT_STOP_BITS_1;
                    break;
                case 2:
                    StopBits = FTD2XX.FT_STOP_BITS_2;
                    break;
                default:
                    return false;
            }
            return true;
        }

        private bool SetDataParms()
        {
            // Framing is fixed at 8 data bits and no parity. Only the stop bits come from the
            // field.
            FTD2XX.FT_STATUS ftStatus = FTD2XX.SetDataCharacteristics(ftHandle, FTD2XX.FT_DATA_BITS_8, StopBits, FTD2XX.FT_PARITY_NONE);
            if (ftStatus == FTD2XX.FT_STATUS.FT_OK)
                return true;
            else
                return false;
        }

        private bool SetFlowControl()
        {
            FTD2XX.FT_STATUS ftStatus = FTD2XX.SetFlowControl(ftHandle, FTD2XX.FT_FLOW_NONE, 0, 0);
            if (ftStatus == FTD2XX.FT_STATUS.FT_OK)
                return true;
            else
                return false;
        }

        private bool SetRts()
        {
            FTD2XX.FT_STATUS ftStatus = FTD2XX.SetRts(ftHandle);
            if (ftStatus == FTD2XX.FT_STATUS.FT_OK)
                return true;
            else
                return false;
        }

        private bool ClrRts()
        {
            FTD2XX.FT_STATUS ftStatus = FTD2XX.ClrRts(ftHandle);
            if (ftStatus == FTD2XX.FT_STATUS.FT_OK)
                return true;
            else
                return false;
        }

        public void Close()
        {
            // Drops RTS before releasing the handle, matching the low RTS state Open starts from.
            // A failure here is ignored and the handle is closed anyway.
            ClrRts();
            FTD2XX.Close(ftHandle);
        }

        /// <summary>
        /// Index i of the result describes the same device that Open(i) would open.
        /// </summary>
        private string[] GetList()
        {
            UInt32 i;
            string[] list;
            FTD2XX.DeviceListInfoNode[] ftDeviceList;
            UInt32 numDevices = 0;

            FTD2XX.GetDeviceInfoList(out ftDeviceList, ref numDevices);
            list = new string[ftDeviceList.Length];

            for (i = 0; i < ftDeviceList.Length; i++)
            {
                list[i] = ftDeviceList[i].Description;
            }
            return list;
        }

        public int Read(ref byte[] buffer, UInt32 maxlen)
        {
            FTD2XX.FT_STATUS ftStatus;
            UInt32 rxBytes = 0;
            UInt32 txBytes = 0;
            UInt32 eventStatus = 0;
            UInt32 bytesRead = 0;
            // Replaces the caller's array on every call, so its length is always maxlen even when
            // fewer bytes arrive.
            buffer = new byte[maxlen];

            // Checks the receive queue first so Read never waits for data. For example, with 10
            // bytes queued and maxlen 4, it reads 4 and leaves 6 for the next call. An empty queue
            // returns -1, not 0.
            FTD2XX.GetStatus(ftHandle, ref rxBytes, ref eventStatus, ref txBytes);
            if (rxBytes > 0)
            {
                ftStatus = FTD2XX.Read(ftHandle, buffer, Math.Min(rxBytes, maxlen), out bytesRead);
                if (ftStatus == FTD2XX.FT_STATUS.FT_OK)
                    return (int)bytesRead;
            }
            return -1;
        }

        public int Write(byte[] buffer, UInt32 length)
        {
            UInt32 bytesWritten = 0;
            FTD2XX.FT_STATUS ftStatus = FTD2XX.Write(ftHandle, buffer, length, out bytesWritten);
            if (ftStatus == FTD2XX.FT_STATUS.FT_OK)
                return (int)bytesWritten;
            else
                return UInt16.MaxValue;
        }
    }
}
