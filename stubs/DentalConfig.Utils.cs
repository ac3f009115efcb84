// Stand-in for the host program's DentalConfig.Utils library, which can't be had. Only the members
// the tooth selection control calls are here.
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Media;

namespace DentalConfig.Utils
{
    public static class Appearence
    {
        /// <summary>
        /// The installed font family of that name, or null when it isn't installed.
        /// </summary>
        public static FontFamily GetFont(string name)
        {
            return Fonts.SystemFontFamilies.FirstOrDefault(f => string.Equals(f.Source, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public static class ExceptionHelper
    {
        public static string GetExceptionMessageIncludingInnerExceptions(Exception exception)
        {
            var text = new StringBuilder();
            for (Exception e = exception; e != null; e = e.InnerException)
            {
                if (text.Length > 0)
                    text.Append(" -> ");
                text.Append(e.Message);
            }
            return text.ToString();
        }
    }

    public static class CommandLineUtils
    {
        /// <summary>
        /// The value of key=value or key:value (with -, -- or / before the key, and the value in
        /// quotes when it holds spaces); null when the key isn't given.
        /// </summary>
        public static string ParseValueFromCommandLine(string commandLine, string key)
        {
            Match match = Regex.Match(commandLine ?? string.Empty,
                @"(?:^|\s)(?:--|-|/)?" + Regex.Escape(key) + @"[=:](?:""([^""]*)""|(\S+))",
                RegexOptions.IgnoreCase);
            if (!match.Success)
                return null;
            return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
        }
    }
}
