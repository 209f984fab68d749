/*
 * Serves a company's proof-of-idea proposals, which are kept as numbered versions: viewing a
 * version, saving answers, storing and serving answer attachments, and moving proposals between
 * the Open, Draft and Closed states. Most actions check access by loading the signed-in user and
 * testing company membership through isMember, and several also let members of the mentors role
 * through. Saving with no body on a proposal that is not Draft copies the whole proposal into a
 * new Draft version with the next number. Send closes a proposal and, when that save writes rows,
 * SendMessages queues messages for the members, the administrator and the mentor. Attachment files
 * are written under ~/Attachments/ using a generated Guid as the name, and the client's file name
 * is kept only in the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user; the prefix applies only to actions that carry a Route
    /// attribute, and the others use conventional routing.
    /// </summary>
    [Authorize]
    [RoutePrefix("poi")]
    public class POIController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        [Route("company/{companyId:int}/v/{version:int}")]
        public ActionResult Version(int companyId, int version)
        {
            // Loads the full user record so that its Companies collection can be checked against
            // the requested company.
            var userSignedIn = Microsoft.AspNet.Identity.UserManagerExtensions.FindById(HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>(), User.Identity.GetUserId());

            // A user who is not a member and not in the mentors role is redirected to the profile
            // page instead of getting an error.
            if (!userSignedIn.Companies.Any(company => company.Id == companyId) && !User.IsInRole("ZENMEZO_Mentors"))
                return RedirectToAction("Index", "Profile");

            using (ApplicationDbContext db = new ApplicationDbContext())
            {
                Company company = db.Companies.Where(c => c.Id == companyId).FirstOrDefault();
                if (company == null)
                    return HttpNotFound();
                // A company with no proposals gets version 1, Open, on its first view, so a
                // request for version 1 then finds a proposal instead of a 404.
                if (company.BusinessProposals.Count == 0)
                {
                    BusinessProposal mmBusinessProposal = new BusinessProposal
                    {
                        Company = company,
                        Status = BusinessProposal.ProposalStatus.Open,
                        Version = 1
                    };
                    company.BusinessProposals.Add(mmBusinessProposal);
                    db.SaveChanges();
                }

                // Answers and their attachments are eager-loaded because the view renders after
                // the action returns, and by then the context has been disposed.
                BusinessProposal businessProposal = db.BusinessProposals
                    .Include(bp => bp.ProposalAnswers)
                    .Include(bp => bp.ProposalAnswers.Select(pa => pa.Attachments))
                    .Where(bp => bp.Version == version && bp.CompanyId == company.Id).FirstOrDefault();
                // A version number that this company does not have, for example 7 when only 1 to 3
                // exist, gives 404.
                if (businessProposal == null)
                    return HttpNotFound();

                System.Diagnostics.Trace.WriteLine("body:" + businessProposal.ProposalAnswers.Any(pa => pa.QuestionNo == 1));
                // ToList materializes the version list, newest first, before the context is
                // disposed.
                var vm = new POIViewModel
                {
                    BusinessProposals = company.BusinessProposals.OrderByDescending(bp => bp.Version).ToList(),
                    BusinessProposal = businessProposal
                };

                return View("Version", vm);
            }
        }

        [HttpPost]
        public ActionResult Save(ProposalAnswer answer)
        {
            using (ApplicationDbContext db = new ApplicationDbContext())
            {
                // First throws when no proposal has the posted id, so this action expects an id
                // that exists.
                BusinessProposal existingBusinessProposal =
                    db.BusinessProposals.Where(bp => bp.Id == answer.BusinessProposalId).First();
                if (!isMember(existingBusinessProposal.CompanyId) && !User.IsInRole("ZENMEZO_Mentors"))
                    return RedirectToAction("Index", "Profile");

                // A null Body on an Open or Closed proposal means start a new version: if version
                // 3 is Open and only a comment is posted, version 4 is created as Draft with every
                // answer of version 3, and the posted Comment replaces the comment on the matching
                // question.
                if (answer.Body == null && existingBusinessProposal.Status != BusinessProposal.ProposalStatus.Draft)
                {
                    Company company = db.Companies.Where(c => c.Id == existingBusinessProposal.CompanyId).First();

                    BusinessProposal mmBusinessProposal = new BusinessProposal
                    {
                        CompanyId = existingBusinessProposal.CompanyId,
                        Version = existingBusinessProposal.Version + 1,
                        Status = BusinessProposal.ProposalStatus.Draft,
                        ProposalAnswers = new List<ProposalAnswer>()
                    };

                    // ToList takes a fixed snapshot of the old answers before new entities are
                    // added to the context.
                    foreach (var mmProposalAnswer in existingBusinessProposal.ProposalAnswers
                        .ToList())
                    {
                        string mmAnsComment;

                        if (mmProposalAnswer.QuestionNo == answer.QuestionNo)
                            mmAnsComment = answer.Comment;
                        else
                            mmAnsComment = mmProposalAnswer.Comment;

                        // A new answer entity is attached to the new proposal, and the old answer
                        // row stays with the old version.
                        ProposalAnswer wrkAnswer = new ProposalAnswer
                        {
                            BusinessProposal = mmBusinessProposal,
                            Body = mmProposalAnswer.Body,
                            QuestionNo = mmProposalAnswer.QuestionNo,
                            Comment = mmAnsComment
                        };

                        var attachments = new List<AnswerAttachment>();
                        // Each copied attachment gets a new Guid but keeps the same
                        // StorageFileName, so both versions' records point to one file on disk.
                        mmProposalAnswer.Attachments.ToList().ForEach(a => attachments.Add(
                            new AnswerAttachment
                            {
                                Id = Guid.NewGuid(),
                                Answer = wrkAnswer,
                                FileName = a.FileName,
                                StorageFileName = a.StorageFileName
                            }));

                        wrkAnswer.Attachments = attachments;

                        mmBusinessProposal.ProposalAnswers.Add(wrkAnswer);
                    }

                    // Adding the proposal also adds every answer and attachment reachable from it,
                    // so one SaveChanges writes the whole copy.
                    db.BusinessProposals.Add(mmBusinessProposal);
                    db.SaveChanges();

                    // The client is given the new version's URL to navigate to; the other paths
                    // return an empty url.
                    return Json(new { url = Url.Action("Version", "POI", new { companyId = existingBusinessProposal.CompanyId, version = mmBusinessProposal.Version }) });
                }
                else
                {
                    // Otherwise the answer is inserted or updated, keyed by the pair of
                    // BusinessProposalId and QuestionNo.
                    if (db.ProposalAnswers.Any(pa => pa.BusinessProposalId == answer.BusinessProposalId && pa.QuestionNo == answer.QuestionNo))
                    {
                        ProposalAnswer existingAnswer = db.ProposalAnswers
                            .Where(pa => pa.BusinessProposalId == answer.BusinessProposalId && pa.QuestionNo == answer.QuestionNo)
                            .First();

                        // A null Body keeps the stored body, and a null or empty Comment keeps the
                        // stored comment, so a post can change one field without clearing the
                        // other.
                        if (answer.Body != null)
                            existingAnswer.Body = answer.Body;

                        if (answer.Comment != null && answer.Comment.Length > 0)
                            existingAnswer.Comment = answer.Comment;

                        db.ProposalAnswers.Attach(existingAnswer);
                        // Marking the entry Modified makes SaveChanges update every column of the
                        // row, not only the ones that changed.
                        db.Entry(existingAnswer).State = EntityState.Modified;
                        db.SaveChanges();
                        return Json(new { url = "" });
                    }
                    else
                    {
                        // When no answer exists yet for this question, the posted answer is
                        // inserted as sent, including any null Body or Comment.
                        db.ProposalAnswers.Add(answer);
                        db.SaveChanges();
                    }
                }
                return Json(new { url = "" });
            }
        }
        /// <summary>
        /// The bool result is written to the response as text, True or False; only members of the
        /// proposal's company pass the check.
        /// </summary>
        [HttpPost]
        public bool DeleteAttachment(string id)
        {
            using (ApplicationDbContext db = new ApplicationDbContext())
            {
                // The id string is compared with the attachment's Guid in text form.
                AnswerAttachment attachment = db.AnswerAttachments.Where(aa => aa.Id.ToString() == id).FirstOrDefault();
                if (attachment == null || !isMember(attachment.Answer.BusinessProposal.CompanyId))
                    return false;
                var userAttachmentPath = Server.MapPath("~/Attachments/");
                var path = Path.Combine(userAttachmentPath, attachment.StorageFileName);
                // The file is deleted before the row, and a file that is already missing does not
                // stop the record from being removed.
                if (System.IO.File.Exists(path))
                    System.IO.File.Delete(path);

                db.AnswerAttachments.Attach(attachment);
                db.AnswerAttachments.Remove(attachment);
                db.SaveChanges();
            }
            return true;
        }

        [HttpGet]
        public ActionResult Attachment(string id)
        {
            using (ApplicationDbContext db = new ApplicationDbContext())
            {
                AnswerAttachment attachment = db.AnswerAttachments.Where(aa => aa.Id.ToString() == id).FirstOrDefault();
                if (attachment == null || (!isMember(attachment.Answer.BusinessProposal.CompanyId) && !User.IsInRole("ZENMEZO_Mentors")))
                    return HttpNotFound();
                // The stored file has no extension, so the MIME type comes from the extension of
                // the client's original file name.
                string span = Path.GetExtension(attachment.FileName);

                var attachmentPath = Path.Combine(Server.MapPath("~/Attachments/"), attachment.StorageFileName);
                var fileBytes = System.IO.File.ReadAllBytes(attachmentPath);
                // The third argument makes the browser download the file under its original name
                // instead of the Guid it is stored as.
                return File(fileBytes, MimeTypes.MimeTypeMap.GetMimeType(span), attachment.FileName);
            }
        }

        /// <summary>
        /// Returns the upload form with the answer's id filled in; MVC treats the null result as an
        /// empty response, so files can only be attached to an answer that has already been saved.
        /// </summary>
        [HttpGet]
        public PartialViewResult fileupload(ProposalAnswer answer)
        {
            using (ApplicationDbContext db = new ApplicationDbContext())
            {
                ProposalAnswer existingAnswer = db.ProposalAnswers
                            .Where(pa => pa.BusinessProposalId == answer.BusinessProposalId && pa.QuestionNo == answer.QuestionNo)
                            .FirstOrDefault();
                if (existingAnswer == null)
                    return null;

                AnswerAttachment attachment = new AnswerAttachment()
                {
                    ProposalAnswerId = existingAnswer.Id
                };
                return PartialView("_FilesUpload", attachment);
            }
        }

        [HttpPost]
        public ActionResult UploadFile(AnswerAttachment attachment, HttpPostedFileBase fileUpload)
        {
            // FirstOrDefault gives 0 when no answer has that id, and isMember then checks that
            // value like any other company id.
            if (!isMember(HttpContext.GetOwinContext().Get<ApplicationDbContext>().ProposalAnswers.Where(pa => pa.Id == attachment.ProposalAnswerId).Select(pa => pa.BusinessProposal.CompanyId).FirstOrDefault()))
                return RedirectToAction("Index", "Profile");
            // The Id is assigned here, before the insert, because it also names the file on disk.
            attachment.Id = Guid.NewGuid();
            attachment.FileName = fileUpload.FileName;
            //stored without the client's extension, so the server never runs an uploaded page
            attachment.StorageFileName = attachment.Id.ToString();

            var userAttachmentPath = Server.MapPath("~/Attachments/");
            // The file is written to disk before its row is inserted.
            fileUpload.SaveAs(Path.Combine(userAttachmentPath, attachment.StorageFileName));



            using (ApplicationDbContext db = new ApplicationDbContext())
            {
                db.AnswerAttachments.Add(attachment);
                db.SaveChanges();
                db.Entry(attachment).GetDatabaseValues();

                // Queries again with the answer and its proposal included, to find the company and
                // version to redirect to.
                BusinessProposal businessProposal =
                    db.AnswerAttachments.Include(aa => aa.Answer).Include(aa => aa.Answer.BusinessProposal)
                        .Where(aa => aa.Id == attachment.Id).First().Answer.BusinessProposal;
                return RedirectToAction("Version", "POI", new { companyId = businessProposal.CompanyId, version = businessProposal.Version });
            }
        }

        [Route("send/{id:int}")]
        public ActionResult Send(int id)
        {
            using (ApplicationDbContext db = HttpContext.GetOwinContext().Get<ApplicationDbContext>())
            {
                BusinessProposal existingBusinessProposal =
                   db.BusinessProposals.Where(bp => bp.Id == id).First();

                var userManager = HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();

                //only the company's members send its proposal
                if (existingBusinessProposal.Status != BusinessProposal.ProposalStatus.Closed && isMember(existingBusinessProposal.CompanyId))
                {
                    db.BusinessProposals.Attach(existingBusinessProposal);
                    existingBusinessProposal.Status = BusinessProposal.ProposalStatus.Closed;
                    // Messages go out only when the save wrote at least one row; a proposal that
                    // is already Closed, or a user who is not a member, just gets the redirect.
                    if (db.SaveChanges() > 0)
                    {
                        Company company = db.Companies.Where(c => c.Id == existingBusinessProposal.CompanyId).First();
                        SendMessages(userManager, company);
                    }
                }
                return RedirectToAction("Version", "POI", new { companyId = existingBusinessProposal.CompanyId, version = existingBusinessProposal.Version });
            }
        }

        /// <summary>
        /// The id here is a company id, and the action works on that company's highest version; a
        /// mentor turns a Draft back to Open, for example after commenting on version 4.
        /// </summary>
        [Route("corrections/{id:int}")]
        public ActionResult SendCorrections(int id)
        {
            using (ApplicationDbContext db = new ApplicationDbContext())
            {
                // First throws for a company that has no proposals.
                BusinessProposal existingBusinessProposal =
                    db.BusinessProposals.Where(bp => bp.CompanyId == id)
                    .OrderByDescending(bp => bp.Version).First();

                var userManager = HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();

                if (existingBusinessProposal.Status == BusinessProposal.ProposalStatus.Draft
                    && User.IsInRole("ZENMEZO_Mentors"))
                {
                    db.BusinessProposals.Attach(existingBusinessProposal);
                    existingBusinessProposal.Status = BusinessProposal.ProposalStatus.Open;
                    db.SaveChanges();
                }
                return RedirectToAction("Version", "POI", new { companyId = existingBusinessProposal.CompanyId, version = existingBusinessProposal.Version });
            }
        }

        [Route("approve/{id:int}")]
        public ActionResult Approve(int id)
        {
            // The request's own context, which also loaded the approving user
            using (ApplicationDbContext db = HttpContext.GetOwinContext().Get<ApplicationDbContext>())
            {
                // Loads the company's assignment for the task whose Id is 2; First throws if the
                // company has no such assignment.
                TaskAssignment ta =
                    db.TaskAssignments.Where(ta2 => ta2.CompanyId == id && ta2.Task.Id == 2).First();

                BusinessProposal existingBusinessProposal =
                    db.BusinessProposals.Where(bp => bp.CompanyId == id)
                    .OrderByDescending(bp => bp.Version).First();

                var userManager = HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();

                // Approval is recorded only when the latest version is not Open (that is, Draft or
                // Closed) and the user is a mentor; DateApproved uses server local time.
                if (existingBusinessProposal.Status != BusinessProposal.ProposalStatus.Open
                    && User.IsInRole("ZENMEZO_Mentors"))
                {
                    db.TaskAssignments.Attach(ta);
                    ta.DateApproved = DateTime.Now;
                    ta.ApprovedBy = UserManagerExtensions.FindById(HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>(), User.Identity.GetUserId());
                    db.SaveChanges();
                }
                return RedirectToAction("Version", "POI", new { companyId = existingBusinessProposal.CompanyId, version = existingBusinessProposal.Version });
            }
        }

        //whether the signed-in user is a member of the company
        private bool isMember(int companyId)
        {
            // Each call loads the signed-in user again through the user manager and tests that
            // user's Companies for the id.
            return UserManagerExtensions.FindById(HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>(), User.Identity.GetUserId()).Companies.Any(company => company.Id == companyId);
        }

        /// <summary>
        /// Members other than the sender get a review notice, and the sender gets a confirmation
        /// that names the mentor; with three members and the sender as administrator, the result is
        /// two notices, a confirmation, a second copy from the administrator branch and one mentor
        /// message, five items in all.
        /// </summary>
        private void SendMessages(ApplicationUserManager userManager, Company company)
        {
            // The request's own context holds the company and the users that the messages reference
            using (ApplicationDbContext context = HttpContext.GetOwinContext().Get<ApplicationDbContext>())
            {
                //Messages to members
                foreach (ApplicationUser user in company.Members)
                {
                    // User ids are compared as strings against the id from the current identity.
                    if (user.Id != User.Identity.GetUserId())
                    {
                        string body = "{{USER}} - {{COMPANYNAME}} has sendt a new Proff of Concept proposal for review.".Replace("{{COMPANYNAME}}", company.Name);
                        body = body.Replace("{{USER}}", user.Fullname);
                        ZENMEZOMessageItem messageItem = new ZENMEZOMessageItem
                        {
                            Recipient = user,
                            Sender = userManager.FindById(User.Identity.GetUserId()),
                            Message = new ZENMEZOMessage
                            {
                                Body = body,
                                DateCreated = DateTime.Now,
                                Subject = "Proposal review"
                            }
                        };
                        context.ZENMEZOMessageItems.Add(messageItem);
                    }
                    //Sender own submission
                    else
                    {
                        string body = "Your Proff of Concept proposal for {{COMPANYNAME}} has been sendt to {{MENTOR}} for reviewing.".Replace("{{COMPANYNAME}}", company.Name);
                        body = body.Replace("{{MENTOR}}", company.Mentor.Fullname);
                        ZENMEZOMessageItem messageItem = new ZENMEZOMessageItem
                        {
                            Recipient = user,
                            Sender = userManager.FindById(User.Identity.GetUserId()),
                            Message = new ZENMEZOMessage
                            {
                                Body = body,
                                DateCreated = DateTime.Now,
                                Subject = "Proposal review"
                            }
                        };
                        context.ZENMEZOMessageItems.Add(messageItem);
                    }
                }

                //Message to administrator
                context.ZENMEZOMessageItems.Add(SendMessageToCompanyAdministrator(userManager, company));

                //Message to mentor
                context.ZENMEZOMessageItems.Add(SendMessageToMentor(userManager, company));

                // Each recipient's inbox is its ZENMEZOMessages list
                context.ZENMEZOMessageItems.Local.ToList().ForEach(item => item.Recipient.ZENMEZOMessages.Add(item));
                // A single SaveChanges writes every queued message together with the inbox links.
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Returns one item: a notice to the administrator, or a copy to the sender when the sender
        /// is the administrator.
        /// </summary>
        private ZENMEZOMessageItem SendMessageToCompanyAdministrator(ApplicationUserManager userManager, Company company)
        {
            //Message to administrator, if sender is not the administrator
            if (company.Administrator.Id != User.Identity.GetUserId())
            {
                string adminBody = "{{USER}} - {{COMPANYNAME}} has sendt a new Proff of Concept proposal for review.".Replace("{{COMPANYNAME}}", company.Name);
                adminBody = adminBody.Replace("{{USER}}", userManager.FindById(User.Identity.GetUserId()).Fullname);

                return new ZENMEZOMessageItem
                {
                    Recipient = company.Administrator,
                    Sender = userManager.FindById(User.Identity.GetUserId()),
                    Message = new ZENMEZOMessage
                    {
                        Body = adminBody,
                        DateCreated = DateTime.Now,
                        Subject = "Proposal review"
                    }
                };
            }
            //Copy of message if sender is the administrator
            else
            {
                string adminCopyBody = "Your Proff of Concept proposal for {{COMPANYNAME}} has been sendt to {{MENTOR}} for reviewing.".Replace("{{COMPANYNAME}}", company.Name);
                adminCopyBody = adminCopyBody.Replace("{{MENTOR}}", company.Mentor.Fullname);
                return new ZENMEZOMessageItem
                {
                    Recipient = userManager.FindById(User.Identity.GetUserId()),
                    Sender = userManager.FindById(User.Identity.GetUserId()),
                    Message = new ZENMEZOMessage
                    {
                        Body = adminCopyBody,
                        DateCreated = DateTime.Now,
                        Subject = "Proposal review"
                    }
                };
            }
        }

        /// <summary>
        /// The mentor always gets exactly one message, whoever sends the proposal.
        /// </summary>
        private ZENMEZOMessageItem SendMessageToMentor(ApplicationUserManager userManager, Company company)
        {
            string mentorBody = "{{COMPANYNAME}} has added a Proff of Concept proposal that needs be reviewed.".Replace("{{COMPANYNAME}}", company.Name);
            return new ZENMEZOMessageItem
            {
                Recipient = company.Mentor,
                Sender = userManager.FindById(User.Identity.GetUserId()),
                Message = new ZENMEZOMessage
                {
                    Body = mentorBody,
                    DateCreated = DateTime.Now,
                    Subject = "Proposal review"
                }
            };
        }

    }
}
