/*
 * Tests AccessTokenParser.ParseToken, which takes a colon-separated token made of a version, a
 * provider name and a JSON object of credentials. One data-driven test feeds in malformed tokens
 * and expects each one to raise AccessTokenException. The other test parses a well-formed token
 * and checks the four credential properties on the returned AccessToken. Each test creates its own
 * parser, so the tests share no state.
 */
using NUnit.Framework;
using NorroFen.SudoVpnProviderExe;

namespace NorroFen.SudoVpnProviderTests
{
    [TestFixture]
    public class AccessTokenParserTests
    {
        /// <summary>
        /// Each case breaks one part of an otherwise valid token: a non-numeric version "A", too
        /// few segments, an unknown provider, version 2, an empty version, an empty provider and an
        /// empty JSON part. The last case uses PascalCase keys, so the parser is expected to match
        /// key names case-sensitively.
        /// </summary>
        [Test]
        [TestCase("A:ZALNEVEL:{ \"clientApiKey\": \"1234\", \"authSuffix\": \"@telravio\", \"username\": \"tester\", \"password\": \"testing\"}")]
        [TestCase("1:wrong-format")]
        [TestCase("1:WRONGPROVIDER:{ \"clientApiKey\": \"1234\", \"authSuffix\": \"@telravio\", \"username\": \"tester\", \"password\": \"testing\"}")]
        [TestCase("2:ZALNEVEL:{ \"clientApiKey\": \"1234\", \"authSuffix\": \"@telravio\", \"username\": \"tester\", \"password\": \"testing\"}")]
        [TestCase(":ZALNEVEL:{ \"clientApiKey\": \"1234\", \"authSuffix\": \"@telravio\", \"username\": \"tester\", \"password\": \"testing\"}")]
        [TestCase("1::{ \"clientApiKey\": \"1234\", \"authSuffix\": \"@telravio\", \"username\": \"tester\", \"password\": \"testing\"}")]
        [TestCase("1:ZALNEVEL:")]
        [TestCase("1:ZALNEVEL:{ \"ClientApiKey\": \"1234\", \"AuthSuffix\": \"@telravio\", \"Username\": \"tester\", \"Password\": \"testing\"}")]
        public void ParseToken_throws_when_incorrect_format(string token)
        {
            var parser = new AccessTokenParser();
            // Assert.Throws passes only on this exact exception type, so a derived type, any other
            // exception or no exception fails the case.
            Assert.Throws<AccessTokenException>(() =>
                {
                    parser.ParseToken(token);
                }
            );
        }
        [Test]
        public void ParseToken_successfully_parses_token()
        {
            AccessTokenParser parser = new AccessTokenParser();
            // The only accepted form here is version 1 with provider ZALNEVEL and camelCase
            // credential keys.
            string token = "1:ZALNEVEL:{ \"clientApiKey\": \"1234\", \"authSuffix\": \"@telravio\", \"username\": \"tester\", \"password\": \"testing\"}";
            AccessToken accessToken = parser.ParseToken(token);
            // Assert.That with a bare bool reports only a failure, not the actual value.
            Assert.That(accessToken.ClientApiKey == "1234");
            Assert.That(accessToken.AuthSuffix == "@telravio");
            Assert.That(accessToken.Username == "tester");
            Assert.That(accessToken.Password == "testing");
        }
    }
}
