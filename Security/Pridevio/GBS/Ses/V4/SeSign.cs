using Org.BouncyCastle.Asn1;
using Pridevio.GBS.Ses.Extensions;

namespace Pridevio.GBS.Ses.V4
{
    /// <summary>
    /// 电子签章数据（GB/T 38540 SES_Signature）：待签名数据、签章者证书、签名算法标识、签名值、可选的时间戳
    /// </summary>
    public class SeSign : Asn1Encodable
    {
        //待签名数据（TbsSign）
        internal DerSequence ToSign;
        //签章者证书
        internal Asn1OctetString Cert;
        //签名算法标识
        internal DerObjectIdentifier SignatureAlgId;
        //签名值
        internal DerBitString Signature;
        //时间戳（可选）
        internal DerBitString TimeStamp;

        /// <summary>
        /// Reads the fields strictly in the order of ToAsn1Object; GetInstance on each step
        /// throws if an element has the wrong ASN.1 type.
        /// </summary>
        public SeSign(Asn1Sequence seq)
        {
            var e = seq.GetEnumerator();
            this.ToSign = (DerSequence)Asn1Sequence.GetInstance(e.Next());
            this.Cert = Asn1OctetString.GetInstance(e.Next());
            this.SignatureAlgId = DerObjectIdentifier.GetInstance(e.Next());
            this.Signature = DerBitString.GetInstance(e.Next());
            if (seq.Count > 4)
            {
                this.TimeStamp = DerBitString.GetInstance(e.Next());
            }
        }

        /// <summary>
        /// Returns an existing SeSign unchanged and null for null; anything else must
        /// convert to an Asn1Sequence.
        /// </summary>
        public static SeSign GetInstance(object o)
        {
            if (o is SeSign)
            {
                return (SeSign)o;
            }

            if (o == null)
            {
                return null;
            }

            return new SeSign(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            var v = new Asn1EncodableVector();
            v.Add(this.ToSign);
            v.Add(this.Cert);
            v.Add(this.SignatureAlgId);
            v.Add(this.Signature);
            if (this.TimeStamp != null)
            {
                v.Add(this.TimeStamp);
            }
            return new DerSequence(v);
        }
    }
}
