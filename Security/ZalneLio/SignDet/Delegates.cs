namespace ZalneLio.SignDet
{
    /// <summary>Shows a message of the signing in progress.</summary>
    public delegate void Delegate_Display(string message);

    /// <summary>Progress of a signing run: file i of total.</summary>
    public delegate void Delegate_General(int i, int total);

    /// <summary>Gives the data to sign of a document.</summary>
    public delegate string Delegate_GetDigest(byte[] document);

    /// <summary>Gives the data to sign of a document.</summary>
    public delegate string GetDigestFromDoc(byte[] document);
}
