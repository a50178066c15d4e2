using System.Collections.Generic;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using PriveDor.BLL;

namespace KeyService
{
    // The library's example: calls a method of its JSON surface, PriveDor.BLL.UTC_InterFace.
    // Usage: mono KeyService.exe <method> ['<JSON request>']     one call, e.g. ChkKeyPin '{"pin":"12345678"}'
    //        mono KeyService.exe < calls.txt                     one call a line: <method> <JSON request>,
    //                                                            all in one process (the key stays logged in);
    //                                                            a line may also be a class call (no spaces in its arguments)
    //        mono KeyService.exe <class> <method> [arg ...]      a public method of a named library class, e.g.
    //                                                            ZalneLio.AdobeSeal DoPdfStdSealByKeyAtPos a.pdf 12345678 "" 1 100 100
    //                                                            (arguments converted to the parameter types)
    //        mono KeyService.exe <form class> new [arg ...]      a dialog made with its public constructor, shown
    static class Program
    {
        static int Main(string[] args)
        {
            SKF_.NET.WindowsOids.Register();   // the SM2 names Windows knows (stubs/SKF)
            UTC_InterFace iface = new UTC_InterFace();
            // The key found on the USB bus, as the host programs record it when the key is plugged in.
            Pridevio.Entities.UtcEUkey.Ware = Pridevio.Cores.UTCKey.GetUsbEWare();
            if (args.Length > 1 && args[0].Contains("."))
            {
                return CallClass(args[0], args[1], args.Skip(2).ToArray());
            }
            if (args.Length > 0)
            {
                return Call(iface, args[0], args.Length > 1 ? args[1] : "{}");
            }
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                int space = line.IndexOf(' ');
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length > 1 && words[0].Contains("."))
                    CallClass(words[0], words[1], words.Skip(2).ToArray());   // arguments without spaces
                else if (line.Length > 0) Call(iface, space < 0 ? line : line.Substring(0, space), space < 0 ? "{}" : line.Substring(space + 1));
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
    
        static int CallClass(string className, string name, string[] args)
        {
            Type type = typeof(UTC_InterFace).Assembly.GetType(className);
            // "new": a form (dialog) made with the public constructor of these arguments, shown until it is closed.
            if (name == "new")
            {
                ConstructorInfo made = type?.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == args.Length);
                object form = made?.Invoke(made.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
                if (form is System.Windows.Forms.Form window && !window.IsDisposed && !window.Visible)
                    System.Windows.Forms.Application.Run(window);
                return form == null ? 2 : 0;
            }
            // out parameters are not given: they are written after the result, as JSON {"result": .., "<name>": ..}.
            MethodInfo method = type?.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOut) == args.Length);
            if (method == null)
            {
                Console.Error.WriteLine("no such method: " + className + "." + name + " with " + args.Length + " arguments");
                return 2;
            }
            int given = 0;
            object[] values = method.GetParameters().Select(p => p.IsOut ? null : Convert(args[given++], p.ParameterType)).ToArray();
            // An instance from the constructor whose parameters are all optional, with their defaults.
            ConstructorInfo ctor = type.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                .FirstOrDefault(c => c.GetParameters().All(p => p.IsOptional));
            object instance = method.IsStatic ? null : ctor.Invoke(ctor.GetParameters().Select(p => p.DefaultValue).ToArray());
            object result = method.Invoke(instance, values);
            if (method.GetParameters().Any(p => p.IsOut))
            {
                var outs = new Dictionary<string, object> { { "result", result } };
                foreach (ParameterInfo p in method.GetParameters().Where(p => p.IsOut))
                    outs[p.Name] = values[p.Position];
                result = outs;
            }
            Console.WriteLine(result is string || result == null ? result : Newtonsoft.Json.JsonConvert.SerializeObject(result));
            return 0;
        }

        // A certificate is the one in CurrentUser\My (the key's CSP) whose subject contains the text;
        // a list is a JSON array of number arrays, e.g. [[1,100,100],[2,300,200]] for {page, x, y} entries;
        // bytes are the named file's; other types are JSON, e.g. [{"PdfOrOffpath":"/tmp/a.pdf","PageNo":1,"XPos":300,"YPos":300}].
        static object Convert(string text, Type type)
        {
            if (type == typeof(X509Certificate2))
            {
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().FirstOrDefault(c => c.Subject.Contains(text));
            }
            if (type == typeof(byte[]))
            {
                return System.IO.File.ReadAllBytes(text);
            }
            if (type == typeof(ArrayList))
            {
                return new ArrayList(Newtonsoft.Json.JsonConvert.DeserializeObject<float[][]>(text));
            }
            if (type.IsPrimitive || type == typeof(string))
            {
                return System.Convert.ChangeType(text, type);
            }
            return Newtonsoft.Json.JsonConvert.DeserializeObject(text, type);
        }
    }
}
