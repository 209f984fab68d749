/*
 * Handles the mail area for signed-in users: composing, sending, listing and soft-deleting
 * messages. Most GET actions just render their view. New and the POST Send both enforce one rule:
 * mentors and superadmins may always write, while other members need a profile whose selected
 * company has a mentor. Send hands each recipient to ZENMEZOMessenger. Modify stamps DateDeleted
 * on the user's own messages instead of removing rows.
 */
using DrateNo.ZENMEZO.ProofOfIdea.Models;
using DrateNo.ZENMEZO.ProofOfIdea.Shared;
using DrateNo.ZENMEZO.ProofOfIdea.View.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    public class MailController : Controller
    {
        private ApplicationUserManager _userManager;

        public ApplicationUserManager UserManager
        {
            get
            {
                // While _userManager is null, each read fetches the manager from the current
                // request's OWIN context, so it only works inside a request.
                return _userManager ?? HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
            }
            private set
            {
                _userManager = value;
            }
        }
        //
        // GET: /Mail/
        [HttpGet]
        public async Task<ActionResult> Index()
        {
            return View();
        }

        // GET: /Mail/Inbox
        public ActionResult Inbox()
        {
            return View();
        }

        // GET: /Mail/New
        [HttpGet]
        public async Task<ActionResult> New()
        {
            ApplicationUser telUser = await UserManager.FindByNameAsync(User.Identity.Name);
            ApplicationUserManager appUsrMgr = HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
            // Mentors and superadmins skip the mentor check below and get the compose view at
            // once.
            if (await appUsrMgr.IsInRoleAsync(telUser.Id, RoleType.ZENMEZO_MENTORS) == true ||
                await appUsrMgr.IsInRoleAsync(telUser.Id, RoleType.ZENMEZO_SUPERADMINS) == true)
            {
                return View();
            }
            // For other members, a missing link anywhere in Profile, SelectedCompany or Mentor
            // leads to the Error view.
            if ((telUser.Profile == null) || (telUser.Profile.SelectedCompany == null) || (telUser.Profile.SelectedCompany.Mentor == null))
            {
                // A member without mentor associated with him/her is not allowed to send a mail
                this.ViewBag.ErrorMessage = ResourceLang.MailNoMentorAssociated;
                return View("Error");
            }
            return View();
        }


        // GET: /Mail/Send
        [HttpGet]
        public ActionResult Send()
        {
            return View();
        }

        // POST: /Mail/Send
        [HttpPost]
        public async Task<ActionResult> Send(ZENMEZOMessageViewModel mailMsgModel)
        {
            if (ModelState.IsValid == false)
            {
                // Re-renders the compose view with the submitted model so that the user keeps
                // their input and sees the validation messages.
                return View("New", mailMsgModel);
            }
            ApplicationUser telUser = await this.UserManager.FindByNameAsync(User.Identity.Name);
            // Repeats the rule from New, because a POST can reach this action without going
            // through the compose page.
            if (await this.UserManager.IsInRoleAsync(telUser.Id, RoleType.ZENMEZO_MENTORS) == false &&
                await this.UserManager.IsInRoleAsync(telUser.Id, RoleType.ZENMEZO_SUPERADMINS) == false &&
                ((telUser.Profile == null) || (telUser.Profile.SelectedCompany == null) || (telUser.Profile.SelectedCompany.Mentor == null)))
            {
                // A member without mentor associated with him/her is not allowed to send a mail
                this.ViewBag.ErrorMessage = ResourceLang.MailNoMentorAssociated;
                return View("Error");
            }
            // Sends one message per recipient id, awaiting each send in turn; the sender id is the
            // current identity. An empty list sends nothing but still redirects.
            foreach (String userId in mailMsgModel.RecipientList)
            {
                await ZENMEZOMessenger.SendAsync(userId, mailMsgModel.Body, mailMsgModel.Subject, User.Identity.GetUserId());
            }
            // Redirects to the GET Send action so that a browser refresh does not post the message
            // again.
            return RedirectToAction("Send");
        }

        // GET: /Mail/View
        public ActionResult View(Int32 MailId)
        {
            return View();
        }

        // GET: Mail/Error
        public ActionResult Error()
        {
            return View();
        }

        // GET: /Mail/Sent
        [HttpGet]
        public async Task<ActionResult> Sent()
        {
            return View();
        }

        // GET: /Mail/Deleted
        [HttpGet]
        public async Task<ActionResult> Deleted()
        {
            return View();
        }

        /// <summary>
        /// Only a button value of "delete" (case-insensitive; null counts as empty) changes
        /// anything; any other value just redirects to Inbox.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> Modify(string btnModify, string[] modifySelectedList)
        {
            try
            {
                // Delete Messages
                if ("delete".Equals(btnModify ?? "", StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    // Fetch the user
                    ApplicationUser telUser = await UserManager.FindByNameAsync(User.Identity.Name);
                    using (ApplicationDbContext db = new ApplicationDbContext())
                    {
                        foreach (String mailIdText in modifySelectedList)
                        {
                            int mailId;
                            // Ids that are not integers are skipped instead of failing the whole
                            // batch.
                            if (int.TryParse(mailIdText, out mailId) == false)
                            {
                                continue;
                            }
                            // Check if this mail belongs to this user.  This is needed to make sure user is not
                            // trying to delete some other mail.  Though this far fetched but is still possible
                            // Validate to check this mail belongs to this user
                            bool validMailId = telUser.ZENMEZOMessages.FirstOrDefault(mm => mm.Id == mailId) != null;
                            if (validMailId == false)
                            {
                                continue;
                            }
                            // The item is looked up by the same id that passed the ownership
                            // check; if none exists, that id is skipped silently.
                            ZENMEZOMessageItem msgItem = db.ZENMEZOMessageItems.FirstOrDefault(mmi => mmi.Id == mailId);
                            if (msgItem != null)
                            {
                                // Mark it as deleted
                                msgItem.DateDeleted = DateTime.Now;
                            }
                        }
                        // A single save after the loop commits every mark together; if an
                        // exception occurs before this point, nothing is saved.
                        await db.SaveChangesAsync();
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached on every path, including after a swallowed exception, so the user always
            // returns to Inbox and gets no error message.
            return RedirectToAction("Inbox");
        }

    }
}
