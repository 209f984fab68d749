using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DrateNo.ZENMEZO.ProofOfIdea.Tests
{
    /// <summary>
    /// Starts the site with the README's start script on free ports, with a new database and mail
    /// folder, and drives it over HTTP.
    /// </summary>
    public sealed class Site : IDisposable
    {
        public const string AdminEmail = "admin@zenmezo.localhost";
        public const string AdminPassword = "Admin#2026";
        private static readonly string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        private readonly Process process;
        private readonly string folder = Directory.CreateTempSubdirectory("poi-test-").FullName;
        public readonly Uri BaseAddress;
        public string MailDir => Path.Combine(folder, "mail");

        public Site()
        {
            // The SMTP sink's port is fixed by Web.config's mail settings
            try
            {
                var smtp = new TcpListener(IPAddress.Loopback, 2525);
                smtp.Start();
                smtp.Stop();
            }
            catch (SocketException)
            {
                throw new InvalidOperationException("port 2525 (SMTP) is in use: stop the running site first");
            }
            var port = FreePort();
            BaseAddress = new Uri($"http://127.0.0.1:{port}/");
            var start = new ProcessStartInfo(Path.Combine(root, "start.sh")) { RedirectStandardOutput = true, RedirectStandardError = true };
            start.Environment["PORT"] = port.ToString();
            start.Environment["FASTCGI_PORT"] = FreePort().ToString();
            start.Environment["POI_DATA_DIR"] = Path.Combine(folder, "data");
            start.Environment["MAIL_DIR"] = MailDir;
            process = Process.Start(start);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            var client = Client();
            for (var i = 0; i < 120; i++)
            {
                try
                {
                    if (client.GetAsync("/").Result.StatusCode == HttpStatusCode.OK) return;
                }
                catch (AggregateException) { }
                System.Threading.Thread.Sleep(1000);
            }
            throw new InvalidOperationException("the site did not start");
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>A browser of its own: cookies kept, redirects not followed.</summary>
        public HttpClient Client()
        {
            var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
            return new HttpClient(handler) { BaseAddress = BaseAddress, Timeout = TimeSpan.FromSeconds(120) };
        }

        /// <summary>Posts a form with the anti-forgery token of the page that shows it.</summary>
        public static async Task<HttpResponseMessage> PostForm(HttpClient client, string page, string action, IEnumerable<KeyValuePair<string, string>> fields)
        {
            var html = await client.GetStringAsync(page);
            var values = new List<KeyValuePair<string, string>>(fields);
            var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"");
            if (token.Success) values.Add(new("__RequestVerificationToken", token.Groups[1].Value));
            return await client.PostAsync(action, new FormUrlEncodedContent(values));
        }

        /// <summary>Form fields from name, value pairs; a name may repeat.</summary>
        public static List<KeyValuePair<string, string>> Form(params string[] pairs)
        {
            var form = new List<KeyValuePair<string, string>>();
            for (var i = 0; i < pairs.Length; i += 2) form.Add(new(pairs[i], pairs[i + 1]));
            return form;
        }

        /// <summary>A client signed in with the given account.</summary>
        public async Task<HttpClient> SignIn(string email, string password)
        {
            var client = Client();
            var response = await PostForm(client, "/Account/Login", "/Account/Login", Form("Email", email, "Password", password));
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            return client;
        }

        /// <summary>A client signed in with a new account (user name and e-mail alike).</summary>
        public async Task<HttpClient> Register(string email)
        {
            var client = Client();
            var response = await PostForm(client, "/Account/Register", "/Account/Register", Form("Email", email, "Password", "pw", "ConfirmPassword", "pw"));
            Assert.Equal("/Profile", response.Headers.Location?.OriginalString);
            return client;
        }

        public static string NewEmail() => Guid.NewGuid().ToString("N") + "@test.localhost";

        /// <summary>The texts of the mails sent to the address, oldest first.</summary>
        public List<string> MailsTo(string email)
        {
            var found = new List<string>();
            foreach (var file in new DirectoryInfo(Path.Combine(MailDir, "new")).GetFiles().OrderBy(f => f.LastWriteTimeUtc))
            {
                var text = File.ReadAllText(file.FullName);
                if (text.Contains("To: " + email)) found.Add(text);
            }
            return found;
        }

        /// <summary>The text of the newest mail sent to the address.</summary>
        public string LastMailTo(string email) => MailsTo(email).LastOrDefault();

        /// <summary>Runs SQL on the site's database and returns what it prints.</summary>
        public string Sql(string sql)
        {
            var sqlite = Process.Start(new ProcessStartInfo("sqlite3", new[] { Path.Combine(folder, "data", "ProofOfIdea.sqlite"), sql }) { RedirectStandardOutput = true });
            var output = sqlite.StandardOutput.ReadToEnd().Trim();
            sqlite.WaitForExit();
            return output;
        }

        public string UserId(string email) => Sql($"SELECT Id FROM AspNetUsers WHERE UserName = '{email}'");

        /// <summary>A mentor made by the super-admin, signed in after confirming the e-mail.</summary>
        public async Task<(HttpClient Client, string Id)> Mentor()
        {
            var admin = await SignIn(AdminEmail, AdminPassword);
            var email = NewEmail();
            await admin.PostAsync("/Mentor/Create", new FormUrlEncodedContent(Form("Email", email, "FirstName", "Mentor")));
            var link = Regex.Match(LastMailTo(email), "href=\"http://[^/]+(/Account/ConfirmEmail[^\"]+)\"").Groups[1].Value;
            var client = Client();
            await PostForm(client, link, link, Form("Password", "pw", "ConfirmPassword", "pw"));
            return (client, UserId(email));
        }

        /// <summary>Posts the profile form of a student (or, with no school, one missing its school).</summary>
        public static Task<HttpResponseMessage> Profile(HttpClient client, string school, string button)
        {
            return PostForm(client, "/Profile", "/Profile/Create", Form("User.FirstName", "Ann", "User.LastName", "Lee",
                "DateOfBirth", "2000-05-20", "CurrentOccupation", "0", "SchoolName", school, "SchoolYearStart", school == "" ? "0" : "2019",
                "SchoolYearEnd", school == "" ? "0" : "2023", "PreviousStartupsCount", "1", "previousStartupNameList", "Alpha", "btnCreateCompany", button));
        }

        /// <summary>The company form's fields for company Acme (id 0 makes a new one).</summary>
        public static List<KeyValuePair<string, string>> CompanyForm(int id, string administratorId, string mentorId)
        {
            return Form("Id", id.ToString(), "AdministratorId", administratorId, "MentorId", mentorId,
                "Name", "Acme", "ProfileDescription", "Rockets", "VATStatus", "1", "Membership", "m", "Place", "1", "Exit", "e",
                "ExitBusiness", "e", "ExitScale", "e", "ClusterId", "1", "Status", "1");
        }

        /// <summary>Creates a company through the company form and returns its id.</summary>
        public static async Task<int> Company(HttpClient client, string administratorId, string mentorId, params string[] memberIds)
        {
            var form = CompanyForm(0, administratorId, mentorId);
            foreach (var id in memberIds) form.Add(new("Members", id));
            var response = await client.PostAsync("/company/Create", new FormUrlEncodedContent(form));
            return int.Parse(Regex.Match(response.Headers.Location.OriginalString, "/Company/(\\d+)/Tasks").Groups[1].Value);
        }

        public void Dispose()
        {
            // The script ends what it started when it is told to stop
            Process.Start("kill", $"-TERM {process.Id}").WaitForExit();
            process.WaitForExit(10000);
            Directory.Delete(folder, true);
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<Site>
    {
    }
}
