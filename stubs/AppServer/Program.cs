// Stand-in for the application server: starts it on the port given (0: any free one) and serves
// until the process is stopped.
using System;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = new Host();
            host.Start(args.Length > 0 ? int.Parse(args[0]) : 8523);
            Console.WriteLine("net.tcp://localhost:" + host.Port + "/KNmDefSPWCF");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
