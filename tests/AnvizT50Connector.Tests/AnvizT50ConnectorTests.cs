/*
 * Exercises the connector against a Terminal object listening on the loopback address, one
 * scenario per test method. xUnit builds a fresh instance for each test, so the constructor starts
 * a terminal and the connector, and Dispose tears both down afterwards. Every
 * ErrorConnectingDevice message lands in one shared list that the tests inspect. Keeping all tests
 * in one class makes xUnit run them one after another, so they never compete for the port.
 */
namespace AnvizT50Connector.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading.Tasks;
    using AnvizT50Terminal;
    using Xunit;

    /// <summary>
    /// Each job through the connector, against the stand-in terminal on 127.0.0.1:5010 (one class: the tests share the port).
    /// </summary>
    public class AnvizT50ConnectorTests : IDisposable
    {
        /// <summary>
        /// The terminal's number 1 matches the machine number given to the connector in the
        /// constructor.
        /// </summary>
        private readonly Terminal _terminal = new Terminal(IPAddress.Loopback, 1);
        private readonly AnvizT50Connector _connector;
        /// <summary>
        /// Collects each ErrorConnectingDevice message from every connector built by Create,
        /// including extra ones made inside a test.
        /// </summary>
        private readonly List<string> _errors = new List<string>();

        public AnvizT50ConnectorTests()
        {
            // The terminal must be listening before any test calls ConnectEthernet.
            _terminal.Start();
            _connector = Create("127.0.0.1", 1);
        }

        public void Dispose()
        {
            // Disconnects before stopping the terminal so the connector closes its side while the
            // peer still exists.
            _connector.Disconnect();
            _terminal.Stop();
        }

        private AnvizT50Connector Create(string ip, int machineNumber)
        {
            AnvizT50Connector connector = new AnvizT50Connector("1", "T50", "test", 0, ip, "", 0, machineNumber, 0, 0,
                true, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
            connector.ErrorConnectingDevice += (sender, e) => _errors.Add(e.Error);
            return connector;
        }

        [Fact]
        public void ConnectAndDisconnectNotifyTheHost()
        {
            List<string> seen = new List<string>();
            _connector.ConnectedDevice += (sender, idDevice) => seen.Add("connected " + idDevice);
            _connector.DisconnectedDevice += (sender, idDevice) => seen.Add("disconnected " + idDevice);

            Assert.True(_connector.ConnectEthernet());
            Assert.True(_connector.Disconnect());
            Assert.Equal(new[] { "connected 1", "disconnected 1" }, seen);
            Assert.Empty(_errors);

            Assert.False(Create("127.0.0.2", 1).ConnectEthernet());
            Assert.Contains("Cannot Open", _errors);
        }

        [Fact]
        public async Task FramesCarryTheDeviceIdAndTheProtocolCrc()
        {
            // The bare listener takes the terminal's place on another loopback address, so the
            // test can see the raw bytes the connector sends.
            TcpListener listener = new TcpListener(IPAddress.Parse("127.0.0.3"), 5010);
            listener.Start();
            // ConnectEthernet blocks while it waits for a reply, so it runs on another task while
            // this thread accepts the socket.
            Task<bool> connecting = Task.Run(() => Create("127.0.0.3", 6).ConnectEthernet());
            byte[] frame = new byte[10];
            // Only the first 10 bytes are read, and disposing the client closes the socket without
            // ever replying.
            using (TcpClient terminal = listener.AcceptTcpClient())
                terminal.GetStream().ReadExactly(frame);
            listener.Stop();

            // The fifth byte is the machine number 6 passed to Create. Because no reply came, the
            // connect attempt reports false.
            Assert.Equal(new byte[] { 0xA5, 0, 0, 0, 6, 0x3C, 0, 0, 0x68, 0xFE }, frame);
            Assert.False(await connecting);
        }

        [Fact]
        public void UsersAndTemplateSentAreReadBack()
        {
            // The byte cast wraps the values, so 338 bytes run 0 to 255 and then 0 to 81.
            byte[] template = Enumerable.Range(0, 338).Select(i => (byte)i).ToArray();
            _connector.ConnectEthernet();
            Assert.True(_connector.SetUserInfo(1, "Maria Fernanda", "0123", 0, true, "", true, "", "", ""));
            Assert.True(_connector.SetUserInfo(2, "Rui", "", 0, true, "", false, "", "", ""));
            Assert.True(_connector.SetEnrollData(1, 0, 0, "", 0, template));

            DataTable users = _connector.GetAllUserInfo();
            Assert.Equal(2, users.Rows.Count);
            // The name sent was 14 characters long but comes back cut to its first 10.
            Assert.Equal("Maria Fern", (string)users.Rows[0]["name"]);
            Assert.Equal("0123", (string)users.Rows[0]["password"]);
            Assert.True((bool)users.Rows[0]["hasAccess"]);
            Assert.Equal(2, _terminal.Staff[1][22]);
            Assert.Equal(template, ((DataTable)users.Rows[0]["fingers"]).Rows[0]["templateBytes"]);
            Assert.Equal("Rui", (string)users.Rows[1]["name"]);
            Assert.False((bool)users.Rows[1]["hasAccess"]);
        }

        [Fact]
        public void EnrollDataAsStringIsStoredAndWithoutTemplateFails()
        {
            byte[] template = Enumerable.Range(0, 338).Select(i => (byte)(i * 7)).ToArray();
            _connector.ConnectEthernet();
            _connector.SetUserInfo(1, "Rui", "", 0, true, "", true, "", "", "");

            // This overload takes the template as Base64 text and decodes it before sending.
            Assert.True(_connector.SetEnrollData(1, 0, 0, Convert.ToBase64String(template), 0));
            // User 1 with finger index 0 ends up under key (1, 1) in the terminal's template
            // store.
            Assert.Equal(template, _terminal.Templates[(1, 1)]);

            // An empty string gives no template, so the terminal rejects the call and the error
            // text carries both codes.
            Assert.False(_connector.SetEnrollData(1, 0, 0, "", 0));
            Assert.Contains(_errors, error => error.Contains("0x45") && error.Contains("0x01"));
        }

        [Fact]
        public void DeletedUserIsGoneAndAnUnknownOneFails()
        {
            _connector.ConnectEthernet();
            for (int id = 1; id <= 14; id++)
                _connector.SetUserInfo(id, "User " + id, "", 0, true, "", true, "", "", "");

            Assert.True(_connector.DeleteEnrollData(5, 0));
            // Fourteen users are enough to check that every one except the deleted one comes back,
            // in ascending order.
            List<int> ids = _connector.GetAllUserInfo(false, false, false).Rows.Cast<DataRow>().Select(row => (int)row["dwEnrollNumber"]).ToList();
            Assert.Equal(Enumerable.Range(1, 14).Where(id => id != 5), ids);

            // Deleting the same user a second time fails because that user no longer exists.
            Assert.False(_connector.DeleteEnrollData(5, 0));
            Assert.Contains(_errors, error => error.Contains("0x06"));
        }

        [Fact]
        public void MovementsAreReadAllNewOnceAndCleared()
        {
            _connector.ConnectEthernet();
            for (int id = 1; id <= 27; id++)
                _terminal.CardRead((ulong)id);

            DataTable all = _connector.GetGeneralLogData(false, DateTime.MinValue, DateTime.MaxValue);
            Assert.Equal(Enumerable.Range(1, 27), all.Rows.Cast<DataRow>().Select(row => (int)row["dwEnrollNumber"]));
            Assert.Equal(27, _connector.GetNewRecords().Rows.Count);
            // The first GetNewRecords call marks all 27 records as read, so the second call
            // returns nothing.
            Assert.Equal(0, _connector.GetNewRecords().Rows.Count);

            _terminal.CardRead(28);
            Assert.Equal(28, (int)_connector.GetNewRecords().Rows.Cast<DataRow>().Single()["dwEnrollNumber"]);

            DateTime now = DateTime.Now;
            // With the filter on, a window starting a day ahead matches none of the records, and
            // ClearLog over that window returns false.
            Assert.Empty(_connector.GetGeneralLogData(true, now.AddDays(1), DateTime.MaxValue).Rows);
            Assert.False(_connector.ClearLog(true, now.AddDays(1), DateTime.MaxValue));
            // CardRead stamps records with the current time, so a window of one hour either side
            // holds all 28 records.
            Assert.Equal(28, _connector.GetGeneralLogData(true, now.AddHours(-1), now.AddHours(1)).Rows.Count);
            // With the filter off, ClearLog removes the whole log.
            Assert.True(_connector.ClearLog(false, DateTime.MinValue, DateTime.MaxValue));
            Assert.Equal(0, _connector.GetGeneralLogData(false, DateTime.MinValue, DateTime.MaxValue).Rows.Count);
        }

        [Fact]
        public async Task CardReadReachesTheHostAsUserVerify()
        {
            TaskCompletionSource<int> verified = new TaskCompletionSource<int>();
            // TrySetResult keeps only the first verify if the event fires more than once.
            _connector.UserVerify += (sender, e) => verified.TrySetResult(e.EnrollNumber);
            _connector.ConnectEthernet();

            _terminal.CardRead(42);
            // The timeout makes the test fail after 5 seconds rather than hang.
            Assert.Equal(42, await verified.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void AccessPeriodsAreStoredAsTimeZonesOfGroupTwo()
        {
            DateTime day = new DateTime(2026, 1, 1);
            _connector.ConnectEthernet();

            Assert.True(_connector.SetAccessPeriodOfTime(day.AddHours(8), day.AddHours(12), day.AddHours(13), day.AddHours(17.5), day.AddHours(20), day.AddHours(22)));
            // Each period becomes hour and minute bytes repeated for seven days, so 17.5 hours is
            // stored as 17, 30.
            Assert.Equal(Enumerable.Repeat(new byte[] { 8, 0, 12, 0 }, 7).SelectMany(b => b), _terminal.TimeZones[1]);
            Assert.Equal(Enumerable.Repeat(new byte[] { 13, 0, 17, 30 }, 7).SelectMany(b => b), _terminal.TimeZones[2]);
            Assert.Equal(Enumerable.Repeat(new byte[] { 20, 0, 22, 0 }, 7).SelectMany(b => b), _terminal.TimeZones[3]);
            // Group 2 lists time zones 1, 2 and 3, and its last slot is left at 0.
            Assert.Equal(new byte[] { 1, 2, 3, 0 }, _terminal.Groups[2]);
        }

        [Fact]
        public void UnsupportedOperationReportsNotMapped()
        {
            _connector.ConnectEthernet();
            // UnlockDoor does not return failure here; the connector only reports it through the
            // error event.
            _connector.UnlockDoor("1", 3, 1, false);

            Assert.Contains("Error Not Mapped", _errors);
        }
    }
}
