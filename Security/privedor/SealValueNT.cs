namespace privedor
{
    /// <summary>
    /// SealValue without the type, for the lists that leave it out.
    /// </summary>
    public class SealValueNT
    {
        public string id { get; set; }

        public string name { get; set; }

        public string value { get; set; }
    }
}
