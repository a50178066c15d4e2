/*
 * Holds the shared device session state and the data shapes used with the SKF key API: a
 * marshalled file-attribute struct and a licence record made of plain strings.
 */
using System.Runtime.InteropServices;
using PriveDor.Skf.API;

namespace PriveDor.Skf
{
    class SEntity
    {
        /// <summary>
        /// Process-wide static state: one device handle, one application handle, one PIN and one
        /// device info are shared by every caller, so opening a second session overwrites the
        /// first.
        /// </summary>
        public static class SKF_APP
        {
            public static uint phdev { get; set; }

            public static uint ppapp { get; set; }

            public static string KeyPin { get; set; }

            public static Lm_SApi.DEVINFO DeviceInfo { get; set; }
        }

        /// <summary>
        /// 文件属性结构
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SKF_FileInfo
        {
            /// <summary>
            /// 文件名称
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string FileName;

            /// <summary>
            /// 文件大小
            /// </summary>
            public uint FileSize;

            /// <summary>
            ///  读权限
            /// </summary>
            public uint ReadRights;

            /// <summary>
            ///  写权限
            /// </summary>
            public uint WriteRights;

            /// <summary>
            /// Joins all four fields into one Chinese-labelled line; when marshalled, FileName
            /// holds at most 32 characters, and that count includes the terminating null.
            /// </summary>
            public string AllToString()
            {
                return "文件名称：" + FileName + ",文件大小：" + FileSize.ToString() + ",读权限：" + ReadRights.ToString() + ",写权限：" + WriteRights.ToString();
            }
        }

        /// <summary>
        /// 授权文件证书
        /// 证书包含公钥
        /// 序列号：后台产生GUID
        /// 主题：授权文件
        /// 签名：公钥解密客户端签发的主题部分得来的摘要对比，
        /// </summary>
        public class SKF_Licence
        {
            /// <summary>
            /// All licence fields, including the start and end times, are kept as raw strings, so
            /// no date or code format is checked here.
            /// </summary>
            public string proCname { get; set; }

            public string proKeyId { get; set; }

            public string proCodeNew { get; set; }

            public string proCodeOld { get; set; }

            public string proTimeStart { get; set; }

            public string proTimeEnd { get; set; }
        }
    }
}
