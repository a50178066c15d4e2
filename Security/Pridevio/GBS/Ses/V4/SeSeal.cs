using Org.BouncyCastle.Asn1;
using Pridevio.GBS.Ses.Extensions;

namespace Pridevio.GBS.Ses.V4
{
    /// <summary>
    /// 电子印章数据（GB/T 38540 SES_Seal）：印章信息、制章人证书、签名算法标识、制章人对印章信息的签名值
    /// </summary>
    public class SeSeal : Asn1Encodable
    {
        //印章信息
        internal SesSealInfo SealInfo;
        //制章人证书
        internal Asn1OctetString Cert;
        //签名算法标识
        internal DerObjectIdentifier SignAlgId;
        //签名值
        internal DerBitString SignedValue;

        /// <summary>
        /// Reads the fields strictly in the order of ToAsn1Object; GetInstance on each step
        /// throws if an element has the wrong ASN.1 type.
        /// </summary>
        public SeSeal(Asn1Sequence seq)
        {
            var e = seq.GetEnumerator();
            this.SealInfo = SesSealInfo.GetInstance(e.Next());
            this.Cert = Asn1OctetString.GetInstance(e.Next());
            this.SignAlgId = DerObjectIdentifier.GetInstance(e.Next());
            this.SignedValue = DerBitString.GetInstance(e.Next());
        }

        /// <summary>
        /// Returns an existing SeSeal unchanged and null for null; anything else must
        /// convert to an Asn1Sequence.
        /// </summary>
        public static SeSeal GetInstance(object o)
        {
            if (o is SeSeal)
            {
                return (SeSeal)o;
            }

            if (o == null)
            {
                return null;
            }

            return new SeSeal(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            var v = new Asn1EncodableVector();
            v.Add(this.SealInfo);
            v.Add(this.Cert);
            v.Add(this.SignAlgId);
            v.Add(this.SignedValue);
            return new DerSequence(v);
        }
    }
}
