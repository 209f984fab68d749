/*
 * Drives the account pages over HTTP through clients from the shared Site: registration, sign-in
 * with return addresses, sign-out, email confirmation for a new mentor, and which layout links
 * each role sees. Each test makes its own address with NewEmail, so tests that share one database
 * do not collide on a taken name. SignedIn reads sign-in state from the server's answer rather
 * than from cookies. The clients report redirects instead of following them, since several asserts
 * check a 302 and its Location header.
 */
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using static DrateNo.ZENMEZO.ProofOfIdea.Tests.Site;

namespace DrateNo.ZENMEZO.ProofOfIdea.Tests
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another and hands each of them the Site
    /// through its constructor.
    /// </summary>
    [Collection("site")]
    public class AccountTests
    {
        private readonly Site site;

        public AccountTests(Site site)
        {
            this.site = site;
        }

        /// <summary>
        /// A visitor asking for /Profile gets 302 Found to the login page, as HomeTests pins, so
        /// any other status counts as signed in.
        /// </summary>
        private static async Task<bool> SignedIn(HttpClient client)
        {
            return (await client.GetAsync("/Profile")).StatusCode != HttpStatusCode.Found;
        }

        [Fact]
        public async Task SignUpSignsInAndRefusesTakenEmail()
        {
            var email = NewEmail();
            var client = await site.Register(email);
            Assert.True(await SignedIn(client));

            var again = site.Client();
            // A fresh client tries the address registered above; the form comes back with the
            // error and no session is started.
            var response = await PostForm(again, "/Account/Register", "/Account/Register", Form("Email", email, "Password", "x", "ConfirmPassword", "x"));
            Assert.Contains("is already taken", await response.Content.ReadAsStringAsync());
            Assert.False(await SignedIn(again));
        }

        [Fact]
        public async Task SignUpRefusesDifferentPasswords()
        {
            var client = site.Client();
            var response = await PostForm(client, "/Account/Register", "/Account/Register", Form("Email", NewEmail(), "Password", "a", "ConfirmPassword", "b"));
            Assert.Contains("The passwords do not match.", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task SignInReturnsToLocalUrlAndRefusesWrongPassword()
        {
            var email = NewEmail();
            await site.Register(email);

            var wrong = site.Client();
            var response = await PostForm(wrong, "/Account/Login", "/Account/Login", Form("Email", email, "Password", "wrong"));
            Assert.Contains("Invalid login attempt.", await response.Content.ReadAsStringAsync());
            Assert.False(await SignedIn(wrong));

            var client = site.Client();
            // A local ReturnUrl becomes the redirect target after sign-in, while one naming
            // another host is replaced by the site root.
            response = await PostForm(client, "/Account/Login", "/Account/Login?ReturnUrl=%2FCompany%2FList", Form("Email", email, "Password", "pw"));
            Assert.Equal("/Company/List", response.Headers.Location.OriginalString);
            response = await PostForm(client, "/Account/Login", "/Account/Login?ReturnUrl=http%3A%2F%2Fexample.com%2F", Form("Email", email, "Password", "pw"));
            Assert.Equal("/", response.Headers.Location.OriginalString);
        }

        [Fact]
        public async Task SignOutEndsTheSession()
        {
            var client = await site.Register(NewEmail());
            await PostForm(client, "/", "/Account/LogOff", Form());
            Assert.False(await SignedIn(client));
        }

        [Fact]
        public async Task NewMentorConfirmsEmailAndSetsPassword()
        {
            var admin = await site.SignIn(AdminEmail, AdminPassword);
            var email = NewEmail();
            await admin.PostAsync("/Mentor/Create", new FormUrlEncodedContent(Form("Email", email, "FirstName", "Mia")));
            // The confirmation link is cut from the last mail to the new mentor, keeping only path
            // and query so it can be requested on the test host.
            var link = Regex.Match(site.LastMailTo(email), "href=\"http://[^/]+(/Account/ConfirmEmail[^\"]+)\"").Groups[1].Value;

            // Replacing everything after code= with a made-up value must fail token validation.
            var wrong = await site.Client().GetAsync(Regex.Replace(link, "code=.*", "code=abc"));
            Assert.Contains("Invalid token.", await wrong.Content.ReadAsStringAsync());

            var mentor = site.Client();
            // Posting a new password to the valid link answers with a redirect and leaves the
            // mentor signed in; the later SignIn uses that password.
            var response = await PostForm(mentor, link, link, Form("Password", "mpw", "ConfirmPassword", "mpw"));
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.True(await SignedIn(mentor));
            await site.SignIn(email, "mpw");
        }

        [Fact]
        public async Task LayoutShowsLinksByRole()
        {
            var visitor = await site.Client().GetStringAsync("/");
            Assert.Contains("/Account/Register", visitor);
            Assert.DoesNotContain("/Profile", visitor);

            var member = await site.Register(NewEmail());
            var page = await member.GetStringAsync("/");
            foreach (var link in new[] { "/Profile", "/Company/List", "/Tasks", "/Mail/Inbox", "/POI", "/Mentor", "/Cluster" })
                Assert.Contains("href=\"" + link + "\"", page);
            Assert.DoesNotContain("/Administration", page);
            // The member neither sees the Administration link nor reaches the page, which answers
            // 302 Found for them and 200 OK for the super admin.
            Assert.Equal(HttpStatusCode.Found, (await member.GetAsync("/Administration")).StatusCode);

            var admin = await site.SignIn(AdminEmail, AdminPassword);
            Assert.Contains("href=\"/Administration\"", await admin.GetStringAsync("/"));
            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/Administration")).StatusCode);
        }
    }
}
