namespace JoinWebUI.Utilities
{
    /// <summary>
    /// Keys of the RTF→HTML local-storage cache; same keys as DataToMarkupComponent's own
    /// GenerateKey, which reads the entries written under these.
    /// </summary>
    public static class DataStorageHelper
    {
        /// <summary>"rtf_" + deterministic hash of the input; "" for empty input or hash 0.</summary>
        public static string GenerateKey(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;
            unchecked
            {
                // Two djb2-style accumulators: even characters feed the first, odd the second.
                int hash1 = (5381 << 16) + 5381;
                int hash2 = hash1;
                for (int i = 0; i < input.Length; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ input[i];
                    if (i == input.Length - 1)
                        break;
                    hash2 = ((hash2 << 5) + hash2) ^ input[i + 1];
                }
                int hash = hash1 + (hash2 * 1566083941);
                return hash == 0 ? string.Empty : $"rtf_{hash}";
            }
        }
    }
}
