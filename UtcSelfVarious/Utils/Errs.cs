/*
 * String status codes returned by ImportCert and ImportSeals. "0" means success, and callers must
 * compare against these constants because error messages come back through the same string.
 */
namespace UtcSelfVarious.Utils
{
   class Errs
    {
        internal const string SUCCESS = "0";
        internal const string FAIL = "400";
        internal const string NULL = "401";
        internal const string NOCERT = "501";
        internal const string MUCHCERT = "502";
        internal const string GET2CODEFAIL = "503";
        internal const string WRONGCERT = "504";
        internal const string NOTALLOW = "602000";
    }
}
