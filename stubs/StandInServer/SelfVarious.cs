// Stand-in for the vendor's key self-service ("bpc") endpoints that UtcSelfVarious calls. Not the
// vendor's code: written from the client (UtcSelfVarious CHttpUtil). Encrypted calls carry
// {ver, tsp, sig = MD5(ver + tsp + fields), body = RC4(JSON, MD5(secret + tsp))}; the secret is
// the setting "SelfVariousSecret". Pending updates of a key are the file
// <DataFolder>/selfvarious/<keyId>.json (a list of updates; "sealImg"/"signImg" name image files
// beside it); a finished update is taken off the list. Certificates are issued by a CA of this
// server, made at start.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

/// <summary>
/// Every route but applycerfromra sends the request through Envelope, which rejects a tsp more than
/// 600 seconds from now, then decrypts the body, then checks sig against that route's own field
/// string, and only then runs the handler on the decrypted body. Issue signs the part of a PKCS#10
/// request before any "||" with the CA that Map makes once. Pending reads a key's list from disk,
/// and Reply wraps each answer, with Success "true" only for code "0". The listing encrypts images
/// under MD5(secret) alone, without tsp.
/// </summary>
static class SelfVarious
{
    public static void Map(WebApplication app, string data)
    {
        string secret = app.Configuration["SelfVariousSecret"] ?? "";
        string folder = Path.Combine(data, "selfvarious");
        RSA caKey = RSA.Create(2048);
        CertificateRequest caRequest = new CertificateRequest("CN=Stand-in RA", caKey, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        caRequest.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
        caRequest.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign, true));
        X509Certificate2 ca = caRequest.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(10));
        X509SignatureGenerator caSigner = X509SignatureGenerator.CreateForRSA(caKey, RSASignaturePadding.Pkcs1);

        app.MapPost("/bpc/daemon/ukey.selfvarious", (JsonObject req) => Envelope(req, secret, b => S(b, "keyId"), body =>
        {
            JsonArray pending = new JsonArray();
            foreach (JsonNode? entry in Pending(folder, S(body, "keyId")))
            {
                JsonObject item = entry!.AsObject().DeepClone().AsObject();
                foreach (string image in new[] { "sealImg", "signImg" })
                {
                    if (item[image] is JsonValue name)
                        item[image + "64"] = Rc4(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, name.ToString()))), Md5(secret));
                    item.Remove(image);
                }
                pending.Add(item);
            }
            return pending.Count == 0 ? Reply("602000", "请购买后使用", new JsonArray()) : Reply("0", "成功", pending);
        }));

        app.MapPost("/bpc/api/uni/cert/RC5201", (JsonObject req) => Envelope(req, secret,
            b => S(b, "serialNumber") + S(b, "targetID") + S(b, "onumber") + S(b, "keyId"), body =>
        {
            JsonNode? entry = Pending(folder, S(body, "keyId")).FirstOrDefault(e => S(e!, "ordNo") == S(body, "onumber") && S(e!, "certSno") == S(body, "serialNumber"));
            return entry?["cert"] == null ? Reply("501", "没有证书", null) : Reply("0", "成功", entry["cert"]!.DeepClone());
        }));

        app.MapPost("/bpc/api/uni/cert/AC5201", (JsonObject req) => Envelope(req, secret,
            b => S(b, "serialNumber") + S(b, "authCode") + S(b, "targetID") + S(b, "onumber") + S(b, "keyId"),
            body => Issue(ca, caSigner, S(body, "p10Str"))));

        app.MapPost("/bpc/cert/applycerfromra", (JsonObject req) => Issue(ca, caSigner, S(req, "p10Str")));

        app.MapPost("/bpc/api/various/finish.support", (JsonObject req) => Envelope(req, secret,
            b => S(b, "kspType") + S(b, "keyId") + S(b, "ordNo"), body =>
        {
            string file = Path.Combine(folder, S(body, "keyId") + ".json");
            JsonArray pending = Pending(folder, S(body, "keyId"));
            JsonNode? done = pending.FirstOrDefault(e => S(e!, "ordNo") == S(body, "ordNo"));
            if (done == null) return Reply("401", "没有该订单", null);
            pending.Remove(done);
            File.WriteAllText(file, pending.ToJsonString());
            return Reply("0", "成功", "finished");
        }));
    }

    // Checks the envelope (time within 10 minutes, body decrypted, signature) and answers the body.
    static JsonObject Envelope(JsonObject req, string secret, Func<JsonObject, string> sigFields, Func<JsonObject, JsonObject> handle)
    {
        long tsp = req["tsp"]?.GetValue<long>() ?? 0;
        if (Math.Abs(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - tsp) > 600) return Reply("2", "时效性校验失败", null);
        JsonObject body;
        try
        {
            body = JsonNode.Parse(Rc4Decrypt(S(req, "body"), Md5(secret + tsp)))!.AsObject();
        }
        catch (Exception)
        {
            return Reply("10", "解密失败", null);
        }
        if (Md5(S(req, "ver") + tsp + sigFields(body)) != S(req, "sig")) return Reply("1", "签名验证错误", null);
        return handle(body);
    }

    // The RA: issues a signing certificate for a PKCS#10 request.
    static JsonObject Issue(X509Certificate2 ca, X509SignatureGenerator caSigner, string p10)
    {
        try
        {
            CertificateRequest request = CertificateRequest.LoadSigningRequest(Convert.FromBase64String(p10.Split("||")[0]), HashAlgorithmName.SHA256, CertificateRequestLoadOptions.UnsafeLoadCertificateExtensions);
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation, true));
            using X509Certificate2 cert = request.Create(ca.SubjectName, caSigner, DateTimeOffset.Now.AddMinutes(-5), DateTimeOffset.Now.AddYears(1), RandomNumberGenerator.GetBytes(8));
            return Reply("0", "成功", new JsonObject { ["certContent"] = Convert.ToBase64String(cert.RawData), ["dn"] = cert.Subject });
        }
        catch (Exception ex)
        {
            return Reply("016", "p10Error: " + ex.Message, null);
        }
    }

    static JsonArray Pending(string folder, string keyId)
    {
        string file = Path.Combine(folder, Path.GetFileName(keyId) + ".json");
        return File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsArray() : new JsonArray();
    }

    static JsonObject Reply(string code, string message, JsonNode? data) =>
        new JsonObject { ["Code"] = code, ["Message"] = message, ["Success"] = (code == "0").ToString().ToLower(), ["Data"] = data };

    static string S(JsonNode node, string name) => node[name]?.ToString() ?? "";

    static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();

    static string Rc4(string text, string key) => Convert.ToBase64String(Rc4(Encoding.UTF8.GetBytes(text), Encoding.UTF8.GetBytes(key)));

    static string Rc4Decrypt(string cipher, string key) => Encoding.UTF8.GetString(Rc4(Convert.FromBase64String(cipher), Encoding.UTF8.GetBytes(key)));

    static byte[] Rc4(byte[] data, byte[] key)
    {
        byte[] s = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
        for (int i = 0, j = 0; i < 256; i++)
        {
            j = (j + s[i] + key[i % key.Length]) & 0xFF;
            (s[i], s[j]) = (s[j], s[i]);
        }
        byte[] output = new byte[data.Length];
        for (int n = 0, i = 0, j = 0; n < data.Length; n++)
        {
            i = (i + 1) & 0xFF;
            j = (j + s[i]) & 0xFF;
            (s[i], s[j]) = (s[j], s[i]);
            output[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
        }
        return output;
    }
}
