/*
 * Holds one signature placement: file path, page number, X/Y position, reason, location, keyword,
 * and XDev/YDev values.
 */
namespace ZalneLio
{
    class EveryToSigEntity
    {
        public string PdfOrOffpath { get; set; }
        public int PageNo { get; set; }
        public float XPos { get; set; }
        public float YPos { get; set; }
        public string SignReason { get; set; }
        public string SignLocation { get; set; }
        public string KeyWord { get; set; }
        public int XDev { get; set; }
        public int YDev { get; set; }
    }
}
