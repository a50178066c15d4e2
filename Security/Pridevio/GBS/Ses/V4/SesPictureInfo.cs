/*
 * Represents an ASN.1 structure for a seal image: a type string, the raw image bytes, and the
 * pixel width and height. An instance can be built from plain values or parsed from an ASN.1
 * sequence. ToAsn1Object writes the four fields back as a DER sequence, in the same order the
 * parser reads them, so encoding and parsing round-trip.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Pridevio.GBS.Ses.Extensions;

namespace Pridevio.GBS.Ses.V4
{
    /// <summary>
    /// 签章图片属性
    /// </summary>
    public class SesPictureInfo : Asn1Encodable
    {
        private DerIA5String Type;
        //图片二进制数据
        internal Asn1OctetString Data;
        //图片像素点 宽度
        internal DerInteger Width;
        //图片像素点 高度
        internal DerInteger Height;

        public SesPictureInfo(string type, byte[] data, int width, int height)
        {
            this.Type = new DerIA5String(type);
            this.Data = new DerOctetString(data);
            this.Width = new DerInteger(width);
            this.Height = new DerInteger(height);
        }
        /// <summary>
        /// Reads the four elements by position with Next, so the sequence must hold them in type,
        /// data, width, height order.
        /// </summary>
        public SesPictureInfo(Asn1Sequence seq)
        {
            var e = seq.GetEnumerator();
            this.Type = DerIA5String.GetInstance(e.Next());
            this.Data = Asn1OctetString.GetInstance(e.Next());
            this.Width = DerInteger.GetInstance(e.Next());
            this.Height = DerInteger.GetInstance(e.Next());
        }

        /// <summary>
        /// Returns an existing instance as is and null for null; anything else is parsed as a
        /// sequence.
        /// </summary>
        public static SesPictureInfo GetInstance(object o)
        {
            if (o is SesPictureInfo)
            {
                return (SesPictureInfo)o;
            }

            if (o == null)
            {
                return null;
            }

            return new SesPictureInfo(Asn1Sequence.GetInstance(o));
        }

        public override Asn1Object ToAsn1Object()
        {
            var v = new Asn1EncodableVector();
            v.Add(this.Type);
            v.Add(this.Data);
            v.Add(this.Width);
            v.Add(this.Height);
            return new DerSequence(v);
        }
    }
}
