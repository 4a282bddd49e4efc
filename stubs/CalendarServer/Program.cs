// Local replacement of the two calendar web APIs that the calendar plug-ins call, and of the Google sign-in.
//   serve <port> <data.json>          answers Google Calendar and Microsoft Graph calls on 127.0.0.1:<port>
//   google-token <contentDir> <key>   stores the token that a Google sign-in would have stored for a timeline key
using System;
using System.Threading;

namespace CalendarServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length == 3 && args[0] == "google-token")
            {
                GoogleToken.Store(args[1], args[2]);
                Console.WriteLine($"token stored for {args[2]}");
                return;
            }
            if (args.Length != 3 || args[0] != "serve")
            {
                Console.Error.WriteLine("usage: serve <port> <data.json> | google-token <contentDir> <key>");
                Environment.Exit(2);
            }
            using var server = new CalendarApiServer(args[2], int.Parse(args[1]));
            Console.WriteLine($"listening on {server.Address}");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
