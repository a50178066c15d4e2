using Org.BouncyCastle.Asn1;
using Pridevio.GBS.Ses.Extensions;

namespace Pridevio.GBS.Ses.V4
{
    /// <summary>
    /// 印章信息：头信息、印章标识、印章属性、印章图片
    /// </summary>
    public class SesSealInfo : Asn1Encodable
    {
        //头信息
        internal SesHeader Header;
        //印章标识
        internal DerIA5String EsId;
        //印章属性
        internal SesPropertyInfo Property;
        //印章图片
        internal SesPictureInfo Picture;

        /// <summary>
        /// Reads the fields strictly in the order of ToAsn1Object; GetInstance on each step
        /// throws if an element has the wrong ASN.1 type.
        /// </summary>
        public SesSealInfo(Asn1Sequence seq)
        {
            var e = seq.GetEnumerator();
            this.Header = SesHeader.GetInstance(e.Next());
            this.EsId = DerIA5String.GetInstance(e.Next());
            this.Property = SesPropertyInfo.GetInstance(e.Next());
            this.Picture = SesPictureInfo.GetInstance(e.Next());
        }

        /// <summary>
        /// Returns an existing SesSealInfo unchanged and null for null; anything else must
        /// convert to an Asn1Sequence.
        /// </summary>
        public static SesSealInfo GetInstance(object o)
        {
            if (o is SesSealInfo)
            {
                return (SesSealInfo)o;
            }

            if (o == null)
            {
                return null;
            }

            return new SesSealInfo(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            var v = new Asn1EncodableVector();
            v.Add(this.Header);
            v.Add(this.EsId);
            v.Add(this.Property);
            v.Add(this.Picture);
            return new DerSequence(v);
        }
    }
}
