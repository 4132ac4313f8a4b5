// Stand-in for FTDI's D2XX USB driver, which cannot be had here: only the members that USB calls.
// It lists two devices. Bytes written to an open device go to its stand-in transmitter
// (stubs/Device.cs), and the replies come back as fast as the line's baud rate carries them.
using System;
using System.Collections.Generic;
using System.Diagnostics;

public static class FTD2XX
{
    public enum FT_STATUS
    {
        FT_OK,
        FT_INVALID_HANDLE,
        FT_DEVICE_NOT_FOUND,
        FT_DEVICE_NOT_OPENED
    }

    public class DeviceListInfoNode
    {
        public string SerialNumber;
        public string Description;
    }

    public const byte FT_STOP_BITS_1 = 0;
    public const byte FT_STOP_BITS_2 = 2;
    public const byte FT_DATA_BITS_8 = 8;
    public const byte FT_PARITY_NONE = 0;
    public const UInt16 FT_FLOW_NONE = 0;

    private class Chip
    {
        public string SerialNumber;
        public Device Device;
        public bool Open;
        public UInt32 BaudRate = 9600;
        // Each byte on its way back, with the tick at which it has crossed the line.
        public Queue<KeyValuePair<long, byte>> Received = new Queue<KeyValuePair<long, byte>>();
        public long LineFreeAt;
    }

    // How long Write takes to return once the device has the bytes, in ms, as on a busy bus; a
    // test sets it so that a reply can arrive before Write returns.
    public static int WriteLatency = 0;

    private static readonly Chip[] Chips =
    {
        new Chip { SerialNumber = "FT7Q3K1A", Device = new Device(0) },
        new Chip { SerialNumber = "FT7Q3K1B", Device = new Device(1) }
    };

    public static FT_STATUS GetDeviceInfoList(out DeviceListInfoNode[] list, ref UInt32 numDevices)
    {
        list = new DeviceListInfoNode[Chips.Length];
        for (int i = 0; i < Chips.Length; i++)
        {
            list[i] = new DeviceListInfoNode { SerialNumber = Chips[i].SerialNumber, Description = "Tortoise Tx" };
        }
        numDevices = (UInt32)list.Length;
        return FT_STATUS.FT_OK;
    }

    public static FT_STATUS Open(UInt32 devnum, ref IntPtr handle)
    {
        if (devnum >= Chips.Length)
            return FT_STATUS.FT_DEVICE_NOT_FOUND;
        lock (Chips[devnum])
        {
            if (Chips[devnum].Open)
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            Chips[devnum].Open = true;
        }
        handle = new IntPtr(devnum + 1);
        return FT_STATUS.FT_OK;
    }

    // Runs action on the open chip behind handle; a handle that is not open fails.
    private static FT_STATUS WithChip(IntPtr handle, Action<Chip> action)
    {
        long index = handle.ToInt64() - 1;
        if (index < 0 || index >= Chips.Length)
            return FT_STATUS.FT_INVALID_HANDLE;
        Chip chip = Chips[index];
        lock (chip)
        {
            if (!chip.Open)
                return FT_STATUS.FT_INVALID_HANDLE;
            action(chip);
        }
        return FT_STATUS.FT_OK;
    }

    public static FT_STATUS Close(IntPtr handle)
    {
        return WithChip(handle, chip => { chip.Open = false; chip.Received.Clear(); });
    }

    public static FT_STATUS SetBaudRate(IntPtr handle, UInt32 baudRate)
    {
        return WithChip(handle, chip => chip.BaudRate = baudRate);
    }

    public static FT_STATUS SetDataCharacteristics(IntPtr handle, byte wordLength, byte stopBits, byte parity)
    {
        return WithChip(handle, chip => { });
    }

    public static FT_STATUS SetFlowControl(IntPtr handle, UInt16 flowControl, byte xon, byte xoff)
    {
        return WithChip(handle, chip => { });
    }

    public static FT_STATUS SetRts(IntPtr handle)
    {
        return WithChip(handle, chip => { });
    }

    public static FT_STATUS ClrRts(IntPtr handle)
    {
        return WithChip(handle, chip => { });
    }

    public static FT_STATUS GetStatus(IntPtr handle, ref UInt32 rxBytes, ref UInt32 eventStatus, ref UInt32 txBytes)
    {
        UInt32 ready = 0;
        FT_STATUS status = WithChip(handle, chip =>
        {
            Queue(chip, 0, chip.Device.Poll());
            long now = Stopwatch.GetTimestamp();
            foreach (KeyValuePair<long, byte> b in chip.Received)
            {
                if (b.Key > now)
                    break;
                ready++;
            }
        });
        rxBytes = ready;
        txBytes = 0;
        return status;
    }

    public static FT_STATUS Read(IntPtr handle, byte[] buffer, UInt32 count, out UInt32 bytesRead)
    {
        UInt32 read = 0;
        FT_STATUS status = WithChip(handle, chip =>
        {
            long now = Stopwatch.GetTimestamp();
            while (read < count && chip.Received.Count > 0 && chip.Received.Peek().Key <= now)
            {
                buffer[read++] = chip.Received.Dequeue().Value;
            }
        });
        bytesRead = read;
        return status;
    }

    public static FT_STATUS Write(IntPtr handle, byte[] buffer, UInt32 length, out UInt32 bytesWritten)
    {
        FT_STATUS status = WithChip(handle, chip => Queue(chip, length, chip.Device.Receive(buffer, (int)length)));
        bytesWritten = status == FT_STATUS.FT_OK ? length : 0;
        System.Threading.Thread.Sleep(WriteLatency);
        return status;
    }

    // The reply follows the bytes that were sent, ten bits a byte at the chip's baud rate.
    private static void Queue(Chip chip, UInt32 sent, byte[] reply)
    {
        long ticksPerByte = Stopwatch.Frequency * 10 / chip.BaudRate;
        long at = Math.Max(Stopwatch.GetTimestamp() + sent * ticksPerByte, chip.LineFreeAt);
        foreach (byte b in reply)
        {
            at += ticksPerByte;
            chip.Received.Enqueue(new KeyValuePair<long, byte>(at, b));
        }
        chip.LineFreeAt = at;
    }
}
