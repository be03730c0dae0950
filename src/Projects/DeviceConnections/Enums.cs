/*
 * Names the error causes and device kinds the connectors work with.
 */
namespace DeviceConnections
{
    public enum LastError
    {
        /// <summary>
        /// No values are assigned, so members count from 0 in order; inserting one renumbers every
        /// later member.
        /// </summary>
        NotMapped,
        Error_Not_Mapped,
        CannotOpen,
        CannotClose,
        CannotAddUser,
        CannotAddTemplate,
        CannotGetUserInfo,
        CannotGetDeviceInfo,
        CannotGetDeviceStatus,
        CannotSetTime,
        CannotReboot,
        CannotBeep,
        CannotPlaySound,
        CannotClearLCD,
        CannotWriteToLCD,
        CannotReadFirmwareVersion,
        CannotReadProductCode,
        ErrorReadingFingerPrint,
        ErrorReadingMovementsInLog,
        ErrorReadingUserInfo,
        LogNotClear,
        SetTWA
    }

    public enum DevicesType
    {
        AnvizT50
    }

    public enum TimeTrackDevicesType
    {
        AnvizT
    }
}
