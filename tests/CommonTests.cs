/*
 * Checks that Common counts only ASCII digits as numeric and that XmlEscape drops what XML cannot
 * hold.
 */
using Xunit;

namespace WindowsPhoneCommands.Tests
{
    public class CommonTests
    {
        [Fact]
        public void NumericBoxesTakeAsciiDigitsOnly()
        {
            Assert.True(Common.ValidNumericChars("2014"));
            Assert.False(Common.ValidNumericChars("\uFF11"));
            Assert.False(Common.ValidNumericChars("\u0663"));
        }

        [Fact]
        public void XmlEscapeKeepsSurrogatePairsAndDropsWhatXmlCannotHold()
        {
            Assert.Equal("Tip \U0001F600 Calc", Common.XmlEscape("Tip \U0001F600 Calc"));
            // An unpaired high surrogate, the control U+0001 and an unpaired low surrogate are all
            // removed, leaving ab.
            Assert.Equal("ab", Common.XmlEscape("a\uD83D\u0001b\uDE00"));
        }
    }
}
