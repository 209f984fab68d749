/*
 * Covers creating and editing mentor profiles and the internal mail: who may be written to, and
 * sending, reading and deleting messages. MentorForm builds the mentor form with a fixed name and
 * biography and one Competences field per competence. Competences reads a mentor's stored
 * competences back as a sorted list. Mail results are checked in three places: in pages, in the
 * message tables through site.Sql, and in the outgoing emails that Site records per address.
 */
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using static DrateNo.ZENMEZO.ProofOfIdea.Tests.Site;

namespace DrateNo.ZENMEZO.ProofOfIdea.Tests
{
    /// <summary>Mentor and Mail screens.</summary>
    [Collection("site")]
    public class MentorMailTests
    {
        private readonly Site site;

        public MentorMailTests(Site site)
        {
            this.site = site;
        }

        private static FormUrlEncodedContent MentorForm(string email, params string[] competences)
        {
            var form = Form("UserId", "", "Email", email, "FirstName", "Mia", "LastName", "Berg", "Biography", "Investor");
            // Each competence becomes its own "Competences" pair, repeats included, so duplicates
            // reach the server exactly as given.
            foreach (var competence in competences) form.Add(new("Competences", competence));
            return new FormUrlEncodedContent(form);
        }

        /// <summary>
        /// The inner query sorts the names and group_concat joins them with commas; a mentor with
        /// no rows reads back empty, as any NULL does through site.Sql.
        /// </summary>
        private string Competences(string userId) => site.Sql($"SELECT group_concat(Name, ',') FROM (SELECT Name FROM CompetenceItems WHERE MentorProfile_UserId = '{userId}' ORDER BY Name)");

        [Fact]
        public async Task SuperAdminCreatesMentorWithCompetencesOnceAndRefusesTakenEmail()
        {
            var admin = await site.SignIn(AdminEmail, AdminPassword);
            var email = NewEmail();
            // Sales is sent twice and Law once, and the stored set reads "Law,Sales", so the
            // duplicate is kept once.
            var response = await admin.PostAsync("/Mentor/Create", MentorForm(email, "Sales", "Sales", "Law"));
            Assert.Equal("/Administration", response.Headers.Location.OriginalString);
            Assert.Contains("Subject: Your ZENMEZO account", site.LastMailTo(email));
            Assert.Equal("Law,Sales", Competences(site.UserId(email)));
            Assert.Equal("/Content/Images/profileimage.png", site.Sql($"SELECT ImageUrl FROM AspNetUsers WHERE UserName = '{email}'"));

            // Reusing the address answers 200 OK with the form and the name-taken error rather
            // than a redirect.
            var taken = await admin.PostAsync("/Mentor/Create", MentorForm(email, "Sales"));
            Assert.Equal(HttpStatusCode.OK, taken.StatusCode);
            Assert.Contains($"Name {email} is already taken.", await taken.Content.ReadAsStringAsync());

            var member = await site.Register(NewEmail());
            // An ordinary member asking for the create form is redirected to login.
            Assert.Contains("/Account/Login", (await member.GetAsync("/Mentor/Create")).Headers.Location.OriginalString);
        }

        [Fact]
        public async Task MentorReplacesCompetencesAndOthersSeeTheProfile()
        {
            var mentor = await site.Mentor();
            Assert.Contains("name=\"Email\"", await mentor.Client.GetStringAsync("/Mentor"));
            // A mentor posting this form edits their own profile; the second post's list replaces
            // the first, so Go is gone and SQL appears once.
            await mentor.Client.PostAsync("/Mentor/Create", MentorForm("x@y.z", "Go", "SQL"));
            await mentor.Client.PostAsync("/Mentor/Create", MentorForm("x@y.z", "Rust", "SQL"));
            Assert.Equal("Rust,SQL", Competences(mentor.Id));

            var memberEmail = NewEmail();
            var member = await site.Register(memberEmail);
            var page = await member.GetStringAsync("/Mentor/" + mentor.Id);
            Assert.Contains("<h1>Mia Berg</h1>", page);
            Assert.Contains("<li>Rust</li>", page);
            // A user without a mentor profile gives "profile not found", both for the mentor and
            // for the super admin below, who gets it with 200 OK.
            Assert.Contains("The profile was not found.", await mentor.Client.GetStringAsync("/Mentor/" + site.UserId(memberEmail)));
            Assert.Contains("The user was not found.", await member.GetStringAsync("/Mentor/11111111-1111-1111-1111-111111111111"));

            var admin = await site.SignIn(AdminEmail, AdminPassword);
            var adminView = await admin.GetAsync("/Mentor/" + site.UserId(memberEmail));
            Assert.Equal(HttpStatusCode.OK, adminView.StatusCode);
            Assert.Contains("The profile was not found.", await adminView.Content.ReadAsStringAsync());

            var id = await Company(member, site.UserId(memberEmail), mentor.Id);
            // The mentor's company list links to the tasks of the company they mentor.
            Assert.Contains($"<a href=\"/Company/{id}/Tasks\">", await mentor.Client.GetStringAsync("/Mentor/Companies"));
        }

        [Fact]
        public async Task MembersWriteToTheirMentorAndMembersOnly()
        {
            var email = NewEmail();
            var member = await site.Register(email);
            // Before joining a company the member cannot write, because the selected company has
            // no mentor.
            Assert.Contains("Your selected company has no mentor", await member.GetStringAsync("/Mail/New"));

            var mentor = await site.Mentor();
            var otherEmail = NewEmail();
            await site.Register(otherEmail);
            await Profile(member, "DTU", "Skip");
            var id = await Company(member, site.UserId(email), mentor.Id, site.UserId(otherEmail));
            await member.GetAsync($"/Company/{id}/Tasks?UpdComSel=true");
            // The added member has no profile name, so the welcome greets an empty name before
            // naming the adding member.
            Assert.Contains("Hello ,<br><br>Ann Lee has added you as a member of Acme", site.Sql($"SELECT m.Body FROM ZENMEZOMessageItems i JOIN ZENMEZOMessages m ON m.Id = i.Message_Id WHERE i.ApplicationUser_Id = '{site.UserId(otherEmail)}'"));

            var form = await member.GetStringAsync("/Mail/New");
            // The mentor comes first under the Mentors legend; the other member is offered too,
            // and the super admin is not.
            Assert.Matches($"Mentors</legend>\\s*<label><input type=\"checkbox\" name=\"RecipientList\" value=\"{mentor.Id}\"", form);
            Assert.Contains($"value=\"{site.UserId(otherEmail)}\"", form);
            Assert.DoesNotContain(site.UserId(AdminEmail), form);

            // A post without a subject comes back with the validation error.
            var refused = await member.PostAsync("/Mail/Send", new FormUrlEncodedContent(Form("Body", "Hi")));
            Assert.Contains("The Subject field is required.", await refused.Content.ReadAsStringAsync());

            var mentorEmail = site.Sql($"SELECT Email FROM AspNetUsers WHERE Id = '{mentor.Id}'");
            // Counting the mentor's emails first lets the later check prove that exactly one new
            // email was sent.
            var mentorMails = site.MailsTo(mentorEmail).Count;
            var sent = await member.PostAsync("/Mail/Send", new FormUrlEncodedContent(Form("RecipientList", mentor.Id, "Subject", "Meeting", "Body", "Monday?")));
            // A sent message redirects to /Mail/Send, which then shows the confirmation, and the
            // message appears under Sent.
            Assert.Equal("/Mail/Send", sent.Headers.Location.OriginalString);
            Assert.Contains("Your message has been sent.", await member.GetStringAsync("/Mail/Send"));
            Assert.Contains("Meeting", await member.GetStringAsync("/Mail/Sent"));
            // The highest id among the member's sent items is the message just sent.
            var sentId = site.Sql($"SELECT MAX(Id) FROM ZENMEZOMessageItems WHERE SenderId = '{site.UserId(email)}'");
            Assert.Contains("<h1>Meeting</h1>", await member.GetStringAsync("/Mail/View?MailId=" + sentId));
            Assert.Equal(mentorMails + 1, site.MailsTo(mentorEmail).Count);
            Assert.Contains("Subject: New message at ZENMEZO", site.LastMailTo(mentorEmail));
            Assert.Contains("<a href=\"/Mail/View?MailId=", await mentor.Client.GetStringAsync("/Mail/Inbox"));
        }

        [Fact]
        public async Task InboxShowsReadsAndDeletesOnlyOwnMessages()
        {
            var mentor = await site.Mentor();
            var email = NewEmail();
            var member = await site.Register(email);
            await Company(member, site.UserId(email), mentor.Id);
            var mailId = site.Sql($"SELECT Id FROM ZENMEZOMessageItems WHERE ApplicationUser_Id = '{mentor.Id}'");

            var message = await mentor.Client.GetStringAsync("/Mail/View?MailId=" + mailId);
            Assert.Contains("<h1>You are mentor of Acme</h1>", message);
            Assert.Contains("<br><br><a href=", message);
            // Another user asking for the same id does not see its content.
            Assert.DoesNotContain("You are mentor of Acme", await (await site.Register(NewEmail())).GetStringAsync("/Mail/View?MailId=" + mailId));

            // The member's delete of a message addressed to the mentor leaves it in the mentor's
            // inbox.
            await member.PostAsync("/Mail/Modify", new FormUrlEncodedContent(Form("btnModify", "delete", "modifySelectedList", mailId)));
            Assert.Contains("You are mentor of Acme", await mentor.Client.GetStringAsync("/Mail/Inbox"));

            // The mentor's own delete moves it from Inbox to Deleted.
            await mentor.Client.PostAsync("/Mail/Modify", new FormUrlEncodedContent(Form("btnModify", "delete", "modifySelectedList", mailId)));
            Assert.DoesNotContain("You are mentor of Acme", await mentor.Client.GetStringAsync("/Mail/Inbox"));
            Assert.Contains("You are mentor of Acme", await mentor.Client.GetStringAsync("/Mail/Deleted"));
        }
    }
}
