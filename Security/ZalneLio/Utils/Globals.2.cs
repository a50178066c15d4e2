/*
 * Exposes one process-wide NLogger, taken from NLogger.GetInstance when the class is initialized,
 * as Globals.logger for other code to log through.
 */
using Microsoft.Win32;
using System.Runtime.InteropServices.ComTypes;
using Pridevio.Utils.NLog;

using Pridevio.Utils;
using Pridevio.Security;
using System.Windows.Forms;
using Pridevio.Entities;
using ZalneLio.FormList;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Web;
using System.Net.Sockets;
using ZalneLio.SignDet;
using Microsoft.Win32.SafeHandles;
using ZalneLio.主界面;
using Pridevio.ViewForUI;
using PRIDEVIOCrypt.BLL;
using ZalneLio.签章;

namespace ZalneLio.Utils
{
    class Globals
    {

        internal static NLogger logger = NLogger.GetInstance();
    }
}
