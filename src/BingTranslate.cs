// SKELETON (issue 4 fills it)
using System;

namespace WindowsPhoneCommands
{
    internal static class BingTranslate
    {
        public static string TranslateText(string text, string from, string to, out string errmsg) { throw new NotImplementedException(); }
    }
}
