namespace Pridevio.Entities
{
    /// <summary>State shared by the licensed APIs.</summary>
    static class Tentity
    {
        /// <summary>The function licence of the calling program (Commons.GetDllFnLic).</summary>
        internal static LicAuth LicInvok { get; set; }
    }
}
