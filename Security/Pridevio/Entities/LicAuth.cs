namespace Pridevio.Entities
{
    /// <summary>
    /// One assembly's function licence, an entry of UESCINF.DllFnLic.
    /// </summary>
    class LicAuth
    {
        /// <summary>
        /// The licensed assembly (project) codes.
        /// </summary>
        public string ProjCode { get; set; }
    }
}
