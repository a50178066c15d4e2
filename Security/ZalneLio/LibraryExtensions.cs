using System.Collections.Generic;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Cms;

namespace ZalneLio
{
    /// <summary>
    /// Calls of iTextSharp 5 and BouncyCastle 1.8 that the code makes and the packages in use
    /// (iTextSharp.LGPLv2.Core, BouncyCastle.Cryptography 2) no longer have, over their public API.
    /// </summary>
    static class LibraryExtensions
    {
        /// <summary>The signed content's bytes.</summary>
        internal static object GetContent(this CmsProcessable content)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                content.Write(stream);
                return stream.ToArray();
            }
        }

        /// <summary>Turns a signed signature field back into an empty one (no value, no appearance).</summary>
        internal static bool ClearSignatureField(this AcroFields fields, string name)
        {
            if (!fields.GetSignatureNames().Contains(name))
                return false;
            AcroFields.Item item = fields.GetFieldItem(name);
            item.MarkUsed(fields, AcroFields.Item.WRITE_VALUE | AcroFields.Item.WRITE_WIDGET);
            for (int k = 0; k < item.Size; ++k)
            {
                foreach (PdfDictionary dic in new[] { item.GetMerged(k), item.GetWidget(k), item.GetValue(k) })
                {
                    foreach (PdfName key in new[] { PdfName.Ap, PdfName.As, PdfName.V, PdfName.Dv, PdfName.Sv, PdfName.Ff })
                        dic.Remove(key);
                    dic.Put(PdfName.F, new PdfNumber(PdfAnnotation.FLAGS_PRINT));
                }
            }
            return true;
        }

        /// <summary>Drops the XFA form, leaving the AcroForm fields.</summary>
        internal static void RemoveXfa(this AcroFields fields)
        {
            PdfDictionary acroForm = fields.Xfa.Reader.Catalog.GetAsDict(PdfName.Acroform);
            if (acroForm != null)
                acroForm.Remove(PdfName.Xfa);
        }

        /// <summary>The field's widgets: page and rectangle of each.</summary>
        internal static IList<FieldPosition> FieldPositions(this AcroFields fields, string name)
        {
            List<FieldPosition> list = new List<FieldPosition>();
            float[] positions = fields.GetFieldPositions(name);
            for (int i = 0; positions != null && i + 4 < positions.Length; i += 5)
                list.Add(new FieldPosition { page = (int)positions[i], position = new Rectangle(positions[i + 1], positions[i + 2], positions[i + 3], positions[i + 4]) });
            return list;
        }
    }

    class FieldPosition
    {
        public int page;
        public Rectangle position;
    }
}
