/*
 * Order record for reissuance. ImportCert reads ordNo, certRa and certSno, and ImportSeals
 * decrypts the two base64 image fields.
 */
using System;

namespace UtcSelfVarious.Entity
{
    class TVarious
    {
        public string sealImg64{ get; set; }
        public string signImg64 { get; set; }
        public string ordNo { get; set; }
        public int kspType { get; set; }
        public string aplyType { get; set; }
        public int status { get; set; }
        public string certRa { get; set; }

        public String certSno { get; set; }

    }
}
