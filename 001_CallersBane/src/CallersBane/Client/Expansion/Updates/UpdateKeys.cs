namespace CallersBane.Client.Expansion.Updates
{
    /// <summary>
    /// The RSA public keys the update client trusts, in the .NET RSAParameters XML form, whitespace
    /// collapsed.
    /// </summary>
    public static class UpdateKeys
    {
        /// <summary>The key signing releases today.</summary>
        public const string Release2026 = "<RSAKeyValue><Modulus>s0PIJvzS4EIdAy7NCWGEoAomWtnBRLmxQYxESJnvuuO0L4lYbkXTvzvrtC605DS3NNLabjyBU4nz9kTCPuFQhBH1lIDn17jDUI+ACBfjkenUB6lyZceFv3U+bcri3i+0euc0o6A02jeBc84FPm9wKBjKaYTdLtAbS8+4ECyNefUAO8iR9fsa4Zfc7rwTQDtEp1AR5XjzSCmP0NaBcNEiwraqP8pIKPtdOswFFjNI78vWYqK3IdXK9paxcH1O4j6PL72ievxyUuV+vhAIOSEj5ZSHgNgRtSv/Eukiwj8IMQT0wYp0FNCE8+gtpOSPV3MTR+CA3EQDl6SovfaUV3iZnx2azeOEibtL3KUeQsP9AM3yCgU1hBHPmdsK/pRX2di8L2u9H6FwJ5LTsCfZs0P3VDBMz1HqDTxfw7cer6iqw3sB4EMKQRh0ekEMu+UHqYK9DNsd89iFOUZ3H55iCDEC89cu5hGPlKYl2yEdMQP/auVrA92ZHwHN/l+sxLZCLhoZ</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>Every trusted key, current first.</summary>
        public static string[] Trusted()
        {
            // Holds a single key for now; readers take it in order, current first.
            return new string[] { Release2026 };
        }
    }
}
