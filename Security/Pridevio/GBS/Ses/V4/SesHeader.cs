using Org.BouncyCastle.Asn1;
using Pridevio.GBS.Ses.Extensions;

namespace Pridevio.GBS.Ses.V4
{
    /// <summary>
    /// 印章头信息：标识（"ES"）、版本号、厂商标识
    /// </summary>
    public class SesHeader : Asn1Encodable
    {
        //头标识
        internal DerIA5String Id;
        //印章版本号
        internal DerInteger Version;
        //厂商标识
        internal DerIA5String Vid;

        /// <summary>
        /// Reads the fields strictly in the order of ToAsn1Object; GetInstance on each step
        /// throws if an element has the wrong ASN.1 type.
        /// </summary>
        public SesHeader(Asn1Sequence seq)
        {
            var e = seq.GetEnumerator();
            this.Id = DerIA5String.GetInstance(e.Next());
            this.Version = DerInteger.GetInstance(e.Next());
            this.Vid = DerIA5String.GetInstance(e.Next());
        }

        /// <summary>
        /// Returns an existing SesHeader unchanged and null for null; anything else must
        /// convert to an Asn1Sequence.
        /// </summary>
        public static SesHeader GetInstance(object o)
        {
            if (o is SesHeader)
            {
                return (SesHeader)o;
            }

            if (o == null)
            {
                return null;
            }

            return new SesHeader(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            var v = new Asn1EncodableVector();
            v.Add(this.Id);
            v.Add(this.Version);
            v.Add(this.Vid);
            return new DerSequence(v);
        }
    }
}
