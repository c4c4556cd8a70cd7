/*
 * Calls library classes directly, without the host. It covers the camel-case model, EncryptDecrypt
 * round trips and failures, LabelFile editing of a temp file, and the prefix transformer. The
 * fixed key and IV are shared by the encryption tests, with OtherKey serving as the wrong key.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using LabelCreator.D365;
using LabelCreator.Models;
using LabelCreator.TextTransformers;
using LabelCreator.Utils;
using Xunit;

namespace LabelCreator.Tests
{
    /// <summary>Encryption, text transformers and the label file rules: the library's public classes called directly.</summary>
    public class LibraryTests
    {
        /// <summary>
        /// Bytes 1 to 32. OtherKey holds 2 to 33, so it differs from Key in every position.
        /// </summary>
        private static readonly byte[] Key = Enumerable.Range(1, 32).Select(n => (byte)n).ToArray();
        private static readonly byte[] OtherKey = Enumerable.Range(2, 32).Select(n => (byte)n).ToArray();
        /// <summary>
        /// Sixteen bytes, 100 to 115.
        /// </summary>
        private static readonly byte[] Iv = Enumerable.Range(100, 16).Select(n => (byte)n).ToArray();

        [Fact]
        public void PatternAndWordCountChangeBeforeAnyTextGiveAnEmptyResult()
        {
            var model = new CamelTextTransformationModel { WordsCount = 2, Pattern = "[^a-z ]" };
            // Setting the pattern and word count before any text gives an empty string, not null.
            Assert.Equal(string.Empty, model.Result);
        }

        [Fact]
        public void EncryptDecryptRoundTripsStringsAndBytes()
        {
            var secret = EncryptDecrypt.EncryptStringToBytes("Password 123", Key, Iv);
            Assert.Equal("Password 123", EncryptDecrypt.DecryptStringFromBytes(secret, Key, Iv));

            // 7 bytes: the hash takes one 4-byte block and a 3-byte tail.
            var data = Encoding.UTF8.GetBytes("abcdefg");
            var encrypted = EncryptDecrypt.EncryptBytes(data, Key, Iv);
            // The bytes after the first four must not equal the plain data, so the payload is not
            // stored as it came in.
            Assert.NotEqual(data, encrypted.Skip(4).Take(data.Length).ToArray());
            Assert.Equal(data, EncryptDecrypt.DecryptBytes(encrypted, Key, Iv));
        }

        [Fact]
        public void DecryptWithWrongKeyOrTruncatedInputRaisesDecryptError()
        {
            var secret = EncryptDecrypt.EncryptStringToBytes("Password 123", Key, Iv);
            Assert.Throws<DecryptErrorException>(() => EncryptDecrypt.DecryptStringFromBytes(secret, OtherKey, Iv));

            var encrypted = EncryptDecrypt.EncryptBytes(new byte[] { 1, 2, 3, 4, 5 }, Key, Iv);
            Assert.Throws<DecryptErrorException>(() => EncryptDecrypt.DecryptBytes(encrypted, OtherKey, Iv));
            // Three bytes are too few to decrypt, and that too ends in DecryptErrorException
            // rather than another exception.
            Assert.Throws<DecryptErrorException>(() => EncryptDecrypt.DecryptBytes(new byte[] { 1, 2, 3 }, Key, Iv));
        }

        [Fact]
        public void EncryptRejectsEmptyInputAndMissingKey()
        {
            // An empty string counts as missing input.
            Assert.Throws<System.ArgumentNullException>(() => EncryptDecrypt.EncryptStringToBytes(string.Empty, Key, Iv));
            Assert.Throws<System.ArgumentNullException>(() => EncryptDecrypt.EncryptBytes(new byte[] { 1 }, null, Iv));
        }

        [Fact]
        public void LabelFileAddsOnlyNewIdsAndUpdatesALabelUnderItsNewId()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "ABC1=Customer\nABC2=Order\n");
            try
            {
                var labelFile = new LabelFile { LabelFileId = "ABC" };
                labelFile.LoadLabels(path);
                // ABC1 already exists, so AddLabel leaves the file untouched.
                labelFile.AddLabel("ABC1", "Other text");
                Assert.Equal("ABC1=Customer\nABC2=Order\n", File.ReadAllText(path));

                // The entry keeps its place in the file but takes the new id and text.
                labelFile.UpdateLabel("ABC2", new AxLabel { LabelId = "ABC7", Text = "Sales order" });
                Assert.Equal("ABC1=Customer\nABC7=Sales order\n", File.ReadAllText(path));
                Assert.Equal("Sales order", labelFile.FindLabel("ABC7")?.Text);
                Assert.False(labelFile.IsLabelIdExist("ABC2"));
                Assert.True(labelFile.IsLabelTextExist("Sales order"));
                // The 7 comes from ABC7, and ABC1 is the only other id left.
                Assert.Equal(7, labelFile.GetLastLabelIdNum("ABC"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void PrefixTransformerJoinsPrefixAndTextAndReadsMissingAsEmpty()
        {
            var parameters = new TextTransformerParameters();
            parameters["text"] = "CustomerName";
            var transformer = new TextTransformerPrefix();
            // No prefix is set, so the missing value reads as empty and the text comes back alone.
            Assert.Equal("CustomerName", transformer.TransformText(parameters));

            // The key is set in upper case and found as "Prefix", so lookups ignore case.
            parameters["PREFIX"] = "My";
            Assert.Equal("MyCustomerName", transformer.TransformText(parameters));
            Assert.True(parameters.Defined("Prefix"));
            Assert.False(parameters.Defined("Postfix"));
        }
    }
}
