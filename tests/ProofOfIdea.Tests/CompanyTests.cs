/*
 * Covers the profile form, company creation and editing rights, status changes, the public company
 * list and the task workflow. The tests act through HTTP clients and check results both in pages
 * and directly in the database through site.Sql. Site.Sql answers one row per line with its
 * columns joined by '|', and a NULL comes back empty, which is how asserts like "1|2" and "" read.
 * The Company helper creates a company named Acme with the given administrator, mentor and extra
 * members, returns its id, and is where most tests start.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static DrateNo.ZENMEZO.ProofOfIdea.Tests.Site;

namespace DrateNo.ZENMEZO.ProofOfIdea.Tests
{
    /// <summary>Profile, Company and Tasks screens.</summary>
    [Collection("site")]
    public class CompanyTests
    {
        private readonly Site site;

        public CompanyTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public async Task ProfileFormStoresAndShowsTheProfile()
        {
            var email = NewEmail();
            var client = await site.Register(email);
            var form = await client.GetStringAsync("/Profile");
            Assert.Contains("name=\"btnCreateCompany\"", form);
            // A new profile form offers the create-company button and starts the start year at 0.
            Assert.Contains("name=\"SchoolYearStart\" type=\"text\" value=\"0\"", form);

            // Profile posts the profile form and its last argument picks the button; an empty
            // school name is refused with a validation message.
            var refused = await Profile(client, "", "Skip");
            Assert.Contains("SchoolName is required", await refused.Content.ReadAsStringAsync());

            var response = await Profile(client, "DTU", "Create");
            // Choosing Create redirects to /company/Create, compared without regard to case.
            Assert.Equal("/company/Create", response.Headers.Location.OriginalString, ignoreCase: true);
            var page = await client.GetStringAsync("/Profile");
            Assert.Contains("Ann Lee", page);
            Assert.Contains("DTU (2019 - 2023)", page);
            Assert.Contains("Alpha", page);

            var other = await site.Register(NewEmail());
            // Another signed-in user can open this profile by id and sees the stored school name.
            Assert.Contains("value=\"DTU\"", await other.GetStringAsync("/Profile/" + site.UserId(email)));
            Assert.Contains("The user was not found.", await other.GetStringAsync("/Profile/00000000-0000-0000-0000-000000000000"));
        }

        [Fact]
        public async Task CreatingACompanyNotifiesMentorAndMembersAndAttachesTasks()
        {
            var mentor = await site.Mentor();
            var memberEmail = NewEmail();
            await site.Register(memberEmail);
            var adminEmail = NewEmail();
            var admin = await site.Register(adminEmail);
            var id = await Company(admin, site.UserId(adminEmail), mentor.Id, site.UserId(memberEmail));

            // Creation attaches 14 task assignments to the company and maps two users to it: the
            // administrator and the one extra member.
            Assert.Equal("14", site.Sql($"SELECT COUNT(*) FROM TaskAssignments WHERE Company_Id = {id}"));
            Assert.Equal("2", site.Sql($"SELECT COUNT(*) FROM UserCompanyMapping WHERE [Company.Id] = {id}"));
            // The mentor gets an internal message whose subject names the company and whose body
            // links to its page; the member is told by email.
            Assert.Equal("You are mentor of Acme", site.Sql($"SELECT m.Subject FROM ZENMEZOMessageItems i JOIN ZENMEZOMessages m ON m.Id = i.Message_Id WHERE i.Recipient_Id = '{mentor.Id}'"));
            Assert.Contains($"<a href=\"/Company/{id}\">", site.Sql($"SELECT m.Body FROM ZENMEZOMessageItems i JOIN ZENMEZOMessages m ON m.Id = i.Message_Id WHERE i.Recipient_Id = '{mentor.Id}'"));
            Assert.Contains("Subject: New message at ZENMEZO", site.LastMailTo(memberEmail));
            Assert.Contains("Acme", await admin.GetStringAsync($"/Company/{id}/Tasks"));

            // an edit notifies only a newly chosen mentor, with the same link, and welcomes no member again
            var second = await site.Mentor();
            // The first pass saves the company again with its current mentor, and the second
            // switches to a new mentor; both passes keep the member in the Members field.
            foreach (var mentorId in new[] { mentor.Id, second.Id })
            {
                var form = CompanyForm(id, site.UserId(adminEmail), mentorId);
                form.Add(new("Members", site.UserId(memberEmail)));
                await admin.PostAsync($"/company/Create/{id}", new FormUrlEncodedContent(form));
            }
            Assert.Equal("1", site.Sql($"SELECT COUNT(*) FROM ZENMEZOMessageItems WHERE Recipient_Id = '{mentor.Id}'"));
            // After both edits the member still has one message and the company still has two
            // mappings, so saving a member again adds neither.
            Assert.Equal("1|2", site.Sql($"SELECT COUNT(*), (SELECT COUNT(*) FROM UserCompanyMapping WHERE [Company.Id] = {id}) FROM ZENMEZOMessageItems WHERE Recipient_Id = '{site.UserId(memberEmail)}'"));
            Assert.Contains($"<a href=\"/Company/{id}\">", site.Sql($"SELECT m.Body FROM ZENMEZOMessageItems i JOIN ZENMEZOMessages m ON m.Id = i.Message_Id WHERE i.Recipient_Id = '{second.Id}'"));
        }

        [Fact]
        public async Task OnlyAdministratorMentorAndSuperAdminsEditACompany()
        {
            var mentor = await site.Mentor();
            var adminEmail = NewEmail();
            var admin = await site.Register(adminEmail);
            var id = await Company(admin, site.UserId(adminEmail), mentor.Id);
            var superAdmin = await site.SignIn(AdminEmail, AdminPassword);
            // The administrator, the mentor and the super admin all get the edit form, both on the
            // plain company page and on the Create address.
            foreach (var editor in new[] { admin, mentor.Client, superAdmin })
            {
                Assert.Contains("action=\"/company/Create", await editor.GetStringAsync($"/company/{id}"));
                Assert.Contains("action=\"/company/Create", await editor.GetStringAsync($"/company/Create/{id}"));
            }

            var strangerEmail = NewEmail();
            var stranger = await site.Register(strangerEmail);
            // A stranger asking for the Create page gets a page linking back to the read-only
            // company view.
            Assert.Contains($"<a href=\"/company/{id}\">", await stranger.GetStringAsync($"/company/Create/{id}"));
            var readOnly = await stranger.GetStringAsync($"/company/{id}");
            Assert.DoesNotContain("<form action=\"/company/Create", readOnly);
            Assert.Contains("Rockets", readOnly);
            // Four plain /company/{id} views were made above, three by editors and one by the
            // stranger, and the stored impression count is 4.
            Assert.Equal("4", site.Sql($"SELECT ImpressionCount FROM Company WHERE Id = {id}"));
            Assert.Contains("The company was not found.", await stranger.GetStringAsync("/company/99999"));

            // a stranger changes neither the company nor its status
            var refused = await stranger.PostAsync($"/company/Create/{id}", new FormUrlEncodedContent(CompanyForm(id, site.UserId(strangerEmail), mentor.Id)));
            Assert.Contains($"<a href=\"/company/{id}\">", await refused.Content.ReadAsStringAsync());
            // The stranger's status change is ignored, and a GET to the same action answers 404,
            // so only a posted form reaches it.
            await stranger.PostAsync("/Company/ChangeStatus", new FormUrlEncodedContent(Form("Id", id.ToString(), "Status", "Closed")));
            Assert.Equal(HttpStatusCode.NotFound, (await admin.GetAsync($"/Company/ChangeStatus?Id={id}&Status=Closed")).StatusCode);
            // Status 1 is the value stored at creation, and the stranger's refused edit left the
            // administrator id unchanged.
            Assert.Equal(site.UserId(adminEmail) + "|1", site.Sql($"SELECT AdministratorId, Status FROM Company WHERE Id = {id}"));

            await admin.PostAsync("/Company/ChangeStatus", new FormUrlEncodedContent(Form("Id", id.ToString(), "Status", "Paused")));
            // The administrator's own post of Paused stores 2.
            Assert.Equal("2", site.Sql($"SELECT Status FROM Company WHERE Id = {id}"));
        }

        [Fact]
        public async Task CompanyListIsOpenToVisitors()
        {
            var mentor = await site.Mentor();
            var email = NewEmail();
            var id = await Company(await site.Register(email), site.UserId(email), mentor.Id);
            Assert.Contains($"<a href=\"/company/{id}\">Acme</a>", await site.Client().GetStringAsync("/Company/List"));
        }

        [Fact]
        public async Task TasksAreApprovedRequestedAndConfirmedByArea()
        {
            var mentor = await site.Mentor();
            var email = NewEmail();
            var member = await site.Register(email);
            await Profile(member, "DTU", "Skip");
            var id = await Company(member, site.UserId(email), mentor.Id);
            // UpdComSel=true stores the visited company as the member's selected company in the
            // profile.
            await member.GetAsync($"/Company/{id}/Tasks?UpdComSel=true");
            Assert.Equal(id.ToString(), site.Sql($"SELECT SelectedCompanyId FROM UserProfiles WHERE UserId = '{site.UserId(email)}'"));

            var first = site.Sql($"SELECT MIN(Id) FROM TaskAssignments WHERE Company_Id = {id}");
            // Both toggles answer True, and DateApproved ends NULL, so the second toggle undoes
            // the first approval.
            Assert.Equal("True", await member.GetStringAsync($"/Tasks/ToggleTaskStatus/{first}?CompanyId={id}"));
            Assert.Equal("True", await member.GetStringAsync($"/Tasks/ToggleTaskStatus/{first}?CompanyId={id}"));
            Assert.Equal("", site.Sql($"SELECT DateApproved FROM TaskAssignments WHERE Id = {first}"));
            Assert.Contains("data-status=\"0\"", await member.GetStringAsync("/Tasks"));
            // A user outside the company gets False for the same task.
            Assert.Equal("False", await (await site.Register(NewEmail())).GetStringAsync($"/Tasks/ToggleTaskStatus/{first}?CompanyId={id}"));

            // Toggling every area-1 assignment raises that area to status 1 on the Tasks page.
            foreach (var task in site.Sql($"SELECT a.Id FROM TaskAssignments a JOIN TaskItems t ON t.Id = a.Task_Id WHERE a.Company_Id = {id} AND t.Area = 1").Split('\n'))
                await member.GetAsync($"/Tasks/ToggleTaskStatus/{task}?CompanyId={id}");
            Assert.Contains("data-status=\"1\">Proof of Idea", await member.GetStringAsync("/Tasks"));

            // MENTORCONFIRM from a member confirms nothing; the member posts REQUESTCONFIRM
            // instead, which redirects to ConfirmationSent and messages the mentor once.
            await member.PostAsync("/Company/SubmitConfirmation", new FormUrlEncodedContent(Form("CompanyId", id.ToString(), "TaskArea", "POI", "TaskVerify", "MENTORCONFIRM")));
            Assert.Equal("0", site.Sql($"SELECT COUNT(*) FROM TaskAssignments WHERE Company_Id = {id} AND DateConfirmed IS NOT NULL"));
            var request = await member.PostAsync("/Company/SubmitConfirmation", new FormUrlEncodedContent(Form("CompanyId", id.ToString(), "TaskArea", "POI", "TaskVerify", "REQUESTCONFIRM")));
            Assert.Equal("/Company/ConfirmationSent", request.Headers.Location.OriginalString);
            Assert.Equal("1", site.Sql($"SELECT COUNT(*) FROM ZENMEZOMessageItems i JOIN ZENMEZOMessages m ON m.Id = i.Message_Id WHERE i.Recipient_Id = '{mentor.Id}' AND m.Subject = 'Acme: Please confirm the tasks'"));

            var confirm = await mentor.Client.PostAsync("/Company/SubmitConfirmation", new FormUrlEncodedContent(Form("CompanyId", id.ToString(), "TaskArea", "POI", "TaskVerify", "MENTORCONFIRM")));
            Assert.Equal("/Company/Confirmed", confirm.Headers.Location.OriginalString);
            // The mentor's confirmation stamps the three area-1 assignments with the mentor's id
            // and leaves area 2 untouched, giving "3|0".
            Assert.Equal("3|0", site.Sql($"SELECT SUM(t.Area = 1), SUM(t.Area = 2) FROM TaskAssignments a JOIN TaskItems t ON t.Id = a.Task_Id WHERE a.Company_Id = {id} AND a.ConfirmedByMentor_Id = '{mentor.Id}'"));
            Assert.Contains("data-status=\"2\">Proof of Idea", await member.GetStringAsync("/Tasks"));
            Assert.Contains("data-status=\"2\"", await mentor.Client.GetStringAsync($"/Company/{id}/Tasks"));
        }

        [Fact]
        public async Task TaskPagesNeedACompanyWithMentor()
        {
            var email = NewEmail();
            var client = await site.Register(email);
            Assert.Contains("You are not a member of any company yet.", await client.GetStringAsync("/Tasks"));

            var mentor = await site.Mentor();
            var id = await Company(client, site.UserId(email), mentor.Id);
            // Clearing the mentor directly in the database makes the company's Tasks page link to
            // the company edit form.
            site.Sql($"UPDATE Company SET MentorId = NULL WHERE Id = {id}");
            Assert.Contains($"<a href=\"/company/edit/{id}\">", await client.GetStringAsync($"/Company/{id}/Tasks"));
        }
    }
}
