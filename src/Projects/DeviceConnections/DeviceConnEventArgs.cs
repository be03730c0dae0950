/*
 * Carries the data of two device events to handlers: a user verifying at the device and a device
 * error. Both classes set get-only properties once in the constructor and have no setters, so
 * handlers can read the values but not change them. The shared IdDevice, Name and Ip properties
 * tell which device raised the event.
 */
namespace DeviceConnections
{
    using System;

    /// <summary>
    /// A user verified at the device (a movement).
    /// </summary>
    public class DeviceConnVerifyEventArgs : EventArgs
    {
        /// <summary>
        /// Values are stored as given, without checks, so null strings stay null.
        /// </summary>
        public DeviceConnVerifyEventArgs(string idDevice, string name, string ip, int enrollNumber, int verifyMode, DateTime date, int inOutMode,
            string cardNumber, string workCode, int doorNumber, int eventType)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            EnrollNumber = enrollNumber;
            VerifyMode = verifyMode;
            Date = date;
            InOutMode = inOutMode;
            CardNumber = cardNumber;
            WorkCode = workCode;
            DoorNumber = doorNumber;
            EventType = eventType;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public int EnrollNumber { get; }
        public int VerifyMode { get; }
        public DateTime Date { get; }
        public int InOutMode { get; }
        public string CardNumber { get; }
        public string WorkCode { get; }
        public int DoorNumber { get; }
        public int EventType { get; }
    }

    /// <summary>
    /// An error at the device.
    /// </summary>
    public class DeviceConnErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Date is stored as passed, so its kind, local or UTC, is whatever the caller used.
        /// </summary>
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string error)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Date = date;
            Error = error;
        }

        public string IdDevice { get; }
        public string Name { get; }
        public string Ip { get; }
        public DateTime Date { get; }
        public string Error { get; }
    }
}
