// Stand-in for the phone app of QR ("码上签") signing. Not the vendor's app: written from the client
// (the library's QR signing), playing the phone's side of the messages that the client defines.
//   dotnet stubs/PhoneApp/bin/Debug/net10.0/PhoneApp.dll <ws url of the channel> [seal.png]
// e.g. ws://127.0.0.1:18080/ws/<cid> with the cid of the QR code (<qrurl>?cid=<cid>&type=seal|cert).
// Messages are JSON {ver, tsp, body, msgTo, msgFrom, msgType, scene, src}; body is a string. The
// phone joins and sends "start", then answers what the PC asks:
//   getsealinfo         -> setsealinfo  Base64 of the seal PNG (the file given, default
//                          stubs/StandInServer/data/111/seal.png, else one drawn here)
//   getsealdata/odigest -> setsealdata  {"<uuid>": "<Base64 signature>"} for {"dig": {"<uuid>": "<Base64 SHA-1>"}}
//                                       (odigest: the map without "dig"); a value "<names>||<digest>" is
//                                       answered "<names>||<signature>", "||<digest>" with the signature alone
//   getdn               -> setdn        Base64 DER of its certificate
//   getdigest/hash      -> setdigest    the same, for {"hash": {...}} (hash: the map without "hash")
//   getsealdatasuccess/success: done, exit 0; fail, or digest with an empty body: exit 1.
// Each signature is a detached CMS SignedData (DER, Base64): SHA-1, signed attributes contentType
// = data, signingTime, messageDigest = the digest given, RSA PKCS#1 v1.5, the certificate
// included, no content. The key is a test RSA 2048 key with a self-signed certificate, made at
// each start. Exit 2 after 60 s without an end, 3 if the connection fails or closes first.
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Oiw;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using CmsAttribute = Org.BouncyCastle.Asn1.Cms.Attribute;
using CmsTime = Org.BouncyCastle.Asn1.Cms.Time;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using IssuerAndSerialNumber = Org.BouncyCastle.Asn1.Cms.IssuerAndSerialNumber;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;
using SignerInfo = Org.BouncyCastle.Asn1.Cms.SignerInfo;

static class PhoneApp
{
    const string Subject = "CN=手机签名测试用户, O=示例公司, C=CN";
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
    static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    static async Task<int> Main(string[] args)
    {
        if (args.Length < 1 || !Uri.TryCreate(args[0], UriKind.Absolute, out Uri url) || (url.Scheme != "ws" && url.Scheme != "wss"))
        {
            Console.Error.WriteLine("usage: PhoneApp <ws url of the channel, e.g. ws://127.0.0.1:18080/ws/<cid>> [seal.png]");
            return 64;
        }
        byte[] seal = LoadSeal(args.Length > 1 ? args[1] : null);

        using RSA key = RSA.Create(2048);
        CertificateRequest request = new CertificateRequest(Subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        request.CertificateExtensions.Add(new X509KeyUsageExtension(
            X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.KeyEncipherment, true));
        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
        using X509Certificate2 cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(2));
        Console.WriteLine($"certificate: {cert.Subject}, serial {cert.SerialNumber}");

        string me = "phone-" + Convert.ToHexString(RandomNumberGenerator.GetBytes(6)).ToLowerInvariant();
        string pc = "";
        using CancellationTokenSource timeout = new CancellationTokenSource(Timeout);
        using ClientWebSocket socket = new ClientWebSocket();
        try
        {
            await socket.ConnectAsync(url, timeout.Token);
            Console.WriteLine($"joined {url} as {me}");

            async Task Send(string type, string body)
            {
                JsonObject message = new JsonObject
                {
                    ["ver"] = "10",
                    ["tsp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(),
                    ["body"] = body,
                    ["msgTo"] = pc,
                    ["msgFrom"] = me,
                    ["msgType"] = type,
                    ["scene"] = null,
                    ["src"] = null,
                };
                byte[] data = Encoding.UTF8.GetBytes(message.ToJsonString(Json));
                await socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, timeout.Token);
                Console.WriteLine($"-> {type} ({body.Length})");
            }

            await Send("start", "");
            while (true)
            {
                string text = await Receive(socket, timeout.Token);
                if (text == null)
                {
                    Console.WriteLine("connection closed before the end");
                    return 3;
                }
                JsonObject message;
                try
                {
                    message = JsonNode.Parse(text) as JsonObject;
                }
                catch (JsonException)
                {
                    message = null;
                }
                if (message == null)
                {
                    Console.WriteLine($"<- not a JSON object ({text.Length}), ignored");
                    continue;
                }
                string type = Field(message, "msgType");
                string body = Field(message, "body");
                Console.WriteLine($"<- {(type == "" ? "(no type)" : type)} ({body.Length})");
                if (type == "") continue;
                string from = Field(message, "msgFrom");
                if (from != "") pc = from;

                switch (type)
                {
                    case "getsealinfo":
                        await Send("setsealinfo", Convert.ToBase64String(seal));
                        break;
                    case "getsealdata":
                    case "odigest":
                        await Send("setsealdata", SignAll(body, "dig", cert, key));
                        break;
                    case "getdn":
                        await Send("setdn", Convert.ToBase64String(cert.RawData));
                        break;
                    case "getdigest":
                    case "hash":
                        await Send("setdigest", SignAll(body, "hash", cert, key));
                        break;
                    case "getsealdatasuccess":
                    case "success":
                        Console.WriteLine($"done: {type} {body}");
                        await Close(socket);
                        return 0;
                    case "fail":
                        Console.WriteLine($"failed: {body}");
                        await Close(socket);
                        return 1;
                    case "digest" when body == "":
                        Console.WriteLine("failed: no digest");
                        await Close(socket);
                        return 1;
                    default:
                        Console.WriteLine($"   ({type}: not a phone step, ignored)");
                        break;
                }
            }
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested)
        {
            Console.WriteLine($"timeout: no end after {Timeout.TotalSeconds:0} s");
            return 2;
        }
        catch (WebSocketException e)
        {
            Console.WriteLine($"connection: {e.Message}");
            return 3;
        }
    }

    // One whole text message (fragments put together), or null when the socket closes.
    static async Task<string> Receive(ClientWebSocket socket, CancellationToken cancel)
    {
        byte[] buffer = new byte[64 * 1024];
        using MemoryStream message = new MemoryStream();
        while (true)
        {
            WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), cancel);
            if (result.MessageType == WebSocketMessageType.Close) return null;
            message.Write(buffer, 0, result.Count);
            if (!result.EndOfMessage) continue;
            if (result.MessageType == WebSocketMessageType.Text) return Encoding.UTF8.GetString(message.ToArray());
            message.SetLength(0);
        }
    }

    static async Task Close(ClientWebSocket socket)
    {
        try
        {
            using CancellationTokenSource wait = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "done", wait.Token);
        }
        catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
        {
        }
    }

    // A string field as text ("" when missing or null; other JSON as its text).
    static string Field(JsonObject message, string name)
    {
        JsonNode node = message[name];
        if (node == null) return "";
        if (node is JsonValue value && value.TryGetValue(out string text)) return text;
        return node.ToJsonString();
    }

    // {"<uuid>": "<Base64 digest>"} (or that map under the key wrapper) -> {"<uuid>": "<Base64 CMS>"}.
    static string SignAll(string body, string wrapper, X509Certificate2 cert, RSA key)
    {
        JsonObject answer = new JsonObject();
        JsonObject digests = null;
        try
        {
            digests = JsonNode.Parse(body == "" ? "{}" : body) as JsonObject;
        }
        catch (JsonException)
        {
        }
        if (digests == null)
        {
            Console.WriteLine("   body is not a JSON object: nothing to sign");
            return answer.ToJsonString(Json);
        }
        if (digests[wrapper] is JsonObject inner) digests = inner;
        foreach (KeyValuePair<string, JsonNode> entry in digests)
        {
            // A PDF's value is "<staged names>||<digest>" (an Office file's "||<digest>"): the answer keeps the
            // names before the signature, as the PC writes it back (an Office file's is the signature alone).
            string value = entry.Value is JsonValue v && v.TryGetValue(out string s) ? s : "";
            int cut = value.LastIndexOf("||", StringComparison.Ordinal);
            string names = cut < 0 ? "" : value.Substring(0, cut);
            byte[] digest;
            try
            {
                digest = Convert.FromBase64String(cut < 0 ? value : value.Substring(cut + 2));
            }
            catch (FormatException)
            {
                digest = Array.Empty<byte>();
            }
            if (digest.Length == 0)
            {
                Console.WriteLine($"   {entry.Key}: not a Base64 digest, skipped");
                continue;
            }
            string signature = Convert.ToBase64String(SignDigest(digest, cert, key));
            answer[entry.Key] = names == "" ? signature : names + "||" + signature;
        }
        Console.WriteLine($"   signed {answer.Count} digest(s)");
        return answer.ToJsonString(Json);
    }

    // Detached CMS SignedData over content whose SHA-1 is digest.
    static byte[] SignDigest(byte[] digest, X509Certificate2 cert, RSA key)
    {
        DerSet attributes = new DerSet(new Asn1Encodable[]
        {
            new CmsAttribute(PkcsObjectIdentifiers.Pkcs9AtContentType, new DerSet(PkcsObjectIdentifiers.Data)),
            new CmsAttribute(PkcsObjectIdentifiers.Pkcs9AtSigningTime, new DerSet(new CmsTime(DateTime.UtcNow))),
            new CmsAttribute(PkcsObjectIdentifiers.Pkcs9AtMessageDigest, new DerSet(new DerOctetString(digest))),
        });
        byte[] signature = key.SignData(attributes.GetEncoded(Asn1Encodable.Der), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);

        X509CertificateStructure certificate = X509CertificateStructure.GetInstance(cert.RawData);
        AlgorithmIdentifier sha1 = new AlgorithmIdentifier(OiwObjectIdentifiers.IdSha1, DerNull.Instance);
        SignerInfo signer = new SignerInfo(
            new SignerIdentifier(new IssuerAndSerialNumber(certificate.Issuer, certificate.SerialNumber)),
            sha1,
            attributes,
            new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
            new DerOctetString(signature),
            null);
        SignedData signed = new SignedData(
            new DerSet(sha1),
            new ContentInfo(PkcsObjectIdentifiers.Data, null),
            new DerSet(certificate),
            null,
            new DerSet(signer));
        return new ContentInfo(PkcsObjectIdentifiers.SignedData, signed).GetEncoded(Asn1Encodable.Der);
    }

    // The seal PNG: the file given, else the stand-in server's 111 seal found above the program,
    // else a red ring drawn here.
    static byte[] LoadSeal(string path)
    {
        if (path != null)
        {
            Console.WriteLine($"seal: {Path.GetFullPath(path)}");
            return File.ReadAllBytes(path);
        }
        for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            string file = Path.Combine(dir.FullName, "stubs", "StandInServer", "data", "111", "seal.png");
            if (File.Exists(file))
            {
                Console.WriteLine($"seal: {file}");
                return File.ReadAllBytes(file);
            }
        }
        Console.WriteLine("seal: drawn (red ring)");
        return DrawSeal(200);
    }

    static byte[] DrawSeal(int size)
    {
        byte[] raw = new byte[size * (size * 4 + 1)];
        double c = (size - 1) / 2.0;
        for (int y = 0; y < size; y++)
        {
            int row = y * (size * 4 + 1);
            for (int x = 0; x < size; x++)
            {
                double r = Math.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                bool red = (r <= c && r >= c - 8) || r <= c / 5;
                int p = row + 1 + x * 4;
                raw[p] = red ? (byte)220 : (byte)0;
                raw[p + 3] = red ? (byte)255 : (byte)0;
            }
        }
        using MemoryStream png = new MemoryStream();
        png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
        byte[] header = new byte[13];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header, size);
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), size);
        header[8] = 8; // bit depth
        header[9] = 6; // RGBA
        Chunk(png, "IHDR", header);
        using (MemoryStream z = new MemoryStream())
        {
            using (System.IO.Compression.ZLibStream deflate = new System.IO.Compression.ZLibStream(z, System.IO.Compression.CompressionLevel.Optimal, true))
                deflate.Write(raw);
            Chunk(png, "IDAT", z.ToArray());
        }
        Chunk(png, "IEND", Array.Empty<byte>());
        return png.ToArray();
    }

    static void Chunk(Stream png, string type, byte[] data)
    {
        byte[] head = new byte[8];
        System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
        Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
        png.Write(head);
        png.Write(data);
        uint crc = 0xFFFFFFFF;
        foreach (byte b in head.AsSpan(4).ToArray().Concat(data))
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
        }
        byte[] tail = new byte[4];
        System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(tail, ~crc);
        png.Write(tail);
    }
}
