/*
 * Checks the add-in's password strength rating and its random password generator. The score of a
 * sample password is pinned to an exact value, and the strength texts are checked against the
 * add-in's resource strings. For no password, no strength text is given. A generated password is
 * checked for its length and for the number of characters that are neither letters nor digits.
 */
using System.Linq;
using VelreLia.AddIn.Express.VM;
using Xunit;

namespace VelreLia.AddIn.Express.Tests
{
    [Collection("Addin")]
    public class PasswordGeneratorTests
    {
        public PasswordGeneratorTests(AddinFixture fixture)
        {
        }

        [Fact]
        public void ScoresAndRatesWithTheAddinsTexts()
        {
            var generator = new PasswordGenerator();

            // The worked example of the generator: 68 in additions, 14 in deductions.
            PasswordStrengthResult result = generator.CheckPassword("Password1");
            // The score is the additions less the deductions, and 54 is rated Good.
            Assert.Equal(54, result.Score);
            Assert.Equal(AddinResource.Good, result.Strength);

            Assert.Equal(AddinResource.VeryWeak, generator.CheckPassword("aaaa").Strength);
            // A null password is scored without throwing, and it carries no strength text at all.
            Assert.Null(generator.CheckPassword(null).Strength);
        }

        [Fact]
        public void GeneratedPasswordsAreTwelveCharactersWithFourSymbols()
        {
            string password = new PasswordGenerator().GenerateRandomPassword();

            Assert.Equal(12, password.Length);
            // At least four characters of the twelve must be neither letters nor digits.
            Assert.True(password.Count(c => !char.IsLetterOrDigit(c)) >= 4);
        }
    }
}
