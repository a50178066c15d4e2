using Org.BouncyCastle.Asn1;
using Pridevio.GBS.Ses.Extensions;

namespace Pridevio.GBS.Ses.V4
{
    /// <summary>
    /// 签章信息（TBS_Sign）：版本、电子印章、签章时间、原文杂凑值、原文属性
    /// </summary>
    public class TbsSign : Asn1Encodable
    {
        //版本
        internal DerInteger Version;
        //电子印章
        internal SeSeal Eseal;
        //签章时间
        internal Asn1GeneralizedTime TimeInfo;
        //原文杂凑值
        internal DerBitString DataHash;
        //原文属性
        internal DerIA5String PropertyInfo;

        /// <summary>
        /// Reads the fields strictly in the order of ToAsn1Object; GetInstance on each step
        /// throws if an element has the wrong ASN.1 type.
        /// </summary>
        public TbsSign(Asn1Sequence seq)
        {
            var e = seq.GetEnumerator();
            this.Version = DerInteger.GetInstance(e.Next());
            this.Eseal = SeSeal.GetInstance(e.Next());
            this.TimeInfo = Asn1GeneralizedTime.GetInstance(e.Next());
            this.DataHash = DerBitString.GetInstance(e.Next());
            this.PropertyInfo = DerIA5String.GetInstance(e.Next());
        }

        /// <summary>
        /// Returns an existing TbsSign unchanged and null for null; anything else must
        /// convert to an Asn1Sequence.
        /// </summary>
        public static TbsSign GetInstance(object o)
        {
            if (o is TbsSign)
            {
                return (TbsSign)o;
            }

            if (o == null)
            {
                return null;
            }

            return new TbsSign(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            var v = new Asn1EncodableVector();
            v.Add(this.Version);
            v.Add(this.Eseal);
            v.Add(this.TimeInfo);
            v.Add(this.DataHash);
            v.Add(this.PropertyInfo);
            return new DerSequence(v);
        }
    }
}
