using System.Collections.Generic;
using System.IO;
using Pridevio.Entities;
using privedor;

namespace Pridevio.Cores
{
    partial class ZalneLio
    {
        /// <summary>
        /// Seals a Word document with the key: the key's seal picture 11 on page pageNo, its top left corner at
        /// xPosition, yPosition (points from the page's top left corner), signed with the key (UTCOffice). The PIN is
        /// the one verified last, asked for when there is none. 0 on success, else the error code.
        /// </summary>
        public int DoSealInWordByCoord(string sSourceFile, int xPosition, int yPosition, int pageNo)
        {
            return DoSealInOfficeByCoord(sSourceFile, xPosition, yPosition, pageNo);
        }

        /// <summary>
        /// The same for an Excel workbook; pageNo is the sheet.
        /// </summary>
        public int DoSealInExcelByCoord(string sSourceFile, int xPosition, int yPosition, int pageNo)
        {
            return DoSealInOfficeByCoord(sSourceFile, xPosition, yPosition, pageNo);
        }

        /// <summary>
        /// The document's hash: SHA-1 of the file, Base64; empty when there is no such file.
        /// </summary>
        public string GetHashCode(string fileName)
        {
            return File.Exists(fileName) ? global::ZalneLio.Utils.UTCFn.GetBytsHash(File.ReadAllBytes(fileName)) : string.Empty;
        }

        private int DoSealInOfficeByCoord(string sourceFile, int x, int y, int page)
        {
            if (!global::ZalneLio.API.Api.CheckPin())
            {
                return 0x03000027;
            }
            string pin = UtcEUkey.VerifyedPin;
            UtcResult seals = GetSealImageUni(pin, "");
            if (seals.Code != "0")
            {
                return System.Convert.ToInt32(seals.Code, 16);
            }
            SealValue seal = ((List<SealValue>)seals.Result).Find(s => s.id.TrimEnd('\0') == "11");
            var ret = new global::ZalneLio.UTCOffice("").SignSeal(sourceFile, page, seal?.value ?? "", y, x, 150, 150, pin, true);
            return System.Convert.ToInt32(ret.Code, 16);
        }
    }
}
