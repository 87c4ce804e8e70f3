using System.Security.Cryptography;

namespace MasterData.Utilities.Helpers
{
    public static class EncryptionHelper
    {
        /// <summary>
        /// A random string of letters and digits, used as a batch's job id.
        /// </summary>
        public static string RandomString(int length)
        {
            return RandomNumberGenerator.GetString("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789", length);
        }
    }
}
