
/*
 * Groups string codes for key kinds, of which only KEYLIC is singled out by Utils.CheckIsSeal, and
 * fixes this assembly's interface type to P11.
 */
namespace PriveDor.Skf
{
    class SConsts
    {
        internal const string KEYPAR = "0";
        /// <summary>
        /// 签名
        /// </summary>
        internal const string KEYLIC = "10";
        /// <summary>
        /// 加密
        /// </summary>
        internal const string KEYSEAL = "11";
        /// <summary>
        /// 密钥交换
        /// </summary>
        internal const string KEYSIGN = "12";
    }
    class InnerType
    {
        public const Pridevio.Entities.UtcEnums.InterFaceType IType = Pridevio.Entities.UtcEnums.InterFaceType.P11;
    }
}
