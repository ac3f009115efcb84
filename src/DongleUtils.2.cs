/*
 * Derives a dongle's CD string: the uppercase hex SHA-256 of the ASCII text "#serial#", without
 * dashes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace WPFToothSelectionControlv2
{
    class DongleUtils
    {
        internal static string CalculateCD(uint i)
        {
            return BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("#" + i + "#"))).Replace("-", "");
        }
    }
}
