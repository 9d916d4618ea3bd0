namespace EASendMail
{
    /// <summary>
    /// Enumerate EncryptionAlgorithmType values for S/MIME
    /// </summary>
    public enum EncryptionAlgorithmType
    {
        /// <summary>
        /// ENCRYPTION_ALGORITHM_RC2
        /// </summary>
        ENCRYPTION_ALGORITHM_RC2,
        /// <summary>
        /// ENCRYPTION_ALGORITHM_RC4
        /// </summary>
        ENCRYPTION_ALGORITHM_RC4,
        /// <summary>
        /// ENCRYPTION_ALGORITHM_DES
        /// </summary>
        ENCRYPTION_ALGORITHM_DES,
        /// <summary>
        /// ENCRYPTION_ALGORITHM_3DES
        /// </summary>
        ENCRYPTION_ALGORITHM_3DES
    }
}
