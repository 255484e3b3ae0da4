using System;
using System.Xml;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class I18NStringTests
    {
        [Fact]
        public void FormatRendersNestedTextsAndRoundTripsThroughXml()
        {
            I18NString days = I18NString.Format("{0}, {1}", (I18NString)"Mon", I18NString.FromNativeString("Fri"));
            // Nested texts are rendered in place, and a format spec such as {2:0.0} is applied.
            I18NString text = I18NString.Format("Every {0} of every {1} week(s) at {2:0.0}", days, 2, 1.5);

            Assert.Equal("Every Mon, Fri of every 2 week(s) at 1.5", text.ToString());

            XmlDocument doc = new XmlDocument();
            I18NString copy = I18NString.FromXml(text.ToXml(doc, "Text"));
            Assert.Equal(text.ToString(), copy.ToString());
            // The result is localizable because its format string was written in the code,
            // although one nested part is native.
            Assert.True(copy.IsLocalizable);
        }

        [Fact]
        public void OnlyTextsWrittenInTheCodeAreLocalizable()
        {
            XmlDocument doc = new XmlDocument();
            I18NString native = I18NString.FromXml(I18NString.FromNativeString("disk {0}").ToXml(doc, "Text"));

            Assert.False(native.IsLocalizable);
            Assert.Equal("disk {0}", native.ToString());
            Assert.True(((I18NString)"written here").IsLocalizable);
            // A null string converts to null, not to an empty text.
            Assert.Null((I18NString)(string)null);
        }
    }
}
