/*
 * Signals that EncryptDecrypt could not restore data, and can carry the cryptographic error behind
 * it.
 */
using System;

namespace LabelCreator.Utils
{
    [Serializable]
    public class DecryptErrorException : Exception
    {
        public DecryptErrorException(Exception innerException) : base("Decrypt error", innerException) { }

        public DecryptErrorException() : base("Decrypt error") { }
    }
}
