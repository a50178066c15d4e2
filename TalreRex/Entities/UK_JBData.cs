/*
 * Plain data holders: EProductInstall holds an array of EProductVersion entries, each a version
 * with two URLs. UK_JBData pairs a key ID with an integer status.
 */
using System;

namespace TalreRex.Entities
{
    class EUC_Inter { }
    class EProductVersion
    {
        public string Version { get; set; }
        public string PdfUrl { get; set; }
        public string OfficeUrl { get; set; }
    }
    class EProductInstall
    {
        public EProductVersion[] Versions { get; set; }
    }
    class UK_JBData
    {
        public string keyId { get; set; }   
        public int status { get; set; }
    }
}
