/*
 * Checks the public cluster pages and the super admin's Administration page, after building a
 * company named Acme with a mentor and a member through the Site helpers.
 */
using System.Net;
using System.Threading.Tasks;
using static DrateNo.ZENMEZO.ProofOfIdea.Tests.Site;

namespace DrateNo.ZENMEZO.ProofOfIdea.Tests
{
    /// <summary>Cluster and Administration screens.</summary>
    [Collection("site")]
    public class AdministrationTests
    {
        private readonly Site site;

        public AdministrationTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public async Task ClustersListTheirCompanies()
        {
            var mentor = await site.Mentor();
            var email = NewEmail();
            var id = await Company(await site.Register(email), site.UserId(email), mentor.Id);
            // The insert is guarded by NOT EXISTS, so running it again never adds a second 'Empty'
            // row.
            site.Sql("INSERT INTO ClusterItems (Name) SELECT 'Empty' WHERE NOT EXISTS (SELECT 1 FROM ClusterItems WHERE Name = 'Empty')");

            var visitor = site.Client();
            // The ZENMEZO filter lists the new company; the Empty cluster shows its own
            // empty-state text, and an unknown name selects no cluster.
            var page = await visitor.GetStringAsync("/Cluster?Filter=ZENMEZO");
            Assert.Contains("<a href=\"/Cluster?Filter=Empty\">Empty</a>", page);
            Assert.Contains($"<a href=\"/company/{id}\">Acme</a>", page);
            Assert.Contains("There are no companies in this cluster yet.", await visitor.GetStringAsync("/Cluster?Filter=Empty"));
            Assert.Contains("No cluster is selected.", await visitor.GetStringAsync("/Cluster?Filter=Nowhere"));
        }

        [Fact]
        public async Task AdministrationListsCompaniesMentorsProfilesAndRoles()
        {
            var mentor = await site.Mentor();
            var email = NewEmail();
            var member = await site.Register(email);
            await Profile(member, "DTU", "Skip");
            var id = await Company(member, site.UserId(email), mentor.Id);
            // An ordinary member is turned away with 302 Found before the super admin's view is
            // checked.
            Assert.Equal(HttpStatusCode.Found, (await member.GetAsync("/Administration")).StatusCode);

            var page = await (await site.SignIn(AdminEmail, AdminPassword)).GetStringAsync("/Administration");
            Assert.Contains("ZENMEZO administration", page);
            Assert.Contains($"<a href=\"/company/Create/{id}\">Acme</a>", page);
            Assert.Contains($"<a href=\"/Mentor/{mentor.Id}\">", page);
            Assert.Contains("<a href=\"/Mentor/Create\">Create new mentor</a>", page);
            // Ann Lee is the name stored by the Profile call above, and each profile is linked by
            // user id.
            Assert.Contains($"<a href=\"/Profile/{site.UserId(email)}\">Ann Lee</a>", page);
            Assert.Contains("<li>ZENMEZO_Mentors</li>", page);
        }
    }
}
