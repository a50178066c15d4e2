using Org.BouncyCastle.Asn1;
using Pridevio.GBS.Ses.Extensions;

namespace Pridevio.GBS.Ses.V4
{
    /// <summary>
    /// 印章属性：类型、名称、证书列表类型、签章者证书列表、制作日期、有效期起止
    /// </summary>
    public class SesPropertyInfo : Asn1Encodable
    {
        //印章类型
        internal DerInteger Type;
        //印章名称
        internal DerUtf8String Name;
        //证书列表类型
        internal DerInteger CertListType;
        //签章者证书列表（证书的OCTET STRING）
        internal Asn1Sequence CertList;
        //印章制作日期
        internal Asn1GeneralizedTime CreateDate;
        //有效起始时间
        internal Asn1GeneralizedTime ValidStart;
        //有效结束时间
        internal Asn1GeneralizedTime ValidEnd;

        /// <summary>
        /// Reads the fields strictly in the order of ToAsn1Object; GetInstance on each step
        /// throws if an element has the wrong ASN.1 type.
        /// </summary>
        public SesPropertyInfo(Asn1Sequence seq)
        {
            var e = seq.GetEnumerator();
            this.Type = DerInteger.GetInstance(e.Next());
            this.Name = DerUtf8String.GetInstance(e.Next());
            this.CertListType = DerInteger.GetInstance(e.Next());
            this.CertList = Asn1Sequence.GetInstance(e.Next());
            this.CreateDate = Asn1GeneralizedTime.GetInstance(e.Next());
            this.ValidStart = Asn1GeneralizedTime.GetInstance(e.Next());
            this.ValidEnd = Asn1GeneralizedTime.GetInstance(e.Next());
        }

        /// <summary>
        /// Returns an existing SesPropertyInfo unchanged and null for null; anything else must
        /// convert to an Asn1Sequence.
        /// </summary>
        public static SesPropertyInfo GetInstance(object o)
        {
            if (o is SesPropertyInfo)
            {
                return (SesPropertyInfo)o;
            }

            if (o == null)
            {
                return null;
            }

            return new SesPropertyInfo(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            var v = new Asn1EncodableVector();
            v.Add(this.Type);
            v.Add(this.Name);
            v.Add(this.CertListType);
            v.Add(this.CertList);
            v.Add(this.CreateDate);
            v.Add(this.ValidStart);
            v.Add(this.ValidEnd);
            return new DerSequence(v);
        }
    }
}
