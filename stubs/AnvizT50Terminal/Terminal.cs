// Stand-in for an Anviz T50 terminal (a device, not rebuilt): a small TCP server on port 5010 that answers the TC_B
// commands the wrapper uses (shared/anviz-protocol.md) from what it holds in memory. It has its own frame code.
namespace AnvizT50Terminal
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    public class Terminal
    {
        public readonly SortedDictionary<ulong, byte[]> Staff = new SortedDictionary<ulong, byte[]>();
        public readonly Dictionary<(ulong User, byte Backup), byte[]> Templates = new Dictionary<(ulong, byte), byte[]>();
        public readonly List<(byte[] Data, bool New)> Records = new List<(byte[], bool)>();
        public readonly Dictionary<byte, byte[]> TimeZones = new Dictionary<byte, byte[]>();
        public readonly Dictionary<byte, byte[]> Groups = new Dictionary<byte, byte[]>();

        private static readonly DateTime TimeBase = new DateTime(2000, 1, 2);
        private readonly TcpListener _listener;
        private readonly uint _deviceId;
        private readonly object _sync = new object();
        private NetworkStream _host;
        private Queue<byte[]> _pages = new Queue<byte[]>();

        public Terminal(IPAddress address, uint deviceId)
        {
            _listener = new TcpListener(address, 5010);
            _deviceId = deviceId;
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Stop();
            lock (_sync)
                _host?.Close();
        }

        /// <summary>
        /// A card read by user ID: stores a record (card, IN) and pushes it to the connected host.
        /// </summary>
        public void CardRead(ulong userId)
        {
            byte[] record = new byte[14];
            Write(record, 0, userId, 5);
            Write(record, 5, (ulong)(DateTime.Now - TimeBase).TotalSeconds, 4);
            record[9] = 0x08;
            lock (_sync)
            {
                Records.Add((record, true));
                if (_host != null)
                    Send(_host, 0xDF, 0, record);
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        private void Serve(TcpClient client)
        {
            NetworkStream stream = client.GetStream();
            lock (_sync)
                _host = stream;
            try
            {
                while (true)
                {
                    byte[] frame = new byte[8];
                    stream.ReadExactly(frame);
                    int length = (int)Read(frame, 6, 2);
                    Array.Resize(ref frame, 10 + length);
                    stream.ReadExactly(frame, 8, length + 2);
                    uint channel = (uint)Read(frame, 1, 4);
                    if (Crc(frame, 8 + length) != (frame[8 + length] | frame[9 + length] << 8) || (channel != 0 && channel != _deviceId))
                    {
                        Console.WriteLine("frame ignored: bad CRC or another device ID");
                        continue;
                    }

                    lock (_sync)
                    {
                        byte[] answer;
                        byte ret = Handle(frame[5], frame[8..(8 + length)], out answer);
                        Console.WriteLine("command 0x{0:X2}: return code 0x{1:X2}", frame[5], ret);
                        Send(stream, (byte)(frame[5] + 0x80), ret, ret == 0 ? answer : new byte[0]);
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is EndOfStreamException || ex is ObjectDisposedException)
            {
                lock (_sync)
                    if (_host == stream)
                        _host = null;
                client.Close();
            }
        }

        /// <summary>
        /// Answers one command from what the terminal holds: the return code, and the answer's data.
        /// </summary>
        private byte Handle(byte command, byte[] data, out byte[] answer)
        {
            answer = new byte[0];
            try
            {
                ulong user = data.Length >= 5 ? Read(data, 0, 5) : 0;
                switch (command)
                {
                    case 0x3C:
                        ulong[] counts =
                        {
                            (ulong)Staff.Count, (ulong)Templates.Count, (ulong)Staff.Values.Count(s => s[5] != 0xFF), (ulong)Staff.Values.Count(s => s[8] != 0xFF),
                            (ulong)Records.Count, (ulong)Records.Count(r => r.New)
                        };
                        answer = new byte[18];
                        for (int i = 0; i < 6; i++)
                            Write(answer, i * 3, counts[i], 3);
                        return 0;
                    case 0x40:
                        if (data[0] != 0)
                            _pages = new Queue<byte[]>(Records.Where(r => data[0] == 1 || r.New).Select(r => r.Data));
                        answer = Page(data[1]);
                        return 0;
                    case 0x42:
                        if (data[0] != 0)
                            _pages = new Queue<byte[]>(Staff.Values);
                        answer = Page(data[1]);
                        return 0;
                    case 0x43:
                        int stored = 0;
                        for (int i = 0; i < data[0]; i++)
                        {
                            Staff[Read(data, 1 + i * 27, 5)] = data[(1 + i * 27)..(28 + i * 27)];
                            stored |= 1 << i;
                        }

                        answer = new byte[2];
                        Write(answer, 0, (ulong)stored, 2);
                        return 0;
                    case 0x44:
                        return Templates.TryGetValue((user, data[5]), out answer) ? (byte)0 : (byte)0x06;
                    case 0x45:
                        if (data.Length != 6 + 338)
                            return 0x01;
                        if (!Staff.ContainsKey(user))
                            return 0x06;
                        Templates[(user, data[5])] = data[6..];
                        return 0;
                    case 0x4C:
                        if (!Staff.ContainsKey(user))
                            return 0x06;
                        if (data[5] == 0xFF)
                        {
                            Staff.Remove(user);
                            Templates.Remove((user, 1));
                            Templates.Remove((user, 2));
                        }
                        else
                            Templates.Remove((user, data[5]));
                        return 0;
                    case 0x4E:
                        int count = Records.Count;
                        if (data[0] == 0)
                            Records.Clear();
                        else
                        {
                            count = 0;
                            for (int i = 0; i < Records.Count && count < (int)Read(data, 1, 3); i++)
                                if (Records[i].New)
                                {
                                    Records[i] = (Records[i].Data, false);
                                    count++;
                                }
                        }

                        answer = new byte[3];
                        Write(answer, 0, (ulong)count, 3);
                        return 0;
                    case 0x51:
                        TimeZones[data[0]] = data[1..29];
                        return 0;
                    case 0x53:
                        Groups[data[0]] = data[1..5];
                        return 0;
                    default:
                        return 0x01;
                }
            }
            catch (Exception ex) when (ex is IndexOutOfRangeException || ex is ArgumentException)
            {
                return 0x01;
            }
        }

        /// <summary>
        /// Next page of a download: count, then as many records as asked for.
        /// </summary>
        private byte[] Page(int asked)
        {
            List<byte> page = new List<byte> { 0 };
            while (page[0] < asked && _pages.Count > 0)
            {
                page.AddRange(_pages.Dequeue());
                page[0]++;
            }

            return page.ToArray();
        }

        private void Send(NetworkStream stream, byte ack, byte ret, byte[] data)
        {
            byte[] frame = new byte[11 + data.Length];
            frame[0] = 0xA5;
            Write(frame, 1, _deviceId, 4);
            frame[5] = ack;
            frame[6] = ret;
            Write(frame, 7, (ulong)data.Length, 2);
            data.CopyTo(frame, 9);
            ushort crc = Crc(frame, 9 + data.Length);
            frame[9 + data.Length] = (byte)crc;
            frame[10 + data.Length] = (byte)(crc >> 8);
            try
            {
                stream.Write(frame);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
            }
        }

        private static ushort Crc(byte[] bytes, int length)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes.Take(length))
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                    crc = (ushort)((crc & 1) == 1 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }

            return crc;
        }

        private static void Write(byte[] bytes, int at, ulong value, int length)
        {
            for (int i = 0; i < length; i++)
                bytes[at + i] = (byte)(value >> (8 * (length - 1 - i)));
        }

        private static ulong Read(byte[] bytes, int at, int length)
        {
            ulong value = 0;
            for (int i = 0; i < length; i++)
                value = (value << 8) | bytes[at + i];
            return value;
        }
    }
}
