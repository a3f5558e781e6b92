// Example of 025: sends one mail with SMTPSender.SendMail from the command-line arguments
// (no SSL, the default timeout, no password) and prints what went wrong if it fails.
using System;

namespace SendMailExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 6)
            {
                Console.Error.WriteLine("Usage: SendMailExample server port from to subject text [attachment]");
                return 2;
            }
            try
            {
                new SMTPSender.SMTPSender().SendMail(args[0], int.Parse(args[1]), 0, 0, args[2], "", args[3],
                    args[4], args[5], args.Length > 6 ? args[6] : null);
                Console.WriteLine("Sent to " + args[3]);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Not sent: " + ex.Message);
                for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                {
                    Console.Error.WriteLine("  " + inner.Message);
                }
                return 1;
            }
        }
    }
}
