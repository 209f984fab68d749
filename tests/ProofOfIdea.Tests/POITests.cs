/*
 * Exercises the Proof of Idea proposal pages: opening a version, saving answers, attachments,
 * mentor comments that open a draft version, sending, corrections and approval. Proposal builds
 * the common start: a member's company with a mentor and version 1 opened. It returns both clients
 * with the company and proposal ids. Save posts an answer to question 1 and returns the response
 * body, a JSON object whose url is empty unless a new version was opened. Status reads back as 1
 * while a version is open, 2 once sent and 3 for a mentor's draft.
 */
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using static DrateNo.ZENMEZO.ProofOfIdea.Tests.Site;

namespace DrateNo.ZENMEZO.ProofOfIdea.Tests
{
    /// <summary>Proof of Idea proposal screens.</summary>
    [Collection("site")]
    public class POITests
    {
        private readonly Site site;

        public POITests(Site site)
        {
            this.site = site;
        }

        /// <summary>A member's company with a mentor, its first proposal version opened.</summary>
        private async Task<(HttpClient Member, HttpClient Mentor, int CompanyId, string ProposalId)> Proposal()
        {
            var mentor = await site.Mentor();
            var email = NewEmail();
            var member = await site.Register(email);
            var id = await Company(member, site.UserId(email), mentor.Id);
            // Visiting version 1 opens the proposal, and its id is then read back from
            // BusinessProposals.
            await member.GetAsync($"/poi/company/{id}/v/1");
            return (member, mentor.Client, id, site.Sql($"SELECT Id FROM BusinessProposals WHERE CompanyId = {id}"));
        }

        private static Task<string> Save(HttpClient client, string proposalId, string body, string comment = "")
        {
            var form = new FormUrlEncodedContent(Form("BusinessProposalId", proposalId, "QuestionNo", "1", "Body", body, "Comment", comment));
            return client.PostAsync("/POI/Save", form).Result.Content.ReadAsStringAsync();
        }

        [Fact]
        public async Task ProposalOpensForMembersOnly()
        {
            var (member, _, id, _) = await Proposal();
            Assert.Contains($"href=\"/poi/company/{id}/v/1\"", await member.GetStringAsync("/POI"));
            var page = await member.GetStringAsync($"/poi/company/{id}/v/1");
            Assert.Contains("<span id=\"status\">Open</span>", page);
            Assert.Contains("Question 5", page);
            // The helper's visit and this one leave a single proposal row, so opening an existing
            // version creates no second one.
            Assert.Equal("1", site.Sql($"SELECT COUNT(*) FROM BusinessProposals WHERE CompanyId = {id}"));

            var stranger = await site.Register(NewEmail());
            // A user outside the company is redirected to /Profile.
            Assert.Equal("/Profile", (await stranger.GetAsync($"/poi/company/{id}/v/1")).Headers.Location.OriginalString);
        }

        [Fact]
        public async Task AnswersAreInsertedThenUpdatedAndCarryAttachments()
        {
            var (member, _, id, proposalId) = await Proposal();
            Assert.Equal("{\"url\":\"\"}", await Save(member, proposalId, "first"));
            await Save(member, proposalId, "second");
            // The second save updates the first answer instead of adding a row.
            Assert.Equal("1|second", site.Sql($"SELECT COUNT(*), MAX(Body) FROM ProposalAnswers WHERE BusinessProposalId = {proposalId}"));

            var answerId = site.Sql($"SELECT Id FROM ProposalAnswers WHERE BusinessProposalId = {proposalId}");
            // The upload is multipart, carrying the answer id and a file part named fileUpload.
            var upload = new MultipartFormDataContent { { new StringContent(answerId), "ProposalAnswerId" }, { new ByteArrayContent(Encoding.UTF8.GetBytes("plan")), "fileUpload", "plan.pdf" } };
            await member.PostAsync("/POI/UploadFile", upload);
            var attachmentId = site.Sql($"SELECT Id FROM AnswerAttachments WHERE ProposalAnswerId = {answerId}");
            Assert.Contains($"<a href=\"/POI/Attachment/{attachmentId}\">plan.pdf</a>", await member.GetStringAsync($"/poi/company/{id}/v/1"));
            var download = await member.GetAsync("/POI/Attachment/" + attachmentId);
            // The download carries a PDF content type and the original bytes, while the stored
            // file name drops the .pdf extension.
            Assert.Equal("application/pdf", download.Content.Headers.ContentType.MediaType);
            Assert.Equal("plan", await download.Content.ReadAsStringAsync());
            Assert.DoesNotContain(".pdf", site.Sql($"SELECT StorageFileName FROM AnswerAttachments WHERE ProposalAnswerId = {answerId}"));

            // a stranger neither reads, deletes nor answers
            var stranger = await site.Register(NewEmail());
            Assert.Equal(HttpStatusCode.NotFound, (await stranger.GetAsync("/POI/Attachment/" + attachmentId)).StatusCode);
            // DeleteAttachment answers "False" to a stranger, and the later query shows the
            // attachment and the answer body unchanged.
            Assert.Equal("False", await (await stranger.PostAsync("/POI/DeleteAttachment/" + attachmentId, null)).Content.ReadAsStringAsync());
            await Save(stranger, proposalId, "taken");
            Assert.Equal("1|second", site.Sql($"SELECT (SELECT COUNT(*) FROM AnswerAttachments WHERE ProposalAnswerId = {answerId}), Body FROM ProposalAnswers WHERE BusinessProposalId = {proposalId}"));

            Assert.Equal("True", await (await member.PostAsync("/POI/DeleteAttachment/" + attachmentId, null)).Content.ReadAsStringAsync());
            Assert.Equal("0", site.Sql($"SELECT COUNT(*) FROM AnswerAttachments WHERE ProposalAnswerId = {answerId}"));
        }

        [Fact]
        public async Task MentorCommentOpensADraftCopyOnce()
        {
            var (member, mentor, id, proposalId) = await Proposal();
            await Save(member, proposalId, "answer");
            var answerId = site.Sql($"SELECT Id FROM ProposalAnswers WHERE BusinessProposalId = {proposalId}");
            await member.PostAsync("/POI/UploadFile", new MultipartFormDataContent { { new StringContent(answerId), "ProposalAnswerId" }, { new StringContent("x"), "fileUpload", "a.txt" } });

            // A mentor's comment on version 1 answers with the address of version 2, a draft with
            // status 3.
            Assert.Equal($"{{\"url\":\"/poi/company/{id}/v/2\"}}", await Save(mentor, proposalId, "", "Be concrete"));
            var draftId = site.Sql($"SELECT Id FROM BusinessProposals WHERE CompanyId = {id} AND Version = 2 AND Status = 3");
            // The draft copies the member's answer and attachment and carries the comment.
            Assert.Equal("answer|Be concrete|1", site.Sql($"SELECT Body, Comment, (SELECT COUNT(*) FROM AnswerAttachments WHERE ProposalAnswerId = a.Id) FROM ProposalAnswers a WHERE BusinessProposalId = {draftId}"));
            Assert.Contains("Be concrete", await member.GetStringAsync($"/poi/company/{id}/v/2"));

            // A further comment on the draft opens no third version.
            Assert.Equal("{\"url\":\"\"}", await Save(mentor, draftId, "", "Even more"));
            Assert.Equal("2", site.Sql($"SELECT COUNT(*) FROM BusinessProposals WHERE CompanyId = {id}"));
        }

        [Fact]
        public async Task SendingClosesTheVersionAndTellsEveryone()
        {
            var (member, mentor, id, proposalId) = await Proposal();
            // A user outside the company cannot send, so the status stays 1 until the member
            // sends.
            await (await site.Register(NewEmail())).GetAsync($"/poi/send/{proposalId}");
            Assert.Equal("1", site.Sql($"SELECT Status FROM BusinessProposals WHERE Id = {proposalId}"));
            await member.GetAsync($"/poi/send/{proposalId}");
            Assert.Equal("2", site.Sql($"SELECT Status FROM BusinessProposals WHERE Id = {proposalId}"));
            var mentorId = site.Sql($"SELECT MentorId FROM Company WHERE Id = {id}");
            // Sending gives the mentor one 'Proposal review' message, and two such items are
            // addressed to the company administrator.
            Assert.Equal("1", site.Sql($"SELECT COUNT(*) FROM ZENMEZOMessageItems i JOIN ZENMEZOMessages m ON m.Id = i.Message_Id WHERE i.ApplicationUser_Id = '{mentorId}' AND m.Subject = 'Proposal review'"));
            Assert.Equal("2", site.Sql($"SELECT COUNT(*) FROM ZENMEZOMessageItems i JOIN ZENMEZOMessages m ON m.Id = i.Message_Id JOIN Company c ON c.AdministratorId = i.ApplicationUser_Id WHERE c.Id = {id} AND m.Subject = 'Proposal review'"));
        }

        [Fact]
        public async Task OnlyTheMentorSendsCorrectionsAndApproves()
        {
            var (member, mentor, id, proposalId) = await Proposal();
            // Reads, as 0 or 1, whether the assignment of the task with Task_Id 2 has an approver.
            var taskApproved = $"SELECT ApprovedBy_Id IS NOT NULL FROM TaskAssignments WHERE Company_Id = {id} AND Task_Id = 2";
            await mentor.GetAsync($"/poi/approve/{id}");
            // Approval before anything was sent changes nothing.
            Assert.Equal("0", site.Sql(taskApproved));

            await Save(mentor, proposalId, "", "Fix it");
            // Only the mentor's corrections call reopens the draft, moving version 2 from status 3
            // to 1.
            await member.GetAsync($"/poi/corrections/{id}");
            Assert.Equal("3", site.Sql($"SELECT Status FROM BusinessProposals WHERE CompanyId = {id} AND Version = 2"));
            await mentor.GetAsync($"/poi/corrections/{id}");
            Assert.Equal("1", site.Sql($"SELECT Status FROM BusinessProposals WHERE CompanyId = {id} AND Version = 2"));

            await member.GetAsync("/poi/send/" + site.Sql($"SELECT Id FROM BusinessProposals WHERE CompanyId = {id} AND Version = 2"));
            // After the member sends version 2, the member's approve call has no effect, while the
            // mentor's sets the approver.
            await member.GetAsync($"/poi/approve/{id}");
            Assert.Equal("0", site.Sql(taskApproved));
            await mentor.GetAsync($"/poi/approve/{id}");
            Assert.Equal("1", site.Sql(taskApproved));
            // The company's Tasks page then names the mentor.
            Assert.Contains("<span>Mentor ", await member.GetStringAsync($"/Company/{id}/Tasks"));
        }
    }
}
