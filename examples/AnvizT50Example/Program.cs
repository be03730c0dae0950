// Example host: does the part of the host program that loads connectors. AnvizT50Example <ip> [machineNumber] [userId name]
namespace AnvizT50Example
{
    using System;
    using System.Data;

    public static class Program
    {
        public static void Main(string[] args)
        {
            // With no arguments only the usage line is printed; args[0], the device IP, is the one
            // required argument.
            if (args.Length < 1)
            {
                Console.WriteLine("usage: AnvizT50Example <ip> [machineNumber] [userId name]");
                return;
            }

            // The machine number defaults to 1; int.Parse throws a FormatException for a
            // non-numeric second argument.
            int machineNumber = args.Length > 1 ? int.Parse(args[1]) : 1;
            // The arguments are positional: args[0] and machineNumber take their places, and every
            // other value is fixed for this example.
            AnvizT50Connector.AnvizT50Connector connector = new AnvizT50Connector.AnvizT50Connector("1", "T50", "example", 0, args[0], "", 0, machineNumber, 0, 0,
                true, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
            // The handlers are attached before ConnectEthernet, so events raised while connecting
            // are printed too.
            connector.ConnectedDevice += (sender, idDevice) => Console.WriteLine("connected: device " + idDevice);
            connector.DisconnectedDevice += (sender, idDevice) => Console.WriteLine("disconnected: device " + idDevice);
            connector.ErrorConnectingDevice += (sender, e) => Console.WriteLine("error: " + e.Error);
            connector.UserVerify += (sender, e) => Console.WriteLine("movement: user {0} at {1}", e.EnrollNumber, e.Date);

            if (!connector.ConnectEthernet())
                return;

            // A user is written only when both userId and name are given; with three arguments the
            // third is unused.
            if (args.Length > 3)
                connector.SetUserInfo(int.Parse(args[2]), args[3], "", 0, true, "", true, "", "", "");

            // Columns are read by name, so the indexer throws if a returned row lacks one of them.
            foreach (DataRow user in connector.GetAllUserInfo(false, false, false).Rows)
                Console.WriteLine("user {0}: {1}, access {2}", user["dwEnrollNumber"], user["name"], user["hasAccess"]);
            foreach (DataRow movement in connector.GetNewRecords().Rows)
                Console.WriteLine("new movement: user {0} at {1}", movement["dwEnrollNumber"], movement["dateTime"]);

            Console.WriteLine("Live movements follow; press Enter to stop.");
            // Blocks until Enter is pressed, and Disconnect runs only after that.
            Console.ReadLine();
            connector.Disconnect();
        }
    }
}
