using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Pridevio.GBS;
using Pridevio.GBS.Ses.V4;
using Xunit;
using ZalneLio.API;

namespace Security.Tests
{
    // The OFD seal provider (OES_*) on the stand-in key, and the GB/T 38540 V4 structures. The constructor and the
    // gated calls stop at the licence check (no licence is made); seals are made here as GBESe lays them out
    // (its seal-maker PFX is a placeholder).
    public class OfdApiTests
    {
        readonly StandInKey key = new StandInKey();
        /// <summary>
        /// Read once. This is the same image the key holds as picture 11 in the other groups.
        /// </summary>
        static readonly byte[] Png = File.ReadAllBytes(Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png"));
        /// <summary>
        /// Read on every use. UTCEKACI_DIR must be set, or Path.Combine throws on the null.
        /// </summary>
        static byte[] Cert => File.ReadAllBytes(Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR"), "cert.der"));

        // An SES_Seal: header, id, properties (the key's certificate), picture; the maker's certificate, algorithm, signature.
        static SeSeal Seal()
        {
            // The header: the IA5 "ES", version 4, and the vendor id that OES_GetSealInfo returns.
            var header = new DerSequence(new DerIA5String("ES"), new DerInteger(4), new DerIA5String("PRIDEVIO"));
            // Fixed times make every Seal() call encode to the same bytes.
            var made = new DerGeneralizedTime(new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc));
            // Type 11 and the name come back from OES_GetSealInfo. The certificate list holds the
            // one DER certificate.
            var property = new DerSequence(new DerInteger(11), new DerUtf8String("公章"), new DerInteger(1), new DerSequence(new DerOctetString(Cert)),
                made, made, new DerGeneralizedTime(new DateTime(2029, 1, 2, 3, 4, 5, DateTimeKind.Utc)));
            // 40 × 40 is the picture's size, returned by OES_GetSealImage as width and height.
            var picture = new SesPictureInfo("png", Png, 40, 40);
            var info = new DerSequence(header, new DerIA5String("seal0001"), property, picture);
            // The three signature bytes are checked neither by the parsers nor by the ungated
            // calls tested here.
            return SeSeal.GetInstance(new DerSequence(info, new DerOctetString(Cert), new DerObjectIdentifier("1.2.840.113549.1.1.5"), new DerBitString(new byte[] { 1, 2, 3 })));
        }

        [Fact]
        public void SesStructuresEncodeAndParseBack()
        {
            byte[] seal = Seal().GetEncoded();
            SeSeal parsed = GBESe.ParseGBSealV4(Convert.ToBase64String(seal));
            // The round trip must be byte-exact.
            Assert.Equal(seal, parsed.GetEncoded());
            Assert.Equal("seal0001", parsed.SealInfo.EsId.GetString());
            Assert.Equal(Png, parsed.SealInfo.Picture.Data.GetOctets());

            // 32 zero bytes stand for the data hash. The time is a GeneralizedTime string.
            DerSequence tbs = GBESe.GetTbsSign(seal, new byte[32], "doc.ofd", "20260102030405Z");
            // A null timestamp must come back as none.
            byte[] sign = GBESe.GetSeSign(tbs, Cert, "1.2.840.113549.1.1.5", new byte[] { 4, 5 }, null).GetEncoded();
            SeSign seSign = GBESe.ParseGBSignV4(Convert.ToBase64String(sign));
            Assert.Equal(sign, seSign.GetEncoded());
            TbsSign tbsSign = GBESe.ParseGBTbsSignV4(seSign.ToSign);
            Assert.Equal(seal, tbsSign.Eseal.GetEncoded());
            Assert.Equal("doc.ofd", tbsSign.PropertyInfo.GetString());
            Assert.Null(seSign.TimeStamp);
        }

        [Fact]
        public void UngatedCallsWorkOnTheStandInKey()
        {
            string name, company, version, extend;
            Assert.Equal(0, OfdApi.OES_GetProviderInfo(out name, out company, out version, out extend));
            Assert.Equal(new[] { "ZALNELIO", "BRADEREX", "V1.0" }, new[] { name, company, version });

            string seal = Convert.ToBase64String(Seal().GetEncoded());
            string id, sealVersion, vid, type, sealName, start, end, signed, signer, method;
            System.Collections.Generic.List<string> certs;
            Assert.Equal(0, OfdApi.OES_GetSealInfo(seal, out id, out sealVersion, out vid, out type, out sealName, out certs, out start, out end, out signed, out signer, out method));
            Assert.Equal(new[] { "seal0001", "4", "PRIDEVIO", "11", "公章", "1.2.840.113549.1.1.5" }, new[] { id, sealVersion, vid, type, sealName, method });
            // The certificate list returns the certificate's subject name, not its encoding.
            Assert.Equal(new[] { "示例公司测试章" }, certs);
            Assert.Equal("示例公司测试章", signer);

            string image; int width, height;
            Assert.Equal(0, OfdApi.OES_GetSealImage(seal, 0, out image, out width, out height));
            Assert.Equal(Png, Convert.FromBase64String(image));
            Assert.Equal(new[] { 40, 40 }, new[] { width, height });
            // A signature wrapping the seal; OES_GetSignImage returns the picture of the seal
            // inside it.
            string sign = Convert.ToBase64String(GBESe.GetSeSign(GBESe.GetTbsSign(Seal().GetEncoded(), new byte[32], "doc.ofd", "20260102030405Z"), Cert, "1.2.840.113549.1.1.5", new byte[] { 4 }, null).GetEncoded());
            Assert.Equal(0, OfdApi.OES_GetSignImage(sign, 0, out image, out width, out height));
            Assert.Equal(Png, Convert.FromBase64String(image));
            // Input that does not parse gives 0x40000000 instead of throwing.
            Assert.Equal(0x40000000, OfdApi.OES_GetSealImage("not a seal", 0, out image, out width, out height));

            string time, message;
            Assert.Equal(0, OfdApi.OES_GetSignDateTime(out time));
            // Fourteen digits and a Z, for example "20260102030405Z".
            Assert.Matches("^[0-9]{14}Z$", time);
            Assert.Equal(0, OfdApi.OES_GetErrMessage("0x05100000", out message));
            Assert.False(string.IsNullOrEmpty(message));

            Assert.Equal(0, OfdApi.OES_CheckKeyPin(StandInKey.Pin));
            Assert.NotEqual(0, OfdApi.OES_CheckKeyPin("00000000"));
        }

        [Fact]
        public void TheConstructorAndGatedCallsStopAtTheLicenceCheck()
        {
            Assert.Equal("Liceness is Invalid or Expired", Assert.ThrowsAny<Exception>(() => new OfdApi("lic")).Message);
            string method;
            // Cleared first, so the call does not start from a value another test left in this
            // static.
            Pridevio.Entities.UtcEUkey.CertAlg = null;
            Assert.Equal("Liceness is Invalid or Expired", Assert.ThrowsAny<Exception>(() => OfdApi.OES_GetSignMethod(out method)).Message);
            string value;
            System.Collections.Generic.List<string> seals;
            int length;
            // Even empty arguments get the licence message, so the licence check comes before any
            // argument check.
            foreach (Action gated in new Action[] {
                () => OfdApi.OES_GetSealList(out seals, out length), () => OfdApi.OES_GetSeal("seal0001", out value),
                () => OfdApi.OES_Digest("ZGF0YQ==", "SM3", out value), () => OfdApi.OES_Verify("", "", "", "", "", 0),
                () => OfdApi.OES_Sign("seal0001", "doc.ofd", "ZGF0YQ==", "1.2.156.10197.1.501", "20260102030405Z", out value) })
            {
                Assert.Equal("Liceness is Invalid or Expired", Assert.ThrowsAny<Exception>(gated).Message);
            }
        }
    }
}
