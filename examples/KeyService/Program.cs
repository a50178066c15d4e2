using System;
using PriveDor.BLL;

namespace KeyService
{
    // The library's example: calls a method of its JSON surface, PriveDor.BLL.UTC_InterFace.
    // Usage: mono KeyService.exe <method> ['<JSON request>']     one call, e.g. ChkKeyPin '{"pin":"12345678"}'
    //        mono KeyService.exe < calls.txt                     one call a line: <method> <JSON request>,
    //                                                            all in one process (the key stays logged in)
    static class Program
    {
        static int Main(string[] args)
        {
            UTC_InterFace iface = new UTC_InterFace();
            // The key found on the USB bus, as the host programs record it when the key is plugged in.
            Pridevio.Entities.UtcEUkey.Ware = Pridevio.Cores.UTCKey.GetUsbEWare();
            if (args.Length > 0)
            {
                return Call(iface, args[0], args.Length > 1 ? args[1] : "{}");
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                int space = line.IndexOf(' ');
                if (line.Length > 0) Call(iface, space < 0 ? line : line.Substring(0, space), space < 0 ? "{}" : line.Substring(space + 1));
            }
            return 0;
        }

        static int Call(UTC_InterFace iface, string name, string json)
        {
            var method = typeof(UTC_InterFace).GetMethod(name, new[] { typeof(string) });
            if (method == null)
            {
                Console.Error.WriteLine("no such method: " + name);
                return 2;
            }
            Console.WriteLine(method.Invoke(iface, new object[] { json }));
            return 0;
        }
    }
}
