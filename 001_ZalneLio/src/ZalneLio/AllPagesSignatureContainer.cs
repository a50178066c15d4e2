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

            public AllPagesSignatureContainer(float x, float y, Image sealImg, PdfSignatureAppearance appearance, IExternalSignature externalSignature, X509Certificate[] chain){
                this.x = x;
                this.y = y;
                this.sealImg = sealImg;
                this.appearance = appearance;
                this.chain = chain;
                this.externalSignature = externalSignature;
            }

            public void ModifySigningDictionary(PdfDictionary signDic){
                signDic.Put(PdfName.FILTER, PdfName.ADOBE_PPKMS);
                signDic.Put(PdfName.SUBFILTER, PdfName.ADBE_PKCS7_DETACHED);
                PdfStamper stamper = appearance.Stamper;
                PdfReader reader = stamper.Reader;

                PdfDictionary d1 = new PdfDictionary();
                PdfDictionary d2 = new PdfDictionary();
                d1.Put(PdfName.N, appearance.GetAppearance().IndirectReference);
                d2.Put(PdfName.AP, d1);
                PdfLiteral iref = new PdfLiteral((stamper.Writer.PdfIndirectReference.Number + 1 + (2 * (reader.NumberOfPages - 1))) + " 0 R");

                for (int page = 1; page <= reader.NumberOfPages; page++) {
                    PdfFormField field = PdfFormField.CreateSignature(stamper.Writer);
                    //设置印章属性
                    appearance.Reason = "";
                    appearance.Location = "";
                    appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                    appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + sealImg.Width, y + sealImg.Height), page, appearance.GetNewSigName());
                    appearance.SignatureGraphic = sealImg;
                    appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;


                    System.Console.WriteLine(field);
                    stamper.AddAnnotation(field, page);
                }
            }


            public byte[] Sign(Stream data){
                string hashAlgorithm = externalSignature.GetHashAlgorithm();
                PdfPKCS7 sgn = new PdfPKCS7(null, chain, hashAlgorithm, false);
                Org.BouncyCastle.Security.DigestUtilities.GetDigest(hashAlgorithm);
                byte[] hash = DigestAlgorithms.Digest(data, hashAlgorithm);
                byte[] sh = sgn.getAuthenticatedAttributeBytes(hash, null, null, CryptoStandard.CMS);
                byte[] extSignature = externalSignature.Sign(sh);
                sgn.SetExternalDigest(extSignature, null, externalSignature.GetEncryptionAlgorithm());

                return sgn.GetEncodedPKCS7(hash, null, null, null, CryptoStandard.CMS);
            }
        }

    }
