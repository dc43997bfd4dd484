// Stand-in for the network relay board: a console TCP server on 127.0.0.1 that keeps 32 relays,
// all off at start, and answers one ASCII command per receive with a reply computed from them.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace RelayBoard
{
    public static class Program
    {
        /// <summary>
        /// Bit i is relay i+1.
        /// </summary>
        private static uint relay_state = 0;

        public static void Main(string[] args)
        {
            int port = (args.Length > 0) ? int.Parse(args[0]) : 4196;
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("Relay board stand-in listening on 127.0.0.1:{0}", port);
            byte[] buffer = new byte[4096];
            while (true)
            {
                using (Socket client = listener.AcceptSocket())
                {
                    Console.WriteLine("Client {0} connected", client.RemoteEndPoint);
                    try
                    {
                        int length;
                        while ((length = client.Receive(buffer)) > 0)
                        {
                            string command = Encoding.ASCII.GetString(buffer, 0, length);
                            string reply = Answer(command);
                            Console.WriteLine("> {0}", command);
                            Console.WriteLine("< {0}", reply ?? "(unknown command, no reply)");
                            if (reply != null)
                                client.Send(Encoding.ASCII.GetBytes(reply));
                        }
                    }
                    catch (SocketException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    Console.WriteLine("Client left");
                }
            }
        }

        /// <summary>
        /// Applies a command to the relays and gives its reply, or null for a command it does not know.
        /// </summary>
        private static string Answer(string command)
        {
            string[] fields = command.Split(',');
            int channel;
            switch (fields[0])
            {
                case "RELAY-SET-255":
                    if (fields.Length != 3 || !int.TryParse(fields[1], out channel) || channel < 1 || channel > 32)
                        return null;
                    uint bit = 1u << (channel - 1);
                    relay_state = (fields[2] == "1") ? (relay_state | bit) : (relay_state & ~bit);
                    return command + ",OK";
                case "RELAY-STATE-255":
                    return string.Format("RELAY-STATE-255,{0},{1},{2},{3},OK",
                        relay_state >> 24, (relay_state >> 16) & 0xFF, (relay_state >> 8) & 0xFF, relay_state & 0xFF);
                case "RELAY-AON-255":
                    relay_state = 0xFFFFFFFF;
                    return command + ",OK";
                case "RELAY-AOF-255":
                    relay_state = 0;
                    return command + ",OK";
            }
            return null;
        }
    }
}
