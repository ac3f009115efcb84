/*
 * Turns a dongle id into its CD string by hashing the ASCII text "{id{" (the decimal id between
 * braces) with SHA-256, then returning the 64 uppercase hex digits without separators.
 */
using System.Security.Cryptography;
using System.Text;

namespace WPFToothSelectionControlv2
{
    internal class DongleUtils
    {
        internal static string CalculateCD(uint i)
        {
            Encoding ascii = Encoding.ASCII;

            byte[] hashValue;
            byte[] message;
            string cd;
            SHA256 hashString = SHA256.Create();

            cd = "{" + i.ToString() + "{";
            message = ascii.GetBytes(cd);
            hashValue = hashString.ComputeHash(message);
            cd = System.BitConverter.ToString(hashValue);
            cd = cd.Replace("-", "");

            return cd;
        }
    }
}
