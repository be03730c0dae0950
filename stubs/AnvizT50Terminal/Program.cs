// Stand-in for an Anviz T50 terminal: AnvizT50Terminal [address] [deviceId]. Each line typed is a card read: a user ID.
namespace AnvizT50Terminal
{
    using System;
    using System.Net;
    using System.Threading;

    public static class Program
    {
        public static void Main(string[] args)
        {
            IPAddress address = IPAddress.Parse(args.Length > 0 ? args[0] : "127.0.0.1");
            Terminal terminal = new Terminal(address, args.Length > 1 ? uint.Parse(args[1]) : 1);
            terminal.Start();
            Console.WriteLine("Anviz T50 stand-in listening on {0}:5010; type a user ID for a card read", address);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (ulong.TryParse(line.Trim(), out ulong userId))
                    terminal.CardRead(userId);
            }

            Thread.Sleep(Timeout.Infinite);
        }
    }
}
