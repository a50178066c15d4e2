using System;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.X509;

namespace iTextSharp.text.pdf
{
    /// <summary>
    /// The project's signature appearance: one signature field that may show its seal in several
    /// widgets (keyword positions, every page, straddle slices). Built on the package's public API
    /// in two steps: the stamper of CreateSignatureKW/UTCPdfStamper adds the signature field with one
    /// widget per position (each showing its image) as an incremental update; the signing then
    /// opens that revision with PdfStamper.CreateSignature and signs the field in place.
    /// </summary>
    public class UTCPdfSignatureAppearance
    {
        public enum RenderingMode { DESCRIPTION, NAME_AND_DESCRIPTION, GRAPHIC_AND_DESCRIPTION, GRAPHIC }

        private PdfStamper stamper;
        private string tempFile;
        private string fieldName;
        private readonly List<Rectangle> rects = new List<Rectangle>();
        private readonly List<int> pages = new List<int>();
        private readonly List<Image> images = new List<Image>();
        private PdfSignatureAppearance sap;

        public UTCPdfSignatureAppearance(PdfStamper stamper)
        {
            this.stamper = stamper;
            SignDate = DateTime.Now;
        }

        public ByteBuffer Sigout { get; set; }
        public Stream Originalout { get; set; }
        public string Reason { get; set; }
        public string Location { get; set; }
        public string Contact { get; set; }
        public DateTime SignDate { get; set; }
        public PdfDictionary CryptoDictionary { get; set; }
        public int CertificationLevel { get; set; }
        public Image SignatureGraphic { get; set; }
        public RenderingMode SignatureRenderingMode { get; set; }
        /// <summary>Certificate and hash algorithm of the key ("SM2"/"SM3" for an SM2 key).</summary>
        public string SignAlg { get; set; }
        public string HashAlg { get; set; }
        /// <summary>
        /// The prepared document (after PreCloseKW) with its /Contents placeholder, kept between the two
        /// phases of detached signing; set from phase 1, Close writes the signature into it.
        /// </summary>
        public byte[] bout
        {
            get { return boutBytes ?? Prepared(); }
            set { boutBytes = value; }
        }
        private byte[] boutBytes;
        private Stream rangeStream;

        public void SetTempFile(string tempFile) { this.tempFile = tempFile; }
        public void SetStamper(PdfStamper stamper) { this.stamper = stamper; }

        public string GetNewSigName()
        {
            AcroFields af = stamper.AcroFields;
            int index = 1;
            while (af.GetFieldItem("Signature" + index) != null)
                index++;
            return "Signature" + index;
        }

        public void SetVisibleSignature(Rectangle pageRect, int page, string fieldName)
        {
            SetVisibleSignatureKW(new List<Rectangle> { pageRect }, new List<int> { page }, fieldName);
        }

        /// <summary>One signature field named fieldName with a widget at each rectangle on its page.</summary>
        public void SetVisibleSignatureKW(List<Rectangle> pageRects, List<int> pageList, string fieldName)
        {
            this.fieldName = fieldName;
            for (int i = 0; i < pageRects.Count; i++)
                AddWidget(pageRects[i], pageList[i], null);
        }

        private void AddWidget(Rectangle rect, int page, Image image)
        {
            Rectangle r = new Rectangle(rect);
            r.Normalize();
            rects.Add(r);
            pages.Add(page);
            images.Add(image);
        }

        /// <summary>Writes the field with its widgets, then opens the signing appearance on it.</summary>
        private PdfSignatureAppearance Open()
        {
            if (sap != null)
                return sap;
            PdfWriter writer = stamper.Writer;
            PdfFormField field = PdfFormField.CreateSignature(writer);
            field.FieldName = fieldName;
            for (int i = 0; i < rects.Count; i++)
            {
                PdfFormField widget = PdfFormField.CreateEmpty(writer);
                widget.SetWidget(rects[i], null);
                widget.Flags = PdfAnnotation.FLAGS_PRINT | PdfAnnotation.FLAGS_LOCKED;
                widget.PlaceInPage = pages[i];
                widget.SetAppearance(PdfAnnotation.AppearanceNormal, Draw(PdfAppearance.CreateAppearance(writer, rects[i].Width, rects[i].Height), images[i] ?? SignatureGraphic, rects[i]));
                field.AddKid(widget);
            }
            stamper.AddAnnotation(field, pages[0]);
            stamper.Close();
            byte[] revision = tempFile == null ? Sigout.ToByteArray() : File.ReadAllBytes(tempFile);

            PdfStamper signer = PdfStamper.CreateSignature(new PdfReader(revision), Originalout, '\0', null, true);
            sap = signer.SignatureAppearance;
            sap.Reason = Reason;
            sap.Location = Location;
            sap.Contact = Contact;
            sap.SignDate = SignDate;
            sap.CertificationLevel = CertificationLevel;
            if (CryptoDictionary != null)
                sap.CryptoDictionary = CryptoDictionary;
            sap.SetVisibleSignature(fieldName);
            if (SignatureRenderingMode == RenderingMode.GRAPHIC && (images[0] ?? SignatureGraphic) != null)
            {
                sap.Acro6Layers = true;
                Draw(sap.GetLayer(2), images[0] ?? SignatureGraphic, rects[0]);
            }
            else
            {
                sap.SignatureGraphic = SignatureGraphic;
                sap.Render = SignatureGraphic == null ? PdfSignatureAppearance.SignatureRender.Description
                    : PdfSignatureAppearance.SignatureRender.GraphicAndDescription;
            }
            return sap;
        }

        private static PdfTemplate Draw(PdfTemplate template, Image image, Rectangle rect)
        {
            if (image != null)
                template.AddImage(image, rect.Width, 0, 0, rect.Height, 0, 0);
            return template;
        }

        public void PreCloseKW(Dictionary<PdfName, int> exclusionSizes)
        {
            System.util.NullValueDictionary<PdfName, int> sizes = new System.util.NullValueDictionary<PdfName, int>();
            foreach (KeyValuePair<PdfName, int> size in exclusionSizes)
                sizes[size.Key] = size.Value;
            Open().PreClose(sizes);
        }

        /// <summary>The signed byte ranges of the prepared document (seekable).</summary>
        public Stream GetRangeStream()
        {
            if (rangeStream == null)
            {
                rangeStream = new MemoryStream();
                Stream ranges = sap.RangeStream;
                byte[] buffer = new byte[8192];
                int n;
                while ((n = ranges.Read(buffer, 0, buffer.Length)) > 0)   // the package's stream answers -1 at its end
                    rangeStream.Write(buffer, 0, n);
                rangeStream.Position = 0;
            }
            return rangeStream;
        }

        public void SetRangeStream(Stream rangeStream)
        {
            this.rangeStream = rangeStream;
        }

        /// <summary>Writes update's /Contents into the placeholder: of bout when one was set, else of this appearance's document.</summary>
        public void Close(PdfDictionary update)
        {
            if (boutBytes == null)
            {
                sap.Close(update);
                return;
            }
            int[] range = ByteRange(boutBytes);
            ByteBuffer contents = new ByteBuffer();
            update.Get(PdfName.Contents).ToPdf(null, contents);
            byte[] hex = contents.ToByteArray();
            if (hex.Length > range[2] - range[1])
                throw new ArgumentException("Not enough space");
            Array.Copy(hex, 0, boutBytes, range[1], hex.Length);
            Originalout.Write(boutBytes, 0, boutBytes.Length);
            Originalout.Flush();
        }

        /// <summary>The prepared document: the byte ranges around a placeholder of their gap's length.</summary>
        private byte[] Prepared()
        {
            byte[] ranges = ((MemoryStream)GetRangeStream()).ToArray();
            int[] range = ByteRange(ranges);
            byte[] document = new byte[ranges.Length + range[2] - range[1]];
            Array.Copy(ranges, 0, document, 0, range[1]);
            for (int i = range[1]; i < range[2]; i++)
                document[i] = (byte)'0';
            document[range[1]] = (byte)'<';
            document[range[2] - 1] = (byte)'>';
            Array.Copy(ranges, range[1], document, range[2], ranges.Length - range[1]);
            return document;
        }

        /// <summary>The last /ByteRange [a b c d] of a document.</summary>
        private static int[] ByteRange(byte[] document)
        {
            string text = System.Text.Encoding.GetEncoding("ISO-8859-1").GetString(document);
            int at = text.LastIndexOf("/ByteRange", StringComparison.Ordinal);
            string numbers = text.Substring(text.IndexOf('[', at) + 1);
            numbers = numbers.Substring(0, numbers.IndexOf(']'));
            return Array.ConvertAll(numbers.Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
        }

        private static void Sign(UTCPdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            ICollection<ICrlClient> crlList, IOcspClient ocspClient, ITsaClient tsaClient, int estimatedSize, string pin)
        {
            if (externalSignature == null)
            {
                MakeSignature.SignExternalContainer(sap.Open(), new UTCSM2SignatureContainer(chain, pin), UTCSM2SignatureContainer.Size);
                return;
            }
            MakeSignature.SignDetached(sap.Open(), externalSignature, chain, crlList, ocspClient, tsaClient, estimatedSize, CryptoStandard.Cms);
        }

        /// <summary>Signs with the seal image at the appearance's rectangle on every page of the document.</summary>
        public static void UTCSignDetached(UTCPdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            ICollection<ICrlClient> crlList, IOcspClient ocspClient, ITsaClient tsaClient, int estimatedSize,
            PdfReader reader, Image image, float x, float y, string pin)
        {
            for (int page = 1; page <= reader.NumberOfPages; page++)
            {
                if (page != sap.pages[0])
                    sap.AddWidget(sap.rects[0], page, image);
            }
            sap.images[0] = image;
            Sign(sap, externalSignature, chain, crlList, ocspClient, tsaClient, estimatedSize, pin);
        }

        /// <summary>Straddle seal: slice N of the image (Base64 PNG, keyed 1..N) at the right edge of page N, y from the page bottom;
        /// without an external signature the key's SM2 signs with the pin.</summary>
        public static void UTCSignDetachedQifeng(UTCPdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            ICollection<ICrlClient> crlList, IOcspClient ocspClient, ITsaClient tsaClient, int estimatedSize, CryptoStandard sigtype,
            object signaturePolicy, PdfReader reader, SortedList<int, string> slices, float y, string pin = null)
        {
            sap.fieldName = sap.GetNewSigName();
            foreach (KeyValuePair<int, string> slice in slices)
            {
                Image image = Image.GetInstance(Convert.FromBase64String(slice.Value));
                Rectangle page = reader.GetPageSizeWithRotation(slice.Key);
                float width = image.Width * ZalneLio.AdobeSeal.sealScale, height = image.Height * ZalneLio.AdobeSeal.sealScale;
                sap.AddWidget(new Rectangle(page.Right - width, page.Bottom + y, page.Right, page.Bottom + y + height), slice.Key, image);
            }
            sap.SignatureRenderingMode = RenderingMode.GRAPHIC;
            Sign(sap, externalSignature, chain, crlList, ocspClient, tsaClient, estimatedSize, pin);
        }

        /// <summary>Signs the field of SetVisibleSignatureKW, whose widgets all show the seal.</summary>
        public static void UTCSignDetachedKW(UTCPdfSignatureAppearance sap, IExternalSignature externalSignature, ICollection<X509Certificate> chain,
            ICollection<ICrlClient> crlList, IOcspClient ocspClient, ITsaClient tsaClient, int estimatedSize,
            string sigName, int count, string pin)
        {
            Sign(sap, externalSignature, chain, crlList, ocspClient, tsaClient, estimatedSize, pin);
        }
    }

    /// <summary>
    /// A stamper for UTCPdfSignatureAppearance: an incremental update of the reader's document,
    /// whose signature is written to the given stream by the UTCSignDetached* calls.
    /// </summary>
    public class UTCPdfStamper : IDisposable
    {
        private readonly PdfStamper stamper;

        public UTCPdfSignatureAppearance SignatureAppearance { get; private set; }

        private UTCPdfStamper(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            ByteBuffer revision = new ByteBuffer();
            stamper = new PdfStamper(reader, revision, pdfVersion, true);
            SignatureAppearance = new UTCPdfSignatureAppearance(stamper) { Sigout = revision, Originalout = os };
        }

        public static UTCPdfStamper CreateSignature(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append)
        {
            return new UTCPdfStamper(reader, os, pdfVersion, tempFile, append);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Signing of the package's appearance with an SM2 key (SKF).</summary>
    public static class UTCMakeSignature
    {
        public static void SignDetachedSM2(PdfSignatureAppearance sap, string pin, string dn, ICollection<X509Certificate> chain,
            ICollection<ICrlClient> crlList, IOcspClient ocspClient, ITsaClient tsaClient, int estimatedSize, CryptoStandard sigtype)
        {
            MakeSignature.SignExternalContainer(sap, new UTCSM2SignatureContainer(chain, pin), UTCSM2SignatureContainer.Size);
        }
    }

    /// <summary>
    /// The /Contents of an SM2 seal, as the SM2 verifiers (AdobeSeal VerifySM2Seal, SM2RSASealDetailsAndVerify) read
    /// it: the signer's certificate (DER; they read the head of /Contents as an X509Certificate2, which Mono does only
    /// for a certificate, not for a PKCS#7 blob), the marker "UTCSIG", then the SM2 envelope: the Base64 attached
    /// PKCS#7 (SM3withSM2, with the certificate) of the SM3 digest (hex) of the signed byte ranges, which
    /// UTCCrypt.VerifyMsg checks. The key signs through the SKF APIs (CertUtils.SignMsgBySm2: SM3 with the Z value
    /// of the key, then SM2); padded with spaces to Size.
    /// </summary>
    internal class UTCSM2SignatureContainer : IExternalSignatureContainer
    {
        internal const int Size = 8192;
        private readonly ICollection<X509Certificate> chain;
        private readonly string pin;

        internal UTCSM2SignatureContainer(ICollection<X509Certificate> chain, string pin)
        {
            this.chain = chain;
            this.pin = pin;
        }

        public void ModifySigningDictionary(PdfDictionary signDic)
        {
            signDic.Put(PdfName.Filter, PdfName.AdobePpklite);
            signDic.Put(PdfName.Subfilter, PdfName.AdbePkcs7Detached);
        }

        public byte[] Sign(Stream data)
        {
            MemoryStream ranges = new MemoryStream();
            byte[] buffer = new byte[8192];
            int n;
            while ((n = data.Read(buffer, 0, buffer.Length)) > 0)   // the package's stream answers -1 at its end
                ranges.Write(buffer, 0, n);
            byte[] digest = Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SM3", ranges.ToArray());
            byte[] certificate = Signer.GetEncoded();
            byte[] envelope = System.Text.Encoding.ASCII.GetBytes("UTCSIG" + Convert.ToBase64String(Generate(System.Text.Encoding.Default.GetBytes(Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(digest)), true)));
            if (certificate.Length + envelope.Length > Size)
                throw new ArgumentException("Not enough space");
            byte[] contents = new byte[Size];
            for (int i = 0; i < Size; i++)
                contents[i] = (byte)' ';
            Array.Copy(certificate, contents, certificate.Length);
            Array.Copy(envelope, 0, contents, certificate.Length, envelope.Length);
            return contents;
        }

        private X509Certificate Signer
        {
            get
            {
                foreach (X509Certificate cert in chain)
                    return cert;
                return null;
            }
        }

        private byte[] Generate(byte[] content, bool attached)
        {
            Org.BouncyCastle.Cms.CmsSignedDataGenerator generator = new Org.BouncyCastle.Cms.CmsSignedDataGenerator();
            generator.AddSignerInfoGenerator(new Org.BouncyCastle.Cms.SignerInfoGeneratorBuilder().Build(new SKFSignatureFactory(pin), Signer));
            generator.AddCertificates(Org.BouncyCastle.Utilities.Collections.CollectionUtilities.CreateStore(new List<X509Certificate>(chain)));
            return generator.Generate(new Org.BouncyCastle.Cms.CmsProcessableByteArray(content), attached).GetEncoded();
        }

        /// <summary>SM3withSM2 on the SKF key: the signed data goes to the key, which answers r and s.</summary>
        private class SKFSignatureFactory : Org.BouncyCastle.Crypto.ISignatureFactory
        {
            private readonly string pin;

            internal SKFSignatureFactory(string pin) { this.pin = pin; }

            public object AlgorithmDetails
            {
                get { return new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(Org.BouncyCastle.Asn1.GM.GMObjectIdentifiers.sm2sign_with_sm3); }
            }

            public Org.BouncyCastle.Crypto.IStreamCalculator<Org.BouncyCastle.Crypto.IBlockResult> CreateCalculator()
            {
                return new Calculator(pin);
            }
        }

        private class Calculator : Org.BouncyCastle.Crypto.IStreamCalculator<Org.BouncyCastle.Crypto.IBlockResult>
        {
            private readonly string pin;
            private readonly MemoryStream stream = new MemoryStream();

            internal Calculator(string pin) { this.pin = pin; }

            public Stream Stream { get { return stream; } }

            public Org.BouncyCastle.Crypto.IBlockResult GetResult()
            {
                byte[] rs = ZalneLio.Cert.CertUtils.SignMsgBySm2(stream.ToArray(), pin);
                if (rs == null)
                    throw new ArgumentException("SM2 signing failed");
                int half = rs.Length / 2;
                byte[] der = new Org.BouncyCastle.Asn1.DerSequence(
                    new Org.BouncyCastle.Asn1.DerInteger(new Org.BouncyCastle.Math.BigInteger(1, rs, 0, half)),
                    new Org.BouncyCastle.Asn1.DerInteger(new Org.BouncyCastle.Math.BigInteger(1, rs, half, half))).GetEncoded();
                return new Org.BouncyCastle.Crypto.SimpleBlockResult(der);
            }
        }
    }

    /// <summary>
    /// The package's PdfSignatureAppearance as the code sets it: SignatureRenderingMode GRAPHIC shows
    /// the SignatureGraphic alone over the whole rectangle (the package has no graphic-only mode).
    /// </summary>
    public static class UTCPdfSignatureAppearanceExtensions
    {
        extension(PdfSignatureAppearance sap)
        {
            public UTCPdfSignatureAppearance.RenderingMode SignatureRenderingMode
            {
                get { return sap.Render == PdfSignatureAppearance.SignatureRender.Description ? UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION : UTCPdfSignatureAppearance.RenderingMode.GRAPHIC; }
                set
                {
                    if (value == UTCPdfSignatureAppearance.RenderingMode.GRAPHIC && sap.SignatureGraphic != null)
                    {
                        sap.Acro6Layers = true;
                        sap.GetLayer(2).AddImage(sap.SignatureGraphic, sap.Rect.Width, 0, 0, sap.Rect.Height, 0, 0);
                    }
                    else
                        sap.Render = PdfSignatureAppearance.SignatureRender.Description;
                }
            }
        }
    }
}
