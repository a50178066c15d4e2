namespace PDFView.Commons
{
    /// <summary>One seal placement: page (1-based) and the point in PDF points, Y from the page top.</summary>
    public class PDFPicEntity
    {
        public string id;
        public int page;
        public float X;
        public float Y;
    }
}
