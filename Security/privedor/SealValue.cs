namespace privedor
{
    /// <summary>
    /// One seal or signature image read from the key, as the seal lists carry it in JSON:
    /// id is the object label ("11" seal, "12" signature, or a seal number), value the image as
    /// Base64 (or "serial|ciphertext" for the encrypted forms), name and type come from the seal
    /// index (label "0").
    /// </summary>
    public class SealValue
    {
        public string id { get; set; }

        public string name { get; set; }

        public string value { get; set; }

        public string type { get; set; }
    }
}
