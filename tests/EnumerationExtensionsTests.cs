/*
 * Checks the enum extensions on a two-member enum in which one member has a Description attribute.
 */
using System;
using System.ComponentModel;
using Common.Extensions;
using Xunit;

namespace Common.Tests
{
    public class EnumerationExtensionsTests
    {
        enum Shade
        {
            [Description("Dark red")]
            Red = 1,
            Green = 2
        }

        [Fact]
        public void TextAndDescriptionRules()
        {
            // ToEnumNullable gives null for empty text, null and undefined numbers, and it matches
            // names only with exact case.
            Assert.Null("".ToEnumNullable<Shade>());
            Assert.Null(((string)null).ToEnumNullable<Shade>());
            Assert.Equal(Shade.Red, "1".ToEnumNullable<Shade>());
            Assert.Null("99".ToEnumNullable<Shade>());
            Assert.Equal(Shade.Green, "Green".ToEnumNullable<Shade>());
            Assert.Null("green".ToEnumNullable<Shade>());

            Assert.Equal(Shade.Green, "Green".ToEnum<Shade>());
            Assert.Throws<ArgumentException>(() => "Blue".ToEnum<Shade>());

            // Description gives the attribute's text, otherwise the member name, otherwise the
            // number for an undefined value.
            Assert.Equal("Dark red", Shade.Red.Description());
            Assert.Equal("Green", Shade.Green.Description());
            Assert.Equal("3", ((Shade)3).Description());
        }
    }
}
