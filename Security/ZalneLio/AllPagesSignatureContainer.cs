/*
 * Implements an iText external signature container that places the same seal image as a visible
 * signature widget on every page of the document and then produces a detached PKCS#7 signature
 * through an external signer. ModifySigningDictionary adds one widget per page, each sharing one
 * appearance stream and pointing its value at a computed object reference. Sign hashes the
 * supplied data, has the external signer sign the CMS authenticated attributes, and returns the
 * encoded PKCS#7.
 */
namespace ZalneLio {
    using System.IO;
    using iTextSharp.text.pdf;
    using iTextSharp.text.pdf.security;
    using Org.BouncyCastle.X509;
    using iTextSharp.text;


    /// <summary>
    /// 签名所有页面版本的私有类
    /// </summary>
    public class AllPagesSignatureContainer : IExternalSignatureContainer {

            private float x = -1;
            private float y = -1;
            PdfSignatureAppearance appearance;
            X509Certificate[] chain;
            IExternalSignature externalSignature;
            Image sealImg;

            /// <summary>
            /// The seal rectangle on each page is derived from x and y plus the image width and
            /// height.
            /// </summary>
            public AllPagesSignatureContainer(float x, float y, Image sealImg, PdfSignatureAppearance appearance, IExternalSignature externalSignature, X509Certificate[] chain){
                this.x = x;
                this.y = y;
                this.sealImg = sealImg;
                this.appearance = appearance;
                this.chain = chain;
                this.externalSignature = externalSignature;
            }

            public void ModifySigningDictionary(PdfDictionary signDic){
                // This filter and subfilter declare a detached PKCS#7, which matches what Sign
                // returns.
                signDic.Put(PdfName.Filter, PdfName.AdobePpkms);
                signDic.Put(PdfName.Subfilter, PdfName.AdbePkcs7Detached);
                PdfStamper stamper = appearance.Stamper;
                PdfReader reader = stamper.Reader;

                // d1 holds the normal appearance reference; wrapped in d2 as /AP and merged into
                // every field, all widgets share one appearance stream.
                PdfDictionary d1 = new PdfDictionary();
                PdfDictionary d2 = new PdfDictionary();
                d1.Put(PdfName.N, appearance.GetAppearance().IndirectReference);
                d2.Put(PdfName.Ap, d1);
                // The object number is derived from the writer's current reference number and the
                // page count: number 10 with 3 pages gives 10 + 1 + 2*2, so "15 0 R".
                PdfLiteral iref = new PdfLiteral((stamper.Writer.PdfIndirectReference.Number + 1 + (2 * (reader.NumberOfPages - 1))) + " 0 R");

                for (int page = 1; page <= reader.NumberOfPages; page++) {
                    PdfFormField field = PdfFormField.CreateSignature(stamper.Writer);
                    //设置印章属性
                    appearance.Reason = "";
                    appearance.Location = "";
                    appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                    // x=100, y=50 with an 80x80 image gives the rectangle (100,50)-(180,130); this
                    // is reset per page, so the last page's settings remain.
                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + sealImg.Width, y + sealImg.Height), page, appearance.GetNewSigName());
                    appearance.SignatureGraphic = sealImg;
                    appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;


                    field.SetWidget(new iTextSharp.text.Rectangle(x, y, x + sealImg.Width, y + sealImg.Height), PdfAnnotation.HighlightInvert);
                    // The _p suffix keeps field names unique per page, for example _p1 and _p2.
                    field.FieldName = appearance.FieldName + "_p" + page;
                    field.Flags = PdfAnnotation.FLAGS_PRINT;
                    field.Put(PdfName.V, iref);
                    field.Merge(d2);
                    field.Page = page;

                    System.Console.WriteLine(field);
                    stamper.AddAnnotation(field, page);
                }
            }


            public byte[] Sign(Stream data){
                string hashAlgorithm = externalSignature.GetHashAlgorithm();
                // No private key is given here, so the signature value is supplied later through
                // SetExternalDigest.
                PdfPkcs7 sgn = new PdfPkcs7(null, chain, null, hashAlgorithm, false);
                Org.BouncyCastle.Security.DigestUtilities.GetDigest(hashAlgorithm);
                byte[] hash = DigestAlgorithms.Digest(data, hashAlgorithm);
                // These authenticated attribute bytes, built without OCSP or CRL data, are what
                // the external signer actually signs.
                byte[] sh = sgn.GetAuthenticatedAttributeBytes(hash, null, null, CryptoStandard.Cms);
                byte[] extSignature = externalSignature.Sign(sh);
                sgn.SetExternalDigest(extSignature, null, externalSignature.GetEncryptionAlgorithm());

                // Encoding uses the same hash, with no timestamp or revocation data.
                return sgn.GetEncodedPkcs7(hash, null, null, null, CryptoStandard.Cms);
            }
        }

    }
