/*
 * Every call after Connect runs only once it succeeds, and a failed Connect ends the run with exit
 * code 1. The channel loop runs as many times as GetTransmitterInfo returns. GetStatus is called
 * after each SetXmit, and Tx[0].Status is printed right after that call.
 */
using System;

namespace Example
{
    /// <summary>
    /// Connects to a device (0, or the number given), reads what it is, switches channel 0 on and
    /// off, and disconnects.
    /// </summary>
    public class Program
    {
        public static int Main(string[] args)
        {
            // int.Parse throws on an argument that is not a whole number, so a bad device number
            // ends the program before any connection is tried.
            int device = args.Length > 0 ? int.Parse(args[0]) : 0;
            Tortoise.Tortoise tortoise = new Tortoise.Tortoise();
            if (!tortoise.Connect(device))
            {
                Console.WriteLine("Connect failed: no device " + device);
                return 1;
            }
            tortoise.Initialize();
            Console.WriteLine("Product: " + tortoise.GetProductName());
            Console.WriteLine("Firmware: " + tortoise.FirmwareVersion);
            Console.WriteLine("Serial number: " + tortoise.SerialNumber);
            int transmitters = tortoise.GetTransmitterInfo();
            for (int i = 0; i < transmitters; i++)
            {
                Console.WriteLine("Channel " + i + ": " + tortoise.TxFreqRangeString[i] + ", " + tortoise.TxPowerRangeString[i]);
            }
            tortoise.SetXmitParms(0, 2140000000, 1500, 1);
            tortoise.SetXmit(0, 1);
            tortoise.GetStatus();
            Console.WriteLine("Channel 0 on: " + tortoise.Tx[0].Status.On + ", " + tortoise.Tx[0].Status.Celsius + " °C, " + tortoise.Tx[0].Status.PaAmperes + " A");
            tortoise.SetXmit(0, 0);
            tortoise.GetStatus();
            Console.WriteLine("Channel 0 on: " + tortoise.Tx[0].Status.On);
            tortoise.Disconnect();
            return 0;
        }
    }
}
