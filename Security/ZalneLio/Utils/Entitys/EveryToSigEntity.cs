/*
 * Carries one file's signing request: its path, the page and coordinates of the stamp, the reason
 * and location text, and a keyword with X/Y offsets.
 */
namespace ZalneLio.Utils.Entitys
{
    public class EveryToSigEntity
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
