namespace PDFView.Commons
{
    public class Enums
    {
        /// <summary>Once: no placement panel, one sealing per file.</summary>
        public enum SignFlow { Default, Once }
        /// <summary>Where the certificate and the seal image come from; UKey = the key alone.</summary>
        public enum SignSrc { Default, UKey, Server, KeyServer }
    }
}
