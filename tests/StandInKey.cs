using System;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Linq;
using PriveDor.BLL;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("Security.Tests.KeyCertificateLast", "Security.Tests")]

namespace Security.Tests
{
    // KeyServiceTests and SelfServiceTests' renewal replace the key's certificate with one whose private
    // key only the token holds (the CSP stand-in, Mono's store, cannot reach it), so they run after the
    // tests that sign with the key's certificate. TalreRexTests' key pages log the key in and out as the tray
    // client does, so they come last (UkeyDetectorTests' key window after them). The SM2 tests switch the
    // process to an SM2 key, whose state the key service keeps: they run after the tests that sign with the
    // RSA key.
    public class KeyCertificateLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            return collections.OrderBy(c => c.DisplayName.Contains(nameof(UkeyDetectorTests)) ? 4
                : c.DisplayName.Contains(nameof(TalreRexTests)) ? 3
                : c.DisplayName.Contains(nameof(KeyServiceTests)) || c.DisplayName.Contains(nameof(SelfServiceTests)) ? 2
                : c.DisplayName.Contains("Security.Tests.SM2") ? 1 : 0);
        }
    }

    // A fresh stand-in key (stubs/key/make-key.sh), made once a test run before the process first
    // loads the PKCS#11 module, and calls through the library's JSON surface as the example program
    // makes them. Needs the environment of stubs/env.sh.
    class StandInKey
    {
        public const string Pin = "12345678";
        readonly UTC_InterFace Iface = new UTC_InterFace();

        static readonly Lazy<bool> Made = new Lazy<bool>(Make);

        public StandInKey()
        {
            bool made = Made.Value;
            SKF_.NET.WindowsOids.Register();   // the SM2 names Windows knows (stubs/SKF)
            Pridevio.Entities.UtcEUkey.Ware = Pridevio.Cores.UTCKey.GetUsbEWare();
        }

        public static string RepoRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "stubs", "key", "make-key.sh"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        static bool Make()
        {
            var make = Process.Start(new ProcessStartInfo("bash", "stubs/key/make-key.sh") { WorkingDirectory = RepoRoot, UseShellExecute = false });
            make.WaitForExit();
            if (make.ExitCode != 0) throw new InvalidOperationException("make-key.sh failed");
            return true;
        }

        public JObject Call(string method, object request)
        {
            string json = request as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(request);
            return JObject.Parse((string)typeof(UTC_InterFace).GetMethod(method).Invoke(Iface, new object[] { json }));
        }
    }
}
