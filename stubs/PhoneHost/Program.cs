// Stands in for the phone: reads one command a line from standard input (see README.md).
using System;

namespace PhoneHost
{
    static class Program
    {
        static void Main()
        {
            var phone = new Phone(Console.Out);
            phone.Start();
            Console.WriteLine("ready: show, type, tap, pick, toggle, time, date, select, refresh, back, wait, quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected) Console.WriteLine("> " + line);
                if (!phone.Run(line)) break;
            }
        }
    }
}
