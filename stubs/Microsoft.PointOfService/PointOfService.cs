// Stand-in for POS for .NET (Microsoft.PointOfService), the receipt printer and cash drawer
// library, which can't be had here. It holds only the members that MideRia calls. The printer
// writes what it is given to a text file (UTF-8, escape sequences as given), named by the
// environment variable POS_PRINTER_FILE, default PosPrinter.txt in the current folder; the cash
// drawer writes a line to the same file when it opens.
using System;
using System.IO;
using System.Text;

namespace Microsoft.PointOfService
{
    public enum DeviceType { PosPrinter, CashDrawer }
    public enum ErrorCode { Closed, NotClaimed, Disabled, Illegal, Failure }
    public enum HealthCheckLevel { Internal }
    public enum PrinterStation { Receipt }
    public enum PrinterTransactionControl { Transaction, Normal }
    public enum PrintRotation { Normal, Right90 }
    public enum PowerReporting { None }
    public enum PowerNotification { Disabled, Enabled }

    public class DeviceInfo
    {
        internal DeviceType Type { get; private set; }

        internal DeviceInfo(DeviceType type)
        {
            Type = type;
        }
    }

    public class PosExplorer
    {
        /// <summary>
        /// The logical name is ignored, so any name yields a device here; the real PosExplorer
        /// looks the name up among the configured devices.
        /// </summary>
        public DeviceInfo GetDevice(DeviceType type, string logicalName)
        {
            return new DeviceInfo(type);
        }

        public PosCommon CreateInstance(DeviceInfo device)
        {
            if (device.Type == DeviceType.PosPrinter)
            {
                return new PosPrinter();
            }
            return new CashDrawer();
        }
    }

    public class StatusUpdateEventArgs : EventArgs
    {
        public int Status { get; private set; }

        public StatusUpdateEventArgs(int status)
        {
            Status = status;
        }
    }

    public delegate void StatusUpdateEventHandler(object sender, StatusUpdateEventArgs e);

    public class PosControlException : Exception
    {
        public ErrorCode ErrorCode { get; private set; }
        public int ErrorCodeExtended { get; private set; }

        public PosControlException(string message, ErrorCode errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }
    }

    /// <summary>
    /// What the printer and the drawer share: the device state, kept through Open, Claim,
    /// DeviceEnabled, Release and Close, and the output file.
    /// </summary>
    public abstract class PosCommon
    {
        public const int StatusPowerOnline = 2001;
        public const int StatusPowerOff = 2002;
        public const int StatusPowerOffline = 2003;
        public const int StatusPowerOffOffline = 2004;

        private bool opened;
        private bool claimed;
        private bool enabled;

#pragma warning disable 67 // raised by power reporting, which this stand-in lacks
        public event StatusUpdateEventHandler StatusUpdateEvent;
#pragma warning restore 67

        public PowerReporting CapPowerReporting { get { return PowerReporting.None; } }
        public PowerNotification PowerNotify { get; set; }

        protected static string OutputPath
        {
            get { return Environment.GetEnvironmentVariable("POS_PRINTER_FILE") ?? "PosPrinter.txt"; }
        }

        protected static void Write(string text)
        {
            File.AppendAllText(OutputPath, text, new UTF8Encoding(false));
        }

        public void Open()
        {
            try
            {
                Write("");
            }
            catch (Exception e)
            {
                throw new PosControlException(e.Message, ErrorCode.Failure);
            }
            opened = true;
        }

        /// <summary>
        /// The timeout is ignored and the claim succeeds at once once opened; the real Claim waits
        /// up to the timeout for exclusive access and can fail.
        /// </summary>
        public void Claim(int timeout)
        {
            Require(opened, ErrorCode.Closed);
            claimed = true;
        }

        public bool DeviceEnabled
        {
            get { return enabled; }
            set
            {
                Require(claimed, ErrorCode.NotClaimed);
                enabled = value;
            }
        }

        public void Release()
        {
            Require(claimed, ErrorCode.NotClaimed);
            enabled = false;
            claimed = false;
        }

        public void Close()
        {
            enabled = false;
            claimed = false;
            opened = false;
        }

        /// <summary>
        /// Returns "OK" without testing anything; the real CheckHealth runs the device's check and
        /// returns its result text.
        /// </summary>
        public string CheckHealth(HealthCheckLevel level)
        {
            RequireEnabled();
            return "OK";
        }

        protected void RequireEnabled()
        {
            Require(opened, ErrorCode.Closed);
            Require(claimed, ErrorCode.NotClaimed);
            Require(enabled, ErrorCode.Disabled);
        }

        private static void Require(bool state, ErrorCode errorCode)
        {
            if (!state)
            {
                throw new PosControlException("The device is " + errorCode + ".", errorCode);
            }
        }
    }

    public class PosPrinter : PosCommon
    {
        private StringBuilder held;

        /// <summary>
        /// Fixed at 42 here; in POS for .NET this property can be set to a value from
        /// RecLineCharsList.
        /// </summary>
        public int RecLineChars { get { return 42; } }
        public int[] RecLineCharsList { get { return new[] { 42 }; } }
        public int RecLineWidth { get { return 512; } }
        public int RecLineSpacing { get; set; } = 30;
        public bool RecLetterQuality { get; set; }
        public bool CapRecBitmap { get { return false; } }

        public void SetBitmap(int bitmapNumber, PrinterStation station, string fileName, int width, int alignment)
        {
            throw new PosControlException("Bitmaps are not supported.", ErrorCode.Illegal);
        }

        public void PrintNormal(PrinterStation station, string data)
        {
            RequireEnabled();
            if (held != null)
            {
                held.Append(data);
            }
            else
            {
                Write(data);
            }
        }

        public void TransactionPrint(PrinterStation station, PrinterTransactionControl control)
        {
            RequireEnabled();
            if (control == PrinterTransactionControl.Transaction)
            {
                held = new StringBuilder();
            }
            else if (held != null)
            {
                Write(held.ToString());
                held = null;
            }
        }

        /// <summary>
        /// Only checks the device state; the real call changes the rotation of what is printed
        /// next.
        /// </summary>
        public void RotatePrint(PrinterStation station, PrintRotation rotation)
        {
            RequireEnabled();
        }

        public void ClearOutput()
        {
            held = null;
        }
    }

    public class CashDrawer : PosCommon
    {
        public void OpenDrawer()
        {
            RequireEnabled();
            Write("[CashDrawer] drawer opened\n");
        }
    }
}
