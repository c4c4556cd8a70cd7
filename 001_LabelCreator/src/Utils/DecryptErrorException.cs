using System;

namespace LabelCreator.Utils
{
    [Serializable]
    public class DecryptErrorException : Exception
    {
        /// <summary>
        /// Wraps the underlying failure, such as a padding error from the decryptor.
        /// </summary>
        public DecryptErrorException(Exception innerExcepion) : base("Decrypt error", innerExcepion) { }

        public DecryptErrorException() : base("Decrypt error") { }
    }
}
