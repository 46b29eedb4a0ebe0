namespace Tallavel.Access.DomainLogic.Miscellaneous
{
    /// <summary>
    /// Algorithm of ExtensionMethods.Encrypt/Decrypt: RSA with a key container named by the key,
    /// or AES-CBC with the key as its bytes.
    /// </summary>
    public enum EncryptionAlgorithm
    {
        Rsa,
        Aes
    }
}
