// Stand-in for the outside library Net.Pkcs11Admin, written from its callers over Pkcs11Interop 5.3.0.
using System;
using System.Collections.Generic;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace Net.Pkcs11Admin
{
    /// <summary>
    /// A loaded PKCS#11 library and its slots (with or without a token).
    /// </summary>
    public class Pkcs11Library : IDisposable
    {
        // C_Initialize and C_Finalize act on the whole process, and callers open the same library more
        // than once: each path is loaded once and finalized when its last Pkcs11Library is disposed.
        private class LoadedLibrary
        {
            public IPkcs11Library Library;
            public int Users;
        }

        private static readonly Dictionary<string, LoadedLibrary> _loaded = new Dictionary<string, LoadedLibrary>();

        private readonly string _libraryPath;
        private LoadedLibrary _library;

        /// <param name="libraryPath">Path of the unmanaged PKCS#11 library.</param>
        /// <param name="loggerPath">Accepted for the callers; no call logging is done.</param>
        public Pkcs11Library(string libraryPath, string loggerPath = null)
        {
            _libraryPath = libraryPath;
            lock (_loaded)
            {
                if (!_loaded.TryGetValue(libraryPath, out _library))
                {
                    IPkcs11Library library = Pkcs11Admin.Factories.Pkcs11LibraryFactory.LoadPkcs11Library(Pkcs11Admin.Factories, libraryPath, AppType.MultiThreaded);
                    _library = new LoadedLibrary { Library = library };
                    _loaded.Add(libraryPath, _library);
                }
                _library.Users++;
            }

            Slots = new List<Pkcs11Slot>();
            try
            {
                foreach (ISlot slot in _library.Library.GetSlotList(SlotsType.WithOrWithoutTokenPresent))
                    Slots.Add(new Pkcs11Slot(slot));
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public List<Pkcs11Slot> Slots { get; private set; }

        /// <summary>
        /// Closes the slots' sessions; the last user of the library finalizes and unloads it.
        /// Safe to call more than once.
        /// </summary>
        public void Dispose()
        {
            if (_library == null)
                return;
            foreach (Pkcs11Slot slot in Slots)
                slot.Dispose();
            lock (_loaded)
            {
                _library.Users--;
                if (_library.Users == 0)
                {
                    _loaded.Remove(_libraryPath);
                    _library.Library.Dispose();
                }
            }
            _library = null;
        }

        /// <summary>
        /// Releases the library file (same as Dispose).
        /// </summary>
        public void DisposeLibrary()
        {
            Dispose();
        }
    }
}
