namespace PriveDor.Skf.API
{
    /// <summary>
    /// GM/T 0016 constants used with Lm_SApi.
    /// </summary>
    class MagicName
    {
        /// <summary>
        /// Status of a successful SKF call.
        /// </summary>
        internal const uint SAR_OK = 0;

        /// <summary>
        /// PIN type of the user PIN for SKF_VerifyPIN (0 would be the administrator PIN).
        /// </summary>
        internal const uint USER_TYPE = 1;
    }
}
