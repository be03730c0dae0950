/*
 * Adapts an Anviz T50 terminal, reached through AnvizT50Wrapper, to the DeviceConnection contract
 * used by the rest of the program. The constructor builds the wrapper from the machine number and
 * subscribes to its movement and error events, which are relayed as UserVerify and
 * ErrorConnectingDevice notifications. Connection, log, user and template methods call the wrapper
 * inside try blocks. A failure there, including a deliberate throw when the wrapper answers false,
 * sets _lastError and _lastErrorString and raises ErrorConnectingDevice before a fallback value is
 * returned. User reads pass wrapper data through BuildUserInfoTable and then
 * FillFingerPrintsDtUsersInfo, while many other overrides report success or Error_Not_Mapped
 * without contacting the device.
 */
namespace AnvizT50Connector
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Threading;
    using AccessUtils;
    using AnvizT50SDKWrapper;
    using DeviceConnections;

    /// <summary>
    /// The class keeps one wrapper instance for its whole life, and every device call below goes
    /// through it. The inherited fields _idDevice, _name, _ip, _lastError, _lastErrorString and
    /// _connected carry identity and status between calls.
    /// </summary>
    public class AnvizT50Connector : DeviceConnection
    {
        /// <summary>
        /// The single channel to the terminal; it is created and wired to event handlers in the
        /// constructor, so the handlers fire for whichever connection this wrapper later opens.
        /// </summary>
        private AnvizT50Wrapper _anvizDevice;

        /// <summary>
        /// Every argument is passed unchanged to DeviceConnection; only machineNumber is also used
        /// here, as the wrapper's identifier.
        /// </summary>
        public AnvizT50Connector(
            string idDevice,
            string name,
            string location,
            int password,
            string ip,
            string serverIP,
            int comPort,
            int machineNumber,
            int timerBufferInterval,
            int anvizMode,
            bool timeDevice,
            bool accessDevice,
            bool deleteMovimentsAfterImport,
            bool isIntegrated,
            bool needCardConversion,
            bool needSentTwoCards,
            int numberToAddTwoCards,
            bool useGroups,
            int addHoursInDaylightSavings,
            int deviceTimeZone,
            int valueAddInSummerTime,
            bool timeAndAccessMovementDefinedInDevice,
            bool exclusiveTaskDevice,
            int secondsToIgnoreMovementsFromIntegrationDevice,
            bool realTimeMovs)
            : base(idDevice, name, location, password, ip, serverIP, comPort, machineNumber, timerBufferInterval, anvizMode, timeDevice, accessDevice, deleteMovimentsAfterImport,
                isIntegrated, needCardConversion, needSentTwoCards, numberToAddTwoCards, useGroups, addHoursInDaylightSavings, deviceTimeZone, valueAddInSummerTime,
                timeAndAccessMovementDefinedInDevice, exclusiveTaskDevice, secondsToIgnoreMovementsFromIntegrationDevice, realTimeMovs)
        {
            // The two type tags are set after the base constructor has run, so they replace
            // whatever the base assigned.
            _deviceType = DevicesType.AnvizT50;
            _timeTrackDeviceType = TimeTrackDevicesType.AnvizT;
            // The machine number is handed to the wrapper as text, so 3 becomes "3".
            this._anvizDevice = new AnvizT50Wrapper(machineNumber.ToString());
            // Events are attached right after the wrapper exists, so any movement or error
            // notification raised from then on reaches this connector.
            this.RegisterAnvizEvents();
            // A fresh, empty table is created for each connector; nothing in this class adds to
            // it.
            _kspIdDevRelations = new Hashtable();
        }

        #region Events

        /// <summary>
        /// Relays a movement pushed by the wrapper as a UserVerify event. DeviceID and status are
        /// not forwarded; the device identity comes from this connector's own fields instead.
        /// </summary>
        private void _anvizDevice_OnNewMoviment(object sender, string DeviceID, string enrollNumber, string status, DateTime movementDate)
        {
            // enrollNumber arrives as text and must parse as an integer, so "1024" becomes 1024,
            // while Convert.ToInt32 throws FormatException for text such as "A12". The remaining
            // arguments are fixed values, passed the same way for every movement.
            UserVerify(this, new DeviceConnVerifyEventArgs(_idDevice, _name, _ip, Convert.ToInt32(enrollNumber), 0, movementDate, 0, "-1", "-1", -1, -1));
        }

        /// <summary>
        /// Turns a wrapper error into the same ErrorConnectingDevice notification the overrides
        /// raise, so listeners see device-side and call-side failures in one form. The exception
        /// object itself is dropped and only the message text travels on.
        /// </summary>
        private void _anvizDevice_OnError(object sender, string error, Exception occurredException)
        {
            // NotMapped marks the error as coming from the wrapper rather than from a known
            // operation. _lastErrorString keeps the wrapper's own message instead of a text looked
            // up from the error code.
            _lastError = LastError.NotMapped;
            _lastErrorString = error;
            this.ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
        }

        #region Helpers
        /// <summary>
        /// Uses method-group delegates, so UnregisterAnvizEvents can remove exactly these handlers
        /// with -=.
        /// </summary>
        private void RegisterAnvizEvents()
        {
            this._anvizDevice.OnNewMoviment += this._anvizDevice_OnNewMoviment;
            this._anvizDevice.OnError += this._anvizDevice_OnError;
        }

        /// <summary>
        /// Removal matches by target and method, so this undoes RegisterAnvizEvents; calling it
        /// twice, or before registering, leaves the events unchanged.
        /// </summary>
        private void UnregisterAnvizEvents()
        {
            this._anvizDevice.OnNewMoviment -= this._anvizDevice_OnNewMoviment;
            this._anvizDevice.OnError -= this._anvizDevice_OnError;
        }
        #endregion

        #endregion
   
        #region Helper

        /// <summary>
        /// Adds each user's first-finger template to the user table in place and returns that same
        /// instance; a null table comes straight back as null.
        /// </summary>
        private DataTable FillFingerPrintsDtUsersInfo(DataTable userInfoTable)
        {
            if(userInfoTable == null)
                return userInfoTable;

            // Every row must have a dwEnrollNumber value convertible to int and a fingers column
            // that can hold a DataTable.
            foreach(DataRow row in userInfoTable.Rows)
            {
                // A new finger table is built for each user, so rows never share template data.
                DataTable fingerTable = AccessUtils.GenerateFingerTable();            
                // Convert.ToInt32 accepts an int or a numeric string. A DBNull or non-numeric
                // value throws, and when the call comes from GetAllUserInfo that ends in
                // ErrorReadingUserInfo.
                int userId = Convert.ToInt32(row["dwEnrollNumber"]);

                // Only finger F0 is read; a user's F1 template is never fetched here.
                byte[] template = _anvizDevice.GetTemplateFinger(userId, AnvizT50Wrapper.Finger.F0);                
                // The row holds 0, an empty string, 0 and the raw template bytes, in the column
                // order produced by GenerateFingerTable.
                fingerTable.Rows.Add(0, String.Empty, 0, template);

                // A copy is stored so the temporary table can be disposed on the next line without
                // touching what the row holds.
                row["fingers"] = fingerTable.Copy();
                // The temporary table is released once its copy sits in the row.
                fingerTable.Dispose();
                // Waits three seconds after each user's template read, so the whole fill takes at
                // least 3 s per user. For example, 20 users take 60 s or more, and the calling
                // thread is blocked the whole time.
                Thread.Sleep(3000);
            }
        
            return userInfoTable;
        }

        /// <summary>
        /// Maps the wrapper's raw user rows (StaffID, name, password, accessPerm) onto the shared
        /// user-information layout; a null input yields an empty table that still has the right
        /// columns.
        /// </summary>
        private DataTable BuildUserInfoTable(DataTable auxUserInfo)
        {
            // The table is built fresh on each call, so the caller owns the result.
            DataTable userInfo = AccessUtils.GenerateUserInformationTable();
            // Returning the empty generated table keeps the column layout that
            // FillFingerPrintsDtUsersInfo and callers expect.
            if(auxUserInfo == null)
                return userInfo;

            foreach(DataRow row in auxUserInfo.Rows)
            {
                // StaffID must convert to an int. Name and password are taken as their ToString
                // text, so a DBNull becomes an empty string.
                int id = Convert.ToInt32(row["StaffID"]);
                string name = row["name"].ToString();
                string password = row["password"].ToString();
                // accessPerm is read as text and converted by the wrapper's GetBoolean; the result
                // fills both boolean columns of the new row.
                bool hasAccess = AnvizT50Wrapper.GetBoolean(row["accessPerm"].ToString());

                // Each user starts with an empty finger table, which FillFingerPrintsDtUsersInfo
                // may fill later, plus two empty tables in the last columns. The numeric slots are
                // fixed at 0.
                userInfo.Rows.Add(id, name, password, 0, hasAccess, string.Empty, AccessUtils.GenerateFingerTable(), hasAccess, 0, new DataTable(), new DataTable());                
            }

            // The input table is disposed here, so callers must pass a table they own;
            // GetAllUserInfo passes a Copy of the wrapper's table for that reason.
            auxUserInfo.Dispose();
            return userInfo;
        }
        #endregion

        #region Connections

        /// <summary>
        /// Connect to device by IP
        /// </summary>
        /// <returns></returns>
        public override bool ConnectEthernet()
        {
            // On success the connected flag is set before ConnectedDevice fires, so handlers
            // already see the connector as connected.
            try
            {
                if (_anvizDevice.ConnectNetwork(_ip))
                {
                    _connected = true;
                    // ConnectedDevice receives this connector and its id, and it fires only when
                    // the wrapper answers true.
                    ConnectedDevice(this, _idDevice);
                }
                else
                {
                    _connected = false;
                    // A false answer from the wrapper is turned into an exception so it takes the
                    // same reporting path as an exception thrown by the wrapper.
                    throw new Exception();
                }

                return _connected;
            }
            catch (Exception)
            {
                // Whether the wrapper answered false or threw, the outcome is CannotOpen, the
                // error event and false. _connected is set to false only when the wrapper answered
                // false.
                _lastError = LastError.CannotOpen;
                // The message is derived from _lastError by the inherited GetStringFromLastError,
                // so _lastError must be set first; the same two steps come before each error event
                // raised by the overrides.
                _lastErrorString = GetStringFromLastError();
                // Listeners receive the device id, name, address, the local time of the failure
                // and the message; the returned bool is the caller's only other sign of failure.
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Connect to device by COM port
        /// </summary>
        /// <returns></returns>
        public override bool ConnectCOM()
        {
            // Returns true without contacting the device. Unlike ConnectEthernet, it leaves
            // _connected unchanged and raises no ConnectedDevice event.
            try
            {
                return true;
            }
            catch (Exception)
            {
                _lastError = LastError.CannotOpen;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Disconnect devie from application
        /// </summary>
        /// <returns></returns>
        public override bool Disconnect()
        {
            // Mirrors ConnectEthernet: a successful network disconnect clears the flag and raises
            // DisconnectedDevice.
            try
            {
                if (_anvizDevice.DisconnectNetwork())
                {
                    _connected = false;
                    DisconnectedDevice(this, _idDevice);
                }
                else
                {
                    // When the wrapper refuses to disconnect, the connector still counts as
                    // connected and the failure is reported as CannotClose.
                    _connected = true;
                    throw new Exception();
                }

                return true;
            }
            catch (Exception)
            {
                // CannotClose covers both a refused disconnect and an exception from the wrapper.
                _lastError = LastError.CannotClose;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        #endregion

        #region Device Operations

        /// <summary>
        /// Clear movements.
        /// </summary>
        /// <returns></returns>
        public override bool ClearLog(bool byPeriod, DateTime startDate, DateTime endDate)
        {
           // Only erasing the whole log is available. A request by period goes straight to
           // LogNotClear and returns false, and startDate and endDate are not used.
           try
            {
                if (byPeriod)
                    throw new Exception();

                // The wrapper's own boolean is returned as it is; a false here raises no error
                // event, only an exception does.
                return _anvizDevice.EraseAllRecords();
            }
            catch
            {
                // Reached both for a request by period and for an exception from EraseAllRecords.
                _lastError = LastError.LogNotClear;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
       
        /// <summary>
        /// Clear device data (users, fingerprints)
        /// </summary>
        /// <returns></returns>
        public override bool ClearAllData()
        {
            // Returns true without erasing anything on the device.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Set device time
        /// </summary>
        /// <param name="timeZoneGMT"></param>
        /// <returns></returns>
        public override bool SetDeviceTime(int timeZoneGMT)
        {        
            // Returns true without sending a time and without using timeZoneGMT.
            try
            {                
                return true;
            }
            catch
            {
                _lastError = LastError.CannotSetTime;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Set enroll data (Template)
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="dwBackupNumber"></param>
        /// <param name="dwMachinePrivilege"></param>
        /// <param name="dwEnrollData"></param>
        /// <param name="dwPassword"></param>
        /// <returns></returns>        
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword)
        {
            // Passes a null template, so PerformSetEnrollData decodes dwEnrollData from Base64.
            return PerformSetEnrollData(dwEnrollNumber, dwBackupNumber, dwMachinePrivilege, dwEnrollData, dwPassword, null);
        }

        /// <summary>
        /// Set Template Fingeprint data
        /// </summary>
        /// <param name="dwEnrollNumber"></param>        
        /// <param name="dwBackupNumber"></param>
        /// <param name="dwMachinePrivilege"></param>
        /// <param name="dwEnrollData"></param>
        /// <param name="dwPassword"></param>
        /// <param name="templateBytes"></param>
        /// <returns></returns>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            // A non-null templateBytes takes precedence over dwEnrollData, which is then never
            // decoded.
            return PerformSetEnrollData(dwEnrollNumber, dwBackupNumber, dwMachinePrivilege, dwEnrollData, dwPassword, templateBytes);
        }

        /// <summary>
        /// Writes one fingerprint template for a user; dwMachinePrivilege and dwPassword are
        /// accepted but not sent to the device.
        /// </summary>
        private bool PerformSetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes)
        {
            try
            {
                // Backup number 0 selects finger F0, and any other value, such as 1, 5 or -1,
                // selects F1, so only two template slots can be reached.
                AnvizT50Wrapper.Finger fingerOrder = AnvizT50Wrapper.Finger.F0;
                if (dwBackupNumber == 0)
                    fingerOrder = AnvizT50Wrapper.Finger.F0;
                else
                    fingerOrder = AnvizT50Wrapper.Finger.F1;

                // When templateBytes is null, the Base64 text is decoded. Malformed text throws
                // FormatException and null text throws ArgumentNullException; both end as
                // CannotAddTemplate with false.
                return _anvizDevice.SetTemplateFinger(dwEnrollNumber, fingerOrder, templateBytes ?? Convert.FromBase64String(dwEnrollData));
            }
            catch
            {
                // Decoding errors and wrapper exceptions alike are reported here under one code.
                _lastError = LastError.CannotAddTemplate;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        

        /// <summary>
        /// Set Face Template
        /// </summary>
        /// <param name="machineNumber"></param>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="faceIndex"></param>
        /// <param name="strFaceData"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public override bool SetFace(int machineNumber, int dwEnrollNumber, int faceIndex, string strFaceData, int length)
        {
            // Face templates are not handled: the call records Error_Not_Mapped, raises the error
            // event and returns false.
            try
            {
                throw new Exception();
            }
            catch 
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Set user info
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="privilege"></param>
        /// <param name="enabled"></param>
        /// <param name="RFIDCardnumber"></param>
        /// <returns></returns>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, string startTime, string endTime)
        {
            // This overload always grants card access; startTime and endTime are not used.
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber,  true);        
        }

        /// <summary>
        /// Set user info
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="privilege"></param>
        /// <param name="enabled"></param>
        /// <param name="RFIDCardnumber"></param>
        /// <returns></returns>
        public override bool SetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess, string group, string startTime, string endTime)
        {
            // Here the caller's hasAccess chooses the access type; group, startTime and endTime
            // are not used.
            return PerformSetUserInfo(dwEnrollNumber, name, password, privilege, enabled, RFIDCardnumber, hasAccess);
        }

        /// <summary>
        /// Sends the name, password and access type to the device under the enroll number as text;
        /// privilege, enabled and RFIDCardnumber take no part in the call.
        /// </summary>
        private bool PerformSetUserInfo(int dwEnrollNumber, string name, string password, int privilege, bool enabled, string RFIDCardnumber, bool hasAccess)
        {
            // hasAccess true maps to card access and false maps to none, so the initial value is
            // always replaced.
            AnvizT50Wrapper.AccessTypes accessType = AnvizT50Wrapper.AccessTypes.card;
            if (hasAccess)
                accessType = AnvizT50Wrapper.AccessTypes.card;
            else
                accessType = AnvizT50Wrapper.AccessTypes.none;

            // Names longer than ten characters are cut to their first ten, so "Maintenance" (11
            // characters) becomes "Maintenanc".
            if (name.Length > 10)
                name = name.Substring(0, 10);

            try
            {
                // The Wiegand output is fixed to HID35B for every user, and a false answer is
                // thrown so it is reported as CannotAddUser.
                if (_anvizDevice.AddModifyUserInfo(dwEnrollNumber.ToString(), name, password, accessType,                                                     
                                                     AnvizT50Wrapper.WiegandTypes.HID35B))
                {
                    return true;
                }
                else
                    throw new Exception();
            }
            catch (Exception) 
            {
                // Both a false answer and an exception from AddModifyUserInfo end here.
                _lastError = LastError.CannotAddUser;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }
        
        /// <summary>
        /// Get user info
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <returns></returns>
        public override DataTable GetUserInfo(int dwEnrollNumber)
        {
            // Returns an empty user-information table with the standard columns; dwEnrollNumber is
            // not looked up.
            try
            {
                DataTable table = AccessUtils.GenerateUserInformationTable();
                return table;
            }
            catch
            {
                _lastError = LastError.CannotGetUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Get all user info
        /// </summary>
        /// <returns></returns>
        public override DataTable GetAllUserInfo()
        {
            try
            {
                // The wrapper's table is copied because BuildUserInfoTable disposes its input. A
                // null from the wrapper makes Copy throw, which ends in ErrorReadingUserInfo and
                // null.
                DataTable userInfo = BuildUserInfoTable(_anvizDevice.GetAllUserInfo().Copy());
                // This overload always reads fingerprints, so it pays the three-second wait for
                // each user.
                userInfo = FillFingerPrintsDtUsersInfo(userInfo);

                return userInfo;
            }
            catch(Exception)
            {
                // Reached when the wrapper throws or returns null, or when a row lacks an expected
                // column or holds a value that will not convert; the caller then gets null, not an
                // empty table.
                _lastError = LastError.ErrorReadingUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Get all user info
        /// </summary>
        /// <returns></returns>
        public override DataTable GetAllUserInfo(bool getFingerPrints, bool getFaces, bool getPalm)
        {
            try
            {
                // Takes the same path as the parameterless overload, but fetches fingerprints only
                // on request; getFaces and getPalm have no effect.
                DataTable userInfo = BuildUserInfoTable(_anvizDevice.GetAllUserInfo().Copy());
                // Skipping fingerprints avoids the three-second pause per user, and the finger
                // tables stay empty.
                if (getFingerPrints)
                    userInfo = FillFingerPrintsDtUsersInfo(userInfo);

                return userInfo;
            }
            catch (Exception)
            {
                _lastError = LastError.ErrorReadingUserInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Get device info
        /// </summary>
        /// <param name="dwInfo"></param>
        /// <returns></returns>
        public override int GetDeviceInfo(int dwInfo)
        {
            try
            {
                // Returns -1 whatever dwInfo asks for.
                int info = -1;
                return info;
            }
            catch
            {
                _lastError = LastError.CannotGetDeviceInfo;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return -1;
            }
        }

        /// <summary>
        /// Get general log data
        /// </summary>
        /// <param name="byPeriod"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public override DataTable GetGeneralLogData(bool byPeriod, DateTime startDate, DateTime endDate)
        {
            try
            {
                // Reads the device's full record set. A null or column-less table is replaced by
                // an empty generated log table, so callers always get a usable schema.
                DataTable movements = _anvizDevice.GetAllRecords();
                // Checking Columns.Count also covers a non-null table with no schema, which would
                // otherwise fail the dateTime lookup below.
                if (movements == null || movements.Columns.Count == 0)
                    return AccessUtils.GenerateGeneralLogTable();

                // Select returns an array snapshot of the rows, which allows rows to be removed
                // from the table inside the loop. Both bounds are inclusive: with startDate 08:00
                // and endDate 18:00 on one day, a record at 18:00 is kept and one at 18:01 is
                // removed. Each dateTime value must be a DateTime, or the cast throws and the read
                // ends as an empty table.
                if (byPeriod)
                    foreach (DataRow movement in movements.Select())
                        if ((DateTime)movement["dateTime"] < startDate || (DateTime)movement["dateTime"] > endDate)
                            movements.Rows.Remove(movement);

                // Without byPeriod, every record read is returned whatever its date.
                return movements;
            }
            catch(Exception)
            {
                // Any exception marks the log as unreadable and returns an empty generated table,
                // so this method never returns null.
                _lastError = LastError.ErrorReadingMovementsInLog;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return AccessUtils.GenerateGeneralLogTable();
            }
        }

        /// <summary>
        /// Start listening for new movements
        /// </summary>
        /// <returns></returns>
        public override bool StartRealTimeReads()
        {
            // Returns true without starting anything. Movements pushed by the wrapper arrive
            // through the OnNewMoviment handler registered in the constructor, independently of
            // this call.
            return true;
        }

        /// <summary>
        /// Stop listening for new movements
        /// </summary>
        /// <returns></returns>
        public override bool StopRealTimeReads()
        {
            // Returns true and leaves the OnNewMoviment subscription in place.
            return true;
        }

        /// <summary>
        /// Set Access Time Periods
        /// </summary>
        /// <param name="startTime1"></param>
        /// <param name="stopTime1"></param>
        /// <param name="startTime2"></param>
        /// <param name="stopTime2"></param>
        /// <param name="startTime3"></param>
        /// <param name="stopTime3"></param>
        /// <returns></returns>
        public override bool SetAccessPeriodOfTime(DateTime startTime1, DateTime stopTime1, DateTime startTime2, DateTime stopTime2, DateTime startTime3, DateTime stopTime3)
        {
            try
            {
                // Each boundary is converted with the inherited ConvertTimeToString, and the six
                // strings are passed on in the order start1, stop1, start2, stop2, start3, stop3.
                string start1 = ConvertTimeToString(startTime1);
                string stop1 = ConvertTimeToString(stopTime1);
                string start2 = ConvertTimeToString(startTime2);
                string stop2 = ConvertTimeToString(stopTime2);
                string start3 = ConvertTimeToString(startTime3);
                string stop3 = ConvertTimeToString(stopTime3);

                // The wrapper's boolean is returned as it is; only an exception leads to SetTWA
                // and the error event.
                return _anvizDevice.SetAccessPeriodOfTime(start1, stop1, start2, stop2, start3, stop3);
            }
            catch
            {
                _lastError = LastError.SetTWA;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Set time zone at user table for mode 3.
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="timeZoneIds"></param>
        /// <returns></returns>
        public override bool SetUserTZ(int enrollNumber, ArrayList timeZoneIds)
        {
            // Per-user time zones are not handled: Error_Not_Mapped is recorded and raised as an
            // error event.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }   
        }

        /// <summary>
        /// Enable/Disable user
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="enable"></param>
        /// <returns></returns>
        public override bool EnableUser(int enrollNumber, bool enable)
        {
            // Enabling or disabling a single user is not handled; the call records
            // Error_Not_Mapped and raises the error event.
            try
            {
                throw new Exception();                             
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }  
        }

        /// <summary>
        /// Set extended data at user.
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="idGroup"></param>
        /// <param name="userGroup"></param>
        /// <returns></returns>
        public override bool SetUserGroup(int enrollNumber, string idGroup, int userGroup)
        {
            // Groups are not handled; idGroup and userGroup are not used, and Error_Not_Mapped is
            // raised.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }  
        }

        /// <summary>
        /// Set time zone at groups table.
        /// </summary>
        /// <param name="groupId"></param>
        /// <param name="timeZoneIds"></param>
        /// <returns></returns>
        public override bool SetGroupTZ(int groupId, ArrayList timeZoneIds)
        {
            // Group time zones are not handled and follow the same Error_Not_Mapped path.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }  
        }

        /// <summary>
        /// Set time zone at TZ.
        /// </summary>
        /// <param name="timeZoneNumber"></param>
        /// <param name="weekTimeZone"></param>
        /// <returns></returns>
        public override bool SetTZInfo(int timeZoneNumber, Hashtable weekTimeZone)
        {
            // Weekly time-zone tables are not handled; weekTimeZone is never read.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }  
        }

        /// <summary>
        /// Get records from last read until now. Last read can be the device or buffer on database.
        /// </summary>
        /// <returns></returns>
        public override DataTable GetNewRecords()
        {
            // Asks the wrapper for new records. Unlike GetGeneralLogData, no date filter is
            // applied.
            try
            {
                DataTable movements = _anvizDevice.GetNewRecords();
                // Uses the same empty-table fallback as GetGeneralLogData, so a null or
                // column-less reply still yields the standard log columns.
                if (movements == null || movements.Columns.Count == 0)
                    return AccessUtils.GenerateGeneralLogTable();

                return movements;
            }
            catch
            {
                // Exceptions here also end with an empty generated table rather than null.
                _lastError = LastError.ErrorReadingMovementsInLog;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return AccessUtils.GenerateGeneralLogTable();
            }
        }

        /// <summary>
        /// Read fingerprint.
        /// </summary>
        /// <returns></returns>
        public override string ReadFingerPrint()
        {
            // Fingerprint capture is not handled; the error is recorded under CannotOpen and an
            // empty string is returned.
            try
            {
                throw new Exception();                
            }
            catch
            {
                _lastError = LastError.CannotOpen;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return String.Empty;
            }
        }

        /// <summary>
        /// Works like ReadFingerPrint but returns a DataTable with no columns rather than a
        /// generated schema.
        /// </summary>
        public override DataTable ReadFingerPrintZKUSBv10()
        {
            try
            {
                throw new Exception();                
            }
            catch
            {
                _lastError = LastError.CannotOpen;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return new DataTable();
            }
        }

        /// <summary>
        /// Activate door relay.
        /// </summary>
        /// <param name="idDevice"></param>
        /// <param name="doorNumber"></param>
        /// <param name="activate"></param>
        /// <returns></returns>
        public override bool SwitchRelay(string idDevice, int doorNumber, bool activate)
        {
            // Returns true without switching a relay; idDevice, doorNumber and activate are not
            // used.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Initialize device wrapper.
        /// </summary>
        /// <returns></returns>
        public override bool InitSDK()
        {
            // No SDK setup is done; the call reports Error_Not_Mapped and returns false.
            try
            {
                throw new Exception();                
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Restart application
        /// </summary>
        /// <returns></returns>
        public override bool Restart()
        {
            // No restart is sent to the device; CannotReboot is recorded and false is returned.
            try
            {
                throw new Exception();                
            }
            catch
            {
                _lastError = LastError.CannotReboot;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Unlock door - abrir a porta.
        /// </summary>
        /// <returns></returns>
        public override bool UnlockDoor(int delay, int doorNumber)
        {
            // Returns true without opening a door.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CannotReboot;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Delete enroll data - remover os dados do utilizador (Rosto, impressao digital, password)
        /// </summary>
        /// <param name="dwEnrollnumber"></param>
        /// <param name="dwBackupNumber"></param>
        /// <returns></returns>
        public override bool DeleteEnrollData(int dwEnrollnumber, int dwBackupNumber)
        {
            // Removes the whole user record by its enroll number as text; dwBackupNumber does not
            // narrow the deletion to one finger.
            try
            {
                return _anvizDevice.DeleteUser(dwEnrollnumber.ToString());
            }
            catch 
            {
                _lastError = LastError.CannotReboot;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Get user dataset (template impressao digital)
        /// </summary>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="dwEMachineNumber"></param>
        /// <param name="dwBackupNumber"></param>
        /// <returns></returns>
        public override DataTable GetEnrollDataStr(int dwEnrollNumber, int dwEMachineNumber, int dwBackupNumber)
        {
            // Returns null from the try body, so callers get null on this path as well as on the
            // error path.
            try
            {
                return null;
            }
            catch 
            {                
                _lastError = LastError.ErrorReadingFingerPrint;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Remover administradores
        /// </summary>        
        /// <returns></returns>
        public override bool ClearAdministrators()
        {
            // Removing administrators is not handled; Error_Not_Mapped is raised and false is
            // returned.
            try
            {
                throw new Exception();             
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Actualizar os dados do device.
        /// </summary>
        /// <returns></returns>
        public override bool RefreshData()
        {
            // Unlike the other calls the device does not handle, this one returns false without
            // setting _lastError or raising the error event.
            try
            {
                throw new Exception(); 
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing with index or cardNumber, because the try block is empty.
        /// </summary>
        public override void SetCardNumber(int index, uint cardNumber)
        {
            try
            {

            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
            }
        }

        /// <summary>
        /// Release movements buffered.
        /// </summary>
        /// <returns></returns>
        public override bool ReleaseMovimentsOnBuffer()
        {
            // Returns true; no buffered movements are released here.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Remove key from hash table.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public override bool RemoveIDFromHashTable(string key)
        {
            // Does not touch _kspIdDevRelations; key is not used and Error_Not_Mapped is raised.
            try
            {                
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Cancel or start device operation.
        /// </summary>
        /// <returns></returns>
        public override bool StartIdentifyMode()
        {
            // Identify mode is not handled; the call returns false with Error_Not_Mapped.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Cancel or start device operation.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="fingerID"></param>
        /// <returns></returns>
        public override bool StartEnroll(int userId, int fingerID)
        {
            // No enrollment is started on the device; userId and fingerID are not used.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Enable or disable device.
        /// </summary>
        /// <param name="enable"></param>
        /// <returns></returns>
        public override bool EnableDevice(bool enable)
        {
            // Returns true; the device is neither enabled nor disabled.
            try
            { 
                return true;
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Cancel device operation.
        /// </summary>
        /// <returns></returns>
        public override bool CancelOperation()
        {
            // Returns true; no operation is cancelled.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Get firmware version.
        /// </summary>
        /// <returns></returns>
        public override string FirmwareVersion()
        {
            // The firmware version is not read; CannotReadFirmwareVersion is recorded and an empty
            // string is returned.
            try
            {
                throw new Exception(); 
            }
            catch
            {
                _lastError = LastError.CannotReadFirmwareVersion;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return String.Empty;
            }
        }

        /// <summary>
        /// Get product code.
        /// </summary>
        /// <returns></returns>
        public override string ProductCode()
        {
            // The product code is not read; CannotReadProductCode is recorded and an empty string
            // is returned.
            try
            {
                throw new Exception(); 
            }
            catch
            {
                _lastError = LastError.CannotReadProductCode;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return String.Empty;
            }
        }

        /// <summary>
        /// Write beep.
        /// </summary>
        /// <param name="delayMS"></param>
        /// <returns></returns>
        public override bool Beep(int delayMS)
        {
            // No beep is sent; CannotBeep is recorded and false is returned.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotBeep;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Play sound.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override bool PlaySound(int index)
        {
            // Returns true without playing sound index.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CannotPlaySound;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Clear text on device LCD.
        /// </summary>
        /// <returns></returns>
        public override bool ClearLCD()
        {
            // Returns true; no LCD command is sent.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CannotClearLCD;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Write text on device LCD.
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        public override bool WriteToLCD(int row, int col, string text)
        {
            // Returns true; row, col and text are not sent.
            try
            {
                return true;
            }
            catch
            {
                _lastError = LastError.CannotWriteToLCD;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Get device status.
        /// </summary>
        /// <param name="dwInfo"></param>
        /// <returns></returns>
        public override int GetDeviceStatus(int dwInfo)
        {
            // Declared outside the try so the catch can return it; each call ends in the catch
            // with CannotGetDeviceStatus and -1.
            int info = -1;
            try
            {                
                throw new Exception(); 
            }
            catch
            {
                _lastError = LastError.CannotGetDeviceStatus;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return info;
            }
        }

        /// <summary>
        /// Set complete user info.
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="enabled"></param>
        /// <param name="privilege"></param>
        /// <param name="RFIDCardnumber"></param>
        /// <param name="numberOfFingers"></param>
        /// <param name="templates"></param>
        /// <param name="rfidCustomID"></param>
        /// <returns></returns>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, byte[] faceTemplates)
        {
            // Uploading a complete user is not handled here; templates and faceTemplates are not
            // used, and Error_Not_Mapped is raised.
            try
            {
                throw new Exception(); 
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }  
        }

        /// <summary>
        /// Set complete user info.
        /// </summary>
        /// <param name="enrollNumber"></param>
        /// <param name="name"></param>
        /// <param name="password"></param>
        /// <param name="enabled"></param>
        /// <param name="privilege"></param>
        /// <param name="RFIDCardnumber"></param>
        /// <param name="numberOfFingers"></param>
        /// <param name="templates"></param>
        /// <param name="rfidCustomID"></param>
        /// <param name="scheduleGroup"></param>
        /// <returns></returns>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, uint RFIDCardnumber, int numberOfFingers, byte[] templates, int rfidCustomID, int scheduleGroup, byte[] faceTemplates)
        {
            // Behaves like the other overload, and scheduleGroup is not used either.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Returns true without using the user data or dtFaces and without raising an error, unlike
        /// the two overloads above.
        /// </summary>
        public override bool SetCompleteUserInfo(int enrollNumber, string name, int password, bool enabled, int privilege, string RFIDCardnumber, int numberOfFingers, byte[] templates, int cardCustomID, int scheduleGroup, DataTable dtFaces)
        {
            return true;
        }

        /// <summary>
        /// Restart Application
        /// </summary>
        /// <param name="idDevice"></param>
        /// <returns></returns>
        public override bool Restart(string idDevice)
        {
            // No restart by device id is sent; Error_Not_Mapped is raised.
            try
            {
                throw new Exception(); 
            }
            catch (Exception)
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Open Door
        /// </summary>
        /// <param name="idDevice"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        public override bool UnlockDoor(string idDevice, int delay, int doorNumber, bool manualClosing)
        {
            // No door opening by device id is sent; delay, doorNumber and manualClosing are not
            // used, and Error_Not_Mapped is raised.
            try
            {
                throw new Exception(); 
            }
            catch (Exception)
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Read cartão pragma
        /// </summary>
        /// <returns></returns>
        public override bool ReadCard()
        {
            // Card reading is not handled; the call returns false with Error_Not_Mapped.
            try
            {
                throw new Exception(); 
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }



        /// <summary>
        /// The weekly and holiday time-zone slots are not sent; all thirty-one arguments go unused
        /// and Error_Not_Mapped is raised.
        /// </summary>
        public override bool SetTimeZone(string idTimeZone, int Sun1, int Sun2, int Sun3, int Mon1, int Mon2, int Mon3, int Tue1, int Tue2, int Tue3, int Wed1, int Wed2, int Wed3, int Thu1, int Thu2, int Thu3, int Fri1, int Fri2, int Fri3, int Sat1, int Sat2, int Sat3, int Hol1Time1, int Hol1Time2, int Hol1Time3, int Hol2Time1, int Hol2Time2, int Hol2Time3, int Hol3Time1, int Hol3Time2, int Hol3Time3)
        {
            try
            {
                throw new Exception(); 
            }
            catch (Exception)
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Door authorisation is not sent; Error_Not_Mapped is raised.
        /// </summary>
        public override bool SetUserAuthorize(string idEmployee, string idTimeZone, int AuthorizeDoorId)
        {
            try
            {
                throw new Exception(); 
            }
            catch (Exception)
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// This overload with versionFingerPrint does not reach PerformSetEnrollData; it reports
        /// CannotOpen and returns false. Only the two overloads without versionFingerPrint write
        /// templates.
        /// </summary>
        public override bool SetEnrollData(int dwEnrollNumber, int dwBackupNumber, int dwMachinePrivilege, string dwEnrollData, int dwPassword, byte[] templateBytes, int versionFingerPrint)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.CannotOpen;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Check if is alive.
        /// </summary>
        /// <returns></returns>
        public override bool CheckConnection()
        {
            // Returns true without querying the device or reading _connected.
            return true;
        }



        /// <summary>
        /// Read cartão de banda magnética.
        /// </summary>
        /// <returns></returns>
        public override string ReadTag()
        {
            // Tag reading is not handled; the call returns an empty string with Error_Not_Mapped.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Gravar cartão de banda magnética.
        /// </summary>
        /// <param name="tagNumber"></param>
        /// <returns></returns>
        public override bool WriteTag(string tagNumber)
        {
            // Tag writing is not handled; the call returns false with Error_Not_Mapped.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }

        }

        /// <summary>
        /// Enrollment that returns a template is not handled; the call returns null with
        /// Error_Not_Mapped, so callers must check for null before using the bytes.
        /// </summary>
        public override byte[] StartEnrollWithReturn(int userId, int fingerID)
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return null;
            }
        }

        /// <summary>
        /// Reading a card with a return value is not handled; the call returns an empty string.
        /// </summary>
        public override string ReadCardWithReturn()
        {
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Read device system information.
        /// </summary>
        /// <returns></returns>
        public override string ReadSystemInfo()
        {
            // System information is not read; the call returns an empty string with
            // Error_Not_Mapped.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        public override string ReadConfig()
        {
            // Configuration is not read; the call returns an empty string with Error_Not_Mapped.
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return "";
            }
        }

        /// <summary>
        /// Network settings are not sent; every argument goes unused and Error_Not_Mapped is
        /// raised.
        /// </summary>
        public override bool SetConfigurations(bool dhcp, bool useServer, bool syncTime, string ipAddress, string gateway, string subnetMask, string serverIP, string port)
        {
            try
            {
                throw new Exception(); 
            }
            catch (Exception)
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// The multi-card setting is not sent; Error_Not_Mapped is raised.
        /// </summary>
        public override bool setInbioMultiCard(string index, string doorId, string group1, string group2, string group3, string group4, string group5)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }
        /// <summary>
        /// The multi-card removal is not sent; Error_Not_Mapped is raised.
        /// </summary>
        public override bool deleteInbioMultiCard(string index, string group)
        {
            try
            {
                throw new Exception();
            }
            catch (Exception)
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return true;
            }
        }

        /// <summary>
        /// Set Palm
        /// </summary>
        /// <param name="machineNumber"></param>
        /// <param name="dwEnrollNumber"></param>
        /// <param name="index"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        public override bool SetPalm(int machineNumber, int dwEnrollNumber, int index, string template)
        {
            // Palm templates are not handled; the call returns false with Error_Not_Mapped.
            try
            {
                throw new Exception();               
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// InbioData method to comunicate with device database
        /// </summary>
        /// <param name="type"></param>
        /// <param name="tableName"></param>
        /// <param name="data"></param>
        /// <param name="filter"></param>
        /// <param name="options"></param>
        /// <param name="strResult"></param>
        /// <returns></returns>
        public override bool InbioData(int type, string tableName, string data, string filter, string options, out string strResult)
        {
            // The out parameter is set before the try because C# requires it to be assigned on
            // every path, the catch included; callers always receive an empty string.
            strResult = "";
            try
            {
                throw new Exception();
            }
            catch
            {
                _lastError = LastError.Error_Not_Mapped;
                _lastErrorString = GetStringFromLastError();
                ErrorConnectingDevice(this, new DeviceConnErrorEventArgs(_idDevice, _name, _ip, DateTime.Now, _lastErrorString));
                return false;
            }
        }

        /// <summary>
        /// Returns true; nothing is sent.
        /// </summary>
        public override bool SendInbioInformation()
        {
            return true;
        }

        /// <summary>
        /// Screenshot
        /// </summary>
        /// <param name="path">path where you want to save screenshot</param>
        /// <returns>file where you could find the screenshot</returns>
        public override string ScreenShot(string path)
        {
            // Returns an empty string; no file is written to path.
            return "";
        }

        /// <summary>
        /// Send text to device panel LED
        /// </summary>
        /// <param name="window"></param>
        /// <param name="text"></param>
        public override bool SendTextLedPanel(int window, string text, string color, int font)
        {
            // Returns true; window, text, color and font are not sent.
            return true;
        }

        /// <summary>
        /// Returns true without contacting the device; width and height are not used.
        /// </summary>
        public override bool SendStaticTextLedPanel(int window, string text, string color, int font, int width, int height)
        {
            return true;
        }

        /// <summary>
        /// Returns true; the picture is not sent.
        /// </summary>
        public override bool SendPictureLedPanel(int window, int width, int height, string picture)
        {
            return true;
        }

        /// <summary>
        /// Returns true without contacting the device.
        /// </summary>
        public override bool SupremaRemoveDoor()
        {
            return true;
        }

        /// <summary>
        /// Returns true; the door settings are not sent.
        /// </summary>
        public override bool SupremaAddDoor(string doorName, int timeout, int relay, int doorPort, int doorSwitchType)
        {
            return true;
        }

        /// <summary>
        /// Returns true; the authentication settings are not sent.
        /// </summary>
        public override bool SupremaAuthConfig(string authMode, bool useServerMatching, bool useFullAccess, int authTimeout)
        {
            return true;
        }

        /// <summary>
        /// Returns true; the system settings are not sent.
        /// </summary>
        public override bool SupremSystemConfig(int timezone, bool syncTime, bool useInterphone, bool keyEncrypted, bool useJobCode, bool useAlphanumericID, int cameraFrequency, bool secureTamper)
        {
            return true;
        }

        /// <summary>
        /// Returns true without contacting the device.
        /// </summary>
        public override bool ClearCountPeople()
        {
            return true;
        }

        #endregion
    }
}
