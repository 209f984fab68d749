/*
 * Checks that the home pages answer 200 OK with their text and that a protected page sends a
 * visitor to login.
 */
using System.Net;
using System.Threading.Tasks;

namespace DrateNo.ZENMEZO.ProofOfIdea.Tests
{
    [Collection("site")]
    public class HomeTests
    {
        private readonly Site site;

        public HomeTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// xUnit runs the method once per InlineData row, passing the address and the text it must
        /// contain.
        /// </summary>
        [Theory]
        [InlineData("/", "Welcome to ZENMEZO")]
        [InlineData("/Home/About", "Your application description page.")]
        [InlineData("/Home/Contact", "Your contact page.")]
        public async Task PagesAnswerWithTheirText(string page, string text)
        {
            var response = await site.Client().GetAsync(page);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains(text, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task AuthorizePageSendsVisitorToLogin()
        {
            var response = await site.Client().GetAsync("/Profile");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // The redirect keeps the requested path in ReturnUrl, escaped with lower-case hex as
            // "%2f".
            Assert.Equal("/Account/Login?ReturnUrl=%2fProfile", response.Headers.Location.OriginalString);
        }
    }
}
