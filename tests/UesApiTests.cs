/*
 * Checks the JSON replies of the UES API. The gated calls on UAEKey and UESealAPI all return the
 * same refusal code with a null Result, while GetVerType answers "0" with a digit and the assembly
 * version.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UES.API;
using Xunit;

namespace Security.Tests
{
    // The UES API: every job stops at its licence check (no licence is made), whose refusal is the result;
    // GetVerType is not gated.
    public class UesApiTests
    {
        readonly StandInKey key = new StandInKey();

        [Fact]
        public void GatedCallsAreRefusedAtTheLicenceCheck()
        {
            var key = new UAEKey();
            var pin = new Dictionary<string, object> { { "keyPin", StandInKey.Pin }, { "single", true } };
            foreach (string result in new[] { key.DKC7010(pin), key.DKC7012(pin), key.GetX509Cert(true), new UESealAPI().ESKP5105(pin) })
            {
                Assert.Equal("0x25000001", (string)JObject.Parse(result)["Code"]);
                // A missing Result key would throw here rather than pass, so the reply must carry
                // Result as an explicit null.
                Assert.Null(JObject.Parse(result)["Result"].ToObject<object>());
            }
        }

        [Fact]
        public void GetVerTypeGivesTheClientsDigitAndVersion()
        {
            JObject ver = JObject.Parse(new UAEKey().GetVerType());
            Assert.Equal("0", (string)ver["Code"]);
            // Either value is accepted, so the test holds whether the host runs 32- or 64-bit.
            Assert.Contains((string)ver["Result"]["Digit"], new[] { "32", "64" });
            // This must match the UAEKey assembly's full four-part version string.
            Assert.Equal(typeof(UAEKey).Assembly.GetName().Version.ToString(), (string)ver["Result"]["Version"]);
        }
    }
}
