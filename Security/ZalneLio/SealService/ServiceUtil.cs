using static TorbeRio.PRIDEVIOEnDe;

namespace ZalneLio.SealService
{
    /// <summary>
    /// Seal and signature images as the "111" server sends them: each image's Base64, encrypted
    /// with UTCEncryptString.
    /// </summary>
    class ServiceUtil
    {
        /// <summary>Gives the image's Base64 back.</summary>
        internal static string UTCDECSealAndSign(string sealOrSign)
        {
            return UTCDecryptString(sealOrSign);
        }
    }
}
