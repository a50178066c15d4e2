/*
 * Plain data holders with no behavior. KeyCountAs carries a key count. PnDevice describes a
 * plug-and-play device by vendor and product IDs, driver details and status, and UC_Key_Event
 * keeps a list of them. EResp<T> wraps a code, a message and a list of T.
 */
using System;
using System.Collections.Generic;

namespace ZalneLio.Utils.Entitys
{
    public class KeyCountAs
    {
        public int KeyNum { get; set; }
    }

    public class PnDevice
    {
        public int Id { get; set; }
        public string VID { get; set; }
        public string PID { get; set; }

        public string Vendor { get; set; }
        public bool DriverIsAvailbale { get; set; }

        public string DriverUrl { get; set; }

        public string DriverDLL;
        public string PNPDeviceID;
        public string Name;
        public string Description;
        public string Service;
        public string Status;
        public Guid ClassGuid;
    }


    public class EResp<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public List<T> Data { get; set; }
    }
}
