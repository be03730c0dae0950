/*
 * Drives an Anviz T50 terminal over one TCP connection. Public methods build small binary
 * payloads, Command frames and sends them, and a background reader thread started by
 * ConnectNetwork cuts the incoming bytes into frames. The reader hands answers to Command through
 * a blocking queue, and raises OnNewMoviment itself for records the terminal pushes unasked. A
 * lock means only one command waits for an answer at a time, so calls from several threads run one
 * after another. ConnectNetwork must succeed first; it and the user, record and access operations
 * catch their errors, raise OnError and return false or null.
 */
namespace AnvizT50SDKWrapper
{
    using System;
    using System.Collections.Concurrent;
    using System.Data;
    using System.IO;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;
    using AccessUtils;

    /// <summary>
    /// Talks to an Anviz T50 terminal over TCP with the TC_B protocol (shared/anviz-protocol.md).
    /// </summary>
    public class AnvizT50Wrapper
    {
        /// <summary>
        /// BackupCode turns F0 into backup code 1 and F1 into 2; DeleteUser sends 0xFF in that
        /// place instead.
        /// </summary>
        public enum Finger { F0, F1 }

        /// <summary>
        /// card sets byte 22 of the user record to 2 and none sets it to 0; GetAllUserInfo reports
        /// any nonzero value there as accessPerm "1".
        /// </summary>
        public enum AccessTypes { card, none }

        public enum WiegandTypes { HID35B }

        /// <summary>
        /// DeviceID is the machine number in decimal, enrollNumber the record's 5-byte user ID, and
        /// status the low four bits of the record's status byte, so "0" to "15".
        /// </summary>
        public delegate void NewMovimentHandler(object sender, string DeviceID, string enrollNumber, string status, DateTime movementDate);

        public delegate void ErrorHandler(object sender, string error, Exception occurredException);

        /// <summary>
        /// Raised on the background reader thread, which reads nothing more until the handler
        /// returns; an exception thrown by a handler ends the reader like a lost connection.
        /// </summary>
        public event NewMovimentHandler OnNewMoviment;

        /// <summary>
        /// Raised on the caller's thread for failed operations and on the reader thread for a bad
        /// CRC or a lost connection; occurredException is null for a bad CRC.
        /// </summary>
        public event ErrorHandler OnError;

        private const int Port = 5010;
        /// <summary>
        /// Milliseconds; it bounds the TCP connect and each single wait for a reply frame.
        /// </summary>
        private const int Timeout = 5000;
        /// <summary>
        /// Terminal timestamps are whole seconds counted from this instant.
        /// </summary>
        private static readonly DateTime TimeBase = new DateTime(2000, 1, 2);

        private readonly uint _deviceId;
        /// <summary>
        /// Held for the whole send-and-wait in Command, so a reply is never taken by another
        /// command's caller.
        /// </summary>
        private readonly object _commandLock = new object();
        private TcpClient _client;
        private NetworkStream _stream;
        /// <summary>
        /// Every frame except pushed records, filled by the current connection's reader and drained
        /// by Command; each connect makes a new one.
        /// </summary>
        private BlockingCollection<byte[]> _replies;

        public AnvizT50Wrapper(string machineNumber)
        {
            // uint.Parse throws for text that is not a number in the uint range, and the
            // constructor does not catch it.
            _deviceId = uint.Parse(machineNumber);
        }

        public static bool GetBoolean(string value)
        {
            // Only the exact string "1" gives true; "true", " 1" and null give false.
            return value == "1";
        }

        #region Connection

        /// <summary>
        /// Connect to the terminal at ip:5010 and check that it answers.
        /// </summary>
        public bool ConnectNetwork(string ip)
        {
            try
            {
                _client = new TcpClient();
                // Wait returns false if the connect is still pending after Timeout; a refused
                // connect makes Wait throw an AggregateException, whose base exception's message
                // goes into the error below.
                if (!_client.ConnectAsync(ip, Port).Wait(Timeout))
                    throw new IOException("No answer from " + ip);
                _stream = _client.GetStream();
                _replies = new BlockingCollection<byte[]>();
                // The lambda captures these locals, not the fields, so the reader keeps this
                // connection's stream and queue after the fields are cleared or replaced.
                NetworkStream stream = _stream;
                BlockingCollection<byte[]> replies = _replies;
                new Thread(() => ReadFrames(stream, replies)) { IsBackground = true }.Start();
                // Status request as a probe: without a valid answer within Timeout, Command throws
                // and the connect counts as failed.
                Command(0x3C);
                return true;
            }
            catch (Exception ex)
            {
                // Closes the half-open client so a failed attempt leaves the wrapper disconnected.
                DisconnectNetwork();
                return Fail("Cannot connect to the terminal at " + ip + ": " + ex.GetBaseException().Message, ex);
            }
        }

        public bool DisconnectNetwork()
        {
            TcpClient client = _client;
            if (client == null)
                return false;

            // Cleared before Close so the reader, failing on the closed stream, sees stream !=
            // _stream and raises no error, and later commands fail with "Not connected".
            _client = null;
            _stream = null;
            client.Close();
            return true;
        }

        #endregion

        #region Users

        public bool AddModifyUserInfo(string id, string name, string password, AccessTypes accessType, WiegandTypes wiegandType)
        {
            try
            {
                // A count byte of 1 followed by one 27-byte record, laid out like the records
                // GetAllUserInfo reads from offset 1 of a page.
                byte[] staff = new byte[28];
                staff[0] = 1;
                Put(staff, 1, ulong.Parse(id), 5);
                // An empty password is stored as 0xFFFFFF; otherwise the digit count goes in the
                // top four bits and the number in the low 20: "0042" gives 4 << 20 | 42 =
                // 0x40002A, which GetAllUserInfo reads back as 42 padded to four digits, "0042".
                Put(staff, 6, password == "" ? 0xFFFFFF : (ulong)password.Length << 20 | uint.Parse(password), 3);
                Put(staff, 9, 0xFFFFFF, 3);
                byte[] nameBytes = Encoding.ASCII.GetBytes(name);
                // At most 10 ASCII bytes; characters outside ASCII become '?', and a shorter name
                // leaves zero bytes that GetAllUserInfo trims.
                Array.Copy(nameBytes, 0, staff, 12, Math.Min(nameBytes.Length, 10));
                staff[23] = (byte)(accessType == AccessTypes.card ? 2 : 0);
                staff[27] = 0x40;
                // The answer's first two bytes are read as a big-endian number whose lowest bit
                // must be set.
                if ((Get(Command(0x43, staff), 0, 2) & 1) == 0)
                    throw new IOException("The terminal did not store user " + id);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message, ex);
            }
        }

        /// <summary>
        /// All users: StaffID, name, password, accessPerm ("1" when the group grants access).
        /// </summary>
        public DataTable GetAllUserInfo()
        {
            try
            {
                DataTable users = new DataTable();
                users.Columns.Add("StaffID");
                users.Columns.Add("name");
                users.Columns.Add("password");
                users.Columns.Add("accessPerm");

                // The status answer starts with the user count as a 3-byte big-endian number.
                int count = (int)Get(Command(0x3C), 0, 3);
                while (users.Rows.Count < count)
                {
                    // The first request carries 1 and later ones 0, each asking for at most 12
                    // users: 30 users take requests for 12, 12 and 6.
                    byte[] page = Command(0x42, (byte)(users.Rows.Count == 0 ? 1 : 0), (byte)Math.Min(12, count - users.Rows.Count));
                    // An empty page ends the loop, so a terminal that sends fewer users than it
                    // counted cannot make it spin; the table then just has fewer rows.
                    if (page[0] == 0)
                        break;

                    for (int at = 1; at < 1 + page[0] * 27; at += 27)
                    {
                        // Record offsets: ID 0 to 4, password 5 to 7, name 11 to 20, access byte
                        // 22.
                        ulong password = Get(page, at + 5, 3);
                        users.Rows.Add(Get(page, at, 5).ToString(),
                            Encoding.ASCII.GetString(page, at + 11, 10).TrimEnd('\0', ' '),
                            password == 0xFFFFFF ? "" : (password & 0xFFFFF).ToString().PadLeft((int)(password >> 20), '0'),
                            page[at + 22] == 0 ? "0" : "1");
                    }
                }

                return users;
            }
            catch (Exception ex)
            {
                Fail(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Delete the user with its templates.
        /// </summary>
        public bool DeleteUser(string id)
        {
            try
            {
                // Backup code 0xFF instead of a finger's 1 or 2.
                Command(0x4C, UserAndBackup(ulong.Parse(id), 0xFF));
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message, ex);
            }
        }

        public byte[] GetTemplateFinger(int userId, Finger finger)
        {
            try
            {
                // Returns the answer's data bytes as they came, without checking their length.
                return Command(0x44, UserAndBackup((ulong)userId, BackupCode(finger)));
            }
            catch (Exception ex)
            {
                Fail(ex.Message, ex);
                return null;
            }
        }

        public bool SetTemplateFinger(int userId, Finger finger, byte[] template)
        {
            try
            {
                byte[] data = UserAndBackup((ulong)userId, BackupCode(finger));
                // The 6 bytes of ID and backup code, then the template; a null template throws
                // here and ends in Fail.
                Array.Resize(ref data, 6 + template.Length);
                template.CopyTo(data, 6);
                Command(0x45, data);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message, ex);
            }
        }

        #endregion

        #region Records

        public DataTable GetAllRecords()
        {
            return ReadRecords(false);
        }

        /// <summary>
        /// Records not read before; those read lose their "new" flag.
        /// </summary>
        public DataTable GetNewRecords()
        {
            return ReadRecords(true);
        }

        public bool EraseAllRecords()
        {
            try
            {
                // A leading 0 and a zero count; ReadRecords sends 2 with a count instead, to clear
                // "new" flags.
                Command(0x4E, 0, 0, 0, 0);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message, ex);
            }
        }

        private DataTable ReadRecords(bool onlyNew)
        {
            try
            {
                DataTable records = AccessUtils.GenerateGeneralLogTable();
                // The status answer holds 3-byte counters: offset 12 is the record count and
                // offset 15 the new-record count.
                int count = (int)Get(Command(0x3C), onlyNew ? 15 : 12, 3);
                while (records.Rows.Count < count)
                {
                    byte first = (byte)(onlyNew ? 2 : 1);
                    // The first request carries 1 for all records or 2 for new ones, later
                    // requests 0, each asking for at most 25.
                    byte[] page = Command(0x40, records.Rows.Count == 0 ? first : (byte)0, (byte)Math.Min(25, count - records.Rows.Count));
                    if (page[0] == 0)
                        break;

                    // 14-byte records: user ID at 0 to 4, seconds since TimeBase at 5 to 8, byte
                    // 9, and the low four bits of byte 10; the values must stay in the column
                    // order of the generated table.
                    for (int at = 1; at < 1 + page[0] * 14; at += 14)
                        records.Rows.Add((int)Get(page, at, 5), page[at + 9], page[at + 10] & 0x0F, TimeBase.AddSeconds(Get(page, at + 5, 4)));
                }

                // Clears the "new" flag on just as many records as were read, and sends nothing
                // when none were; if this command fails the method returns null and the rows read
                // are lost.
                if (onlyNew && records.Rows.Count > 0)
                {
                    byte[] clear = new byte[4];
                    clear[0] = 2;
                    Put(clear, 1, (ulong)records.Rows.Count, 3);
                    Command(0x4E, clear);
                }

                return records;
            }
            catch (Exception ex)
            {
                Fail(ex.Message, ex);
                return null;
            }
        }

        #endregion

        #region Access

        /// <summary>
        /// Time zones 1 to 3 take the three periods ("HH:mm") on every day; group 2 opens within them.
        /// </summary>
        public bool SetAccessPeriodOfTime(string start1, string stop1, string start2, string stop2, string start3, string stop3)
        {
            try
            {
                // Each value goes through TimeSpan.Parse, so "08:30" gives hour 8 and minute 30,
                // and any seconds are dropped.
                string[][] periods = { new[] { start1, stop1 }, new[] { start2, stop2 }, new[] { start3, stop3 } };
                for (int zone = 1; zone <= 3; zone++)
                {
                    TimeSpan start = TimeSpan.Parse(periods[zone - 1][0]);
                    TimeSpan stop = TimeSpan.Parse(periods[zone - 1][1]);
                    byte[] data = new byte[29];
                    data[0] = (byte)zone;
                    // Seven 4-byte entries at offsets 1, 5, …, 25, each start hour, start minute,
                    // stop hour, stop minute, all the same.
                    for (int at = 1; at < 29; at += 4)
                    {
                        data[at] = (byte)start.Hours;
                        data[at + 1] = (byte)start.Minutes;
                        data[at + 2] = (byte)stop.Hours;
                        data[at + 3] = (byte)stop.Minutes;
                    }

                    Command(0x51, data);
                }

                // Sent only after all three zones; if one zone fails, the zones before it stay
                // sent and this group command is not sent.
                Command(0x53, 2, 1, 2, 3, 0);
                return true;
            }
            catch (Exception ex)
            {
                return Fail(ex.Message, ex);
            }
        }

        #endregion

        #region Protocol

        /// <summary>
        /// Send a command and wait for its answer; the answer's DATA, or an exception on any failure.
        /// </summary>
        private byte[] Command(byte command, params byte[] data)
        {
            lock (_commandLock)
            {
                // Both fields are read once, so a DisconnectNetwork on another thread cannot clear
                // them halfway through this call.
                NetworkStream stream = _stream;
                BlockingCollection<byte[]> replies = _replies;
                if (stream == null)
                    throw new IOException("Not connected to the terminal");

                // 0xA5, 4-byte device ID, command, 2-byte data length, data, 2-byte CRC: 10 bytes
                // plus the data, multi-byte numbers big-endian.
                byte[] frame = new byte[10 + data.Length];
                frame[0] = 0xA5;
                Put(frame, 1, _deviceId, 4);
                frame[5] = command;
                Put(frame, 6, (ulong)data.Length, 2);
                data.CopyTo(frame, 8);
                // The CRC covers every byte before it and goes on the wire low byte first.
                Put(frame, frame.Length - 2, Swap(Crc(frame, frame.Length - 2)), 2);
                stream.Write(frame, 0, frame.Length);

                byte[] reply;
                // Frames answering another command, such as a late answer to one that timed out,
                // are skipped; each TryTake waits up to Timeout, and returns at once with false
                // once the reader has completed the queue.
                do
                {
                    if (!replies.TryTake(out reply, Timeout))
                        throw new IOException(replies.IsCompleted ? "The connection to the terminal was lost" : "No answer from the terminal in time");
                }
                while (reply[5] != (byte)(command + 0x80));

                // Byte 6 of an answer is the return code; anything but 0 becomes an exception.
                if (reply[6] != 0)
                    throw new IOException(string.Format("The terminal refused command 0x{0:X2}: return code 0x{1:X2}", command, reply[6]));

                // Drops the 9-byte head and the 2-byte CRC.
                return reply[9..^2];
            }
        }

        /// <summary>
        /// Reader of the connection: pushed records go to OnNewMoviment, answers to the waiting command.
        /// </summary>
        private void ReadFrames(NetworkStream stream, BlockingCollection<byte[]> replies)
        {
            try
            {
                while (true)
                {
                    // Answer head: 0xA5, device ID, command, return code, then the 2-byte data
                    // length at bytes 7 and 8.
                    byte[] head = new byte[9];
                    stream.ReadExactly(head);
                    // Head, data and CRC: 11 bytes plus the data length.
                    byte[] frame = new byte[11 + (int)Get(head, 7, 2)];
                    head.CopyTo(frame, 0);
                    stream.ReadExactly(frame, 9, frame.Length - 9);

                    // Swapping the computed CRC and reading the stored one big-endian compares
                    // them low byte first; a bad frame is reported and dropped, and reading goes
                    // on.
                    if (Swap(Crc(frame, frame.Length - 2)) != Get(frame, frame.Length - 2, 2))
                        OnError?.Invoke(this, "Bad CRC in a frame from the terminal", null);
                    else if (frame[5] == 0xDF)
                        OnNewMoviment?.Invoke(this, _deviceId.ToString(), Get(frame, 9, 5).ToString(), (frame[19] & 0x0F).ToString(), TimeBase.AddSeconds(Get(frame, 14, 4)));
                    else
                        replies.Add(frame);
                }
            }
            catch (Exception ex)
            {
                // Marks the queue finished, so a Command waiting in TryTake returns at once and
                // reports the lost connection.
                replies.CompleteAdding();
                // Only the connection still in use is reported; after DisconnectNetwork or a
                // reconnect this reader ends silently.
                if (stream == _stream)
                    OnError?.Invoke(this, "The connection to the terminal was lost", ex);
            }
        }

        /// <summary>
        /// Returns false so callers can write return Fail(...).
        /// </summary>
        private bool Fail(string error, Exception ex)
        {
            OnError?.Invoke(this, error, ex);
            return false;
        }

        private static byte BackupCode(Finger finger)
        {
            return (byte)(finger == Finger.F0 ? 1 : 2);
        }

        /// <summary>
        /// 5-byte big-endian user ID followed by the backup code; Put drops any ID bits above 40.
        /// </summary>
        private static byte[] UserAndBackup(ulong userId, byte backupCode)
        {
            byte[] data = new byte[6];
            Put(data, 0, userId, 5);
            data[5] = backupCode;
            return data;
        }

        /// <summary>
        /// CRC-16/MCRF4XX of the bytes before length.
        /// </summary>
        private static ushort Crc(byte[] bytes, int length)
        {
            // Each byte is XORed into the low bits, then eight right shifts, XORing 0x8408
            // whenever the bit shifted out was 1.
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1;
            }

            return (ushort)crc;
        }

        /// <summary>
        /// The CRC goes low byte first.
        /// </summary>
        private static ushort Swap(ushort crc)
        {
            // Swaps the two bytes: 0x1234 becomes 0x3412, which Put then writes as 0x34 0x12.
            return (ushort)(crc << 8 | crc >> 8);
        }

        /// <summary>
        /// Big-endian, writing exactly length bytes from the low end: a value of 0x0102030405 with
        /// length 3 gives 03 04 05.
        /// </summary>
        private static void Put(byte[] bytes, int at, ulong value, int length)
        {
            for (int i = length - 1; i >= 0; i--, value >>= 8)
                bytes[at + i] = (byte)value;
        }

        /// <summary>
        /// Reads length bytes big-endian; at most 8 fit in the ulong.
        /// </summary>
        private static ulong Get(byte[] bytes, int at, int length)
        {
            ulong value = 0;
            for (int i = 0; i < length; i++)
                value = value << 8 | bytes[at + i];
            return value;
        }

        #endregion
    }
}
