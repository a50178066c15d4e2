namespace PriveDor
{
    /// <summary>
    /// Settings of the key service (callers write PriveDor.PriveDor.Default.X). All are
    /// user-scoped strings, so Save() keeps the two caches FnLicAuth and UESCfgLast and Reset()
    /// brings every value back to the default below. Host and URL defaults point at the local
    /// stand-in server (http://127.0.0.1:18080); the CSP_* values are the provider names the
    /// certificate code compares store certificates' CSPs with.
    ///
    /// Because this type has the name of its namespace, code inside a PriveDor.* namespace that
    /// writes PriveDor.X finds this class, not the namespace; such code writes global::PriveDor.X.
    /// </summary>
    internal sealed partial class PriveDor : global::System.Configuration.ApplicationSettingsBase
    {
        private static PriveDor defaultInstance = ((PriveDor)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new PriveDor())));

        public static PriveDor Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// Back-office host; callers append "/utcbpc/...".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string HostName
        {
            get { return ((string)(this["HostName"])); }
            set { this["HostName"] = value; }
        }

        /// <summary>
        /// Service-desk host; callers append "/utcis/submitinfo/home.do".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string HostName_Service
        {
            get { return ((string)(this["HostName_Service"])); }
            set { this["HostName_Service"] = value; }
        }

        /// <summary>
        /// A second host for the network check, which pings the host part of this URL.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string BaiDuHostName
        {
            get { return ((string)(this["BaiDuHostName"])); }
            set { this["BaiDuHostName"] = value; }
        }

        /// <summary>
        /// Cache of the last DLL function licence, "proj||yyyyMMddHHmmss||RC4(json)", written by
        /// Commons.GetDllFnLic. Empty means nothing cached.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FnLicAuth
        {
            get { return ((string)(this["FnLicAuth"])); }
            set { this["FnLicAuth"] = value; }
        }

        /// <summary>
        /// Cache of the last UESC configuration, "yyyyMMddHHmmss||json", written by
        /// Commons.GetUESCINF. Empty means nothing cached.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UESCfgLast
        {
            get { return ((string)(this["UESCfgLast"])); }
            set { this["UESCfgLast"] = value; }
        }

        /// <summary>
        /// Company name written as the licence record's header marker.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("示例公司")]
        public string PRIDEVIOLicName
        {
            get { return ((string)(this["PRIDEVIOLicName"])); }
            set { this["PRIDEVIOLicName"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FT3000 CSP")]
        public string CSP_1_FT3000
        {
            get { return ((string)(this["CSP_1_FT3000"])); }
            set { this["CSP_1_FT3000"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YT FT CSP")]
        public string CSP_2_YTFT
        {
            get { return ((string)(this["CSP_2_YTFT"])); }
            set { this["CSP_2_YTFT"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LM Std3000 CSP")]
        public string CSP_3_LMStd3000
        {
            get { return ((string)(this["CSP_3_LMStd3000"])); }
            set { this["CSP_3_LMStd3000"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("LM CFCA3000 CSP")]
        public string CSP_4_LMCFCA3000
        {
            get { return ((string)(this["CSP_4_LMCFCA3000"])); }
            set { this["CSP_4_LMCFCA3000"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YT GM3000 CSP")]
        public string CSP_5_YTGM3000
        {
            get { return ((string)(this["CSP_5_YTGM3000"])); }
            set { this["CSP_5_YTGM3000"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("CFCA Std CSP")]
        public string CSP_6_CFCAStd
        {
            get { return ((string)(this["CSP_6_CFCAStd"])); }
            set { this["CSP_6_CFCAStd"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("HZYH CSP")]
        public string CSP_7_HZYH
        {
            get { return ((string)(this["CSP_7_HZYH"])); }
            set { this["CSP_7_HZYH"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("JK SGCC CSP")]
        public string CSP_8_JKSGCC
        {
            get { return ((string)(this["CSP_8_JKSGCC"])); }
            set { this["CSP_8_JKSGCC"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UL40 CSP")]
        public string CSP_9_UL40
        {
            get { return ((string)(this["CSP_9_UL40"])); }
            set { this["CSP_9_UL40"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UL50 CSP")]
        public string CSP_A_UL50
        {
            get { return ((string)(this["CSP_A_UL50"])); }
            set { this["CSP_A_UL50"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Microsoft Enhanced Cryptographic Provider v1.0")]
        public string CSP_B_MicrosoftEnhance
        {
            get { return ((string)(this["CSP_B_MicrosoftEnhance"])); }
            set { this["CSP_B_MicrosoftEnhance"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FT YT CSP")]
        public string CSP_C_YTFT
        {
            get { return ((string)(this["CSP_C_YTFT"])); }
            set { this["CSP_C_YTFT"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UltraSec CSP")]
        public string UltraSec
        {
            get { return ((string)(this["UltraSec"])); }
            set { this["UltraSec"] = value; }
        }

        /// <summary>
        /// Time-stamp authority URL for PDF signatures.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080/tsa")]
        public string CFCA_TimeStamp
        {
            get { return ((string)(this["CFCA_TimeStamp"])); }
            set { this["CFCA_TimeStamp"] = value; }
        }

        /// <summary>
        /// Read by UTCFn.GetQRCodeBase64, which does not use the value.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string JHQRCode
        {
            get { return ((string)(this["JHQRCode"])); }
            set { this["JHQRCode"] = value; }
        }

        /// <summary>
        /// Tray client name used when its own PRODNAME setting is empty; empty keeps the client's
        /// built-in name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DaemonName
        {
            get { return ((string)(this["DaemonName"])); }
            set { this["DaemonName"] = value; }
        }

        /// <summary>
        /// File name of the batch-signing program under the PDF program's folder.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UTC_PDFs_Sign.exe")]
        public string Device_Batch
        {
            get { return ((string)(this["Device_Batch"])); }
            set { this["Device_Batch"] = value; }
        }

        /// <summary>
        /// Download-centre name of the Office seal component.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UTC_OFFICE.exe")]
        public string Device_Office
        {
            get { return ((string)(this["Device_Office"])); }
            set { this["Device_Office"] = value; }
        }

        /// <summary>
        /// Download-centre name of the PDF seal program.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UTC_PDF.exe")]
        public string Device_PDF
        {
            get { return ((string)(this["Device_PDF"])); }
            set { this["Device_PDF"] = value; }
        }

        /// <summary>
        /// redirect_uri of the QR login page.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string Rildirec_Url
        {
            get { return ((string)(this["Rildirec_Url"])); }
            set { this["Rildirec_Url"] = value; }
        }

        /// <summary>
        /// QR login page; callers append "appid=...&amp;redirect_uri=...", so it ends with "?".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080/connect/qrconnect?")]
        public string WXQR
        {
            get { return ((string)(this["WXQR"])); }
            set { this["WXQR"] = value; }
        }

        /// <summary>
        /// WeChat sign-in API (access_token and userinfo calls); callers append "oauth2/access_token?..." or "userinfo?...".
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080/sns/")]
        public string WXAPI
        {
            get { return ((string)(this["WXAPI"])); }
            set { this["WXAPI"] = value; }
        }

        /// <summary>
        /// SGJB download address inside the private network.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string SGJB_inurl
        {
            get { return ((string)(this["SGJB_inurl"])); }
            set { this["SGJB_inurl"] = value; }
        }

        /// <summary>
        /// SGJB download address on the internet.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string SGJB_exurl
        {
            get { return ((string)(this["SGJB_exurl"])); }
            set { this["SGJB_exurl"] = value; }
        }

        /// <summary>
        /// ECP 2.0 download centre page, opened in a browser.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string ECP20DCenter
        {
            get { return ((string)(this["ECP20DCenter"])); }
            set { this["ECP20DCenter"] = value; }
        }

        /// <summary>
        /// ECP 2.0 network centre page, opened in a browser.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://127.0.0.1:18080")]
        public string ECP20NETCenter
        {
            get { return ((string)(this["ECP20NETCenter"])); }
            set { this["ECP20NETCenter"] = value; }
        }
    }
}
