// Stand-in for the vendor's "111" certificate server and its mobile getCert endpoint. Not the
// vendor's code: written from the client (UTCFn.GetInfoFrom111Server, PRIDEVIO_InterFace's
// getCert call). Both check the user and password against <DataFolder>/111/users.json
// ({"user": "password"}) and hand out one PFX (password "<PFX_PASSWORD>", the client's literal)
// that this server makes at start. The 111 call's Value and the secrets of its answer use the
// client's cipher (PRIDEVIOEnDe.UTCEncryptString): 3DES-CBC/PKCS7, key = first 24 bytes of
// SHA-256(UTCKEYTAG.utckey), a random 8-byte IV before the ciphertext, Base64. The seal and the
// signature are 111/seal.png and 111/sign.png.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

static class Sign111
{
    const string Key = "REPLACE_WITH_24_CHAR_KEY"; // UTCKEYTAG.utckey
    const string PfxPassword = "<PFX_PASSWORD>";

    public static void Map(WebApplication app, string data)
    {
        string folder = Path.Combine(data, "111");
        RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest("CN=111 Stand-in User", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
        using X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(2));
        string pfx = Convert.ToBase64String(cert.ExportPkcs12(Pkcs12ExportPbeParameters.Pkcs12TripleDesSha1, PfxPassword));

        app.MapPost("/SignService/interface/common.do", async (HttpRequest req) =>
        {
            string value = (await req.ReadFormAsync())["Value"].ToString().Replace(' ', '+');
            string plain;
            try
            {
                plain = Decrypt(value);
            }
            catch (Exception)
            {
                return new JsonObject { ["data"] = null, ["message"] = "解密失败" };
            }
            if (Field(plain, "Flag") != "111") return new JsonObject { ["data"] = null, ["message"] = "不支持的Flag" };
            if (!UserOk(folder, Field(plain, "UserName"), Field(plain, "UserPassword"))) return new JsonObject { ["data"] = null, ["message"] = "用户名或口令错误" };
            return new JsonObject
            {
                ["data"] = new JsonObject
                {
                    ["certStr"] = pfx,
                    ["certPwd"] = Encrypt(PfxPassword),
                    ["sealStr"] = new JsonArray(Encrypt(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "seal.png"))))),
                    ["signStr"] = new JsonArray(Encrypt(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "sign.png"))))),
                }
            };
        });

        app.MapPost("/UTCDPC/mobile/getCert", async (HttpRequest req) =>
        {
            IFormCollection form = await req.ReadFormAsync();
            return UserOk(folder, form["userName"].ToString(), form["id"].ToString())
                ? new JsonObject { ["code"] = "0", ["result"] = pfx, ["message"] = "成功" }
                : new JsonObject { ["code"] = "1", ["result"] = "", ["message"] = "用户名或口令错误" };
        });
    }

    static bool UserOk(string folder, string user, string password) =>
        JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(folder, "users.json")))!
            .TryGetValue(user, out string expected) && expected == password;

    static string Field(string xml, string name) => Regex.Match(xml, $"<{name}>(.*?)</{name}>", RegexOptions.Singleline).Groups[1].Value;

    static TripleDES Cipher()
    {
        TripleDES des = TripleDES.Create();
        des.Key = SHA256.HashData(Encoding.UTF8.GetBytes(Key))[..24];
        return des;
    }

    static string Encrypt(string text)
    {
        using TripleDES des = Cipher();
        byte[] iv = RandomNumberGenerator.GetBytes(8);
        return Convert.ToBase64String([.. iv, .. des.EncryptCbc(Encoding.UTF8.GetBytes(text), iv)]);
    }

    static string Decrypt(string base64)
    {
        byte[] all = Convert.FromBase64String(base64);
        using TripleDES des = Cipher();
        return Encoding.UTF8.GetString(des.DecryptCbc(all.AsSpan(8), all.AsSpan(0, 8)));
    }
}
