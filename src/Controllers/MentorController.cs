/*
 * Lets signed-in users view and edit mentor profiles. Index decides between the editable form, the
 * read-only profile and an error page from whose profile is asked for, whether it exists and the
 * caller's roles. The GET form pre-fills the caller's own profile. The POST action either edits an
 * existing profile or, for a super-admin submitting no user id, first creates a mentor account and
 * sends its confirmation mail. It then stores the profile fields, image and competences, and
 * finally deletes competence rows left without a profile.
 */
using DrateNo.ZENMEZO.ProofOfIdea.Shared;
using DrateNo.ZENMEZO.ProofOfIdea.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security;
using System;
using System.Linq;
using System.Web;
using System.Web.Helpers;
using System.Web.Mvc;
using System.Data.Entity;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user; the prefix applies only to actions with a Route
    /// attribute, here Index.
    /// </summary>
    [Authorize]
    [RoutePrefix("Mentor")]
    public class MentorController : Controller
    {
        /// <summary>
        /// Stays null unless assigned, so the getter falls back to the request's manager.
        /// </summary>
        private ApplicationUserManager _userManager;

        public ApplicationUserManager UserManager
        {
            get
            {
                // The fallback is not stored, so each access while the field is null asks the OWIN
                // context again.
                return _userManager ?? HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
            }
            private set
            {
                _userManager = value;
            }
        }

        // GET: Mentor
        [HttpGet]
        [Route("{userId:guid?}")]
        public async Task<ActionResult> Index(string userId = null)
        {
            // With no id in the route the caller sees their own profile; the guid constraint keeps
            // non-guid segments from matching this route.
            userId = userId ?? User.Identity.GetUserId();
            ViewBag.UserId = userId;

            var user = await HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().FindByIdAsync(userId);

            // An id with no account ends on the shared error view.
            if (user == null) {
                ViewBag.ErrorMessage = ResourceLang.ErrorUserNotFound;
                return View("Error");
            }

            // Blocked only when all three hold: no mentor profile, someone else's id, caller not a
            // super-admin. A caller's own page without a profile falls through to the read-only
            // view.
            if (user.Mentor == null && userId != User.Identity.GetUserId() && !HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().IsInRole(User.Identity.GetUserId(), "ZENMEZO_SuperAdmins"))
            {
                ViewBag.ErrorMessage = ResourceLang.ErrorProfileNotFound;
                return View("Error");
            }
            
            // && binds tighter than ||, so super-admins get the edit form for any user id that has a
            // mentor profile; a user without one is shown read-only.
            if (user.Mentor != null && (userId == User.Identity.GetUserId() && HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().IsInRole(User.Identity.GetUserId(), "ZENMEZO_Mentors") || HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().IsInRole(User.Identity.GetUserId(), "ZENMEZO_SuperAdmins")))
            {
                // Competences are flattened to their names for the form.
                var mentor = new MentorViewModel
                {
                    Biography = user.Mentor.Biography,
                    Competences = user.Mentor.Competences.Select(c => c.Name).ToArray(),
                    Email = user.Email,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    ImageUrl = user.ImageUrl,
                    LinkedinUrl = user.Mentor.Linkedin,
                    PhoneNumber = user.PhoneNumber,
                    UserId = user.Id
                };

                // Reuses the Create template so the edit posts back to the Create action.
                return View("Create", mentor);
            }
            
            // Read-only view; it relies on ViewBag.UserId set above to know whose profile to show.
            return View();
        }

        [HttpGet]
        public ActionResult Error()
        {
            return View();
        }

        [HttpGet]
        [Authorize(Roles = "ZENMEZO_Mentors,ZENMEZO_SuperAdmins")]
        public ActionResult Create()
        {
            // Only mentors get a pre-filled form; a super-admin outside the mentor role gets a
            // blank one, and posting it without a user id creates a new mentor.
            var user = UserManager.FindByName(User.Identity.Name);

            if (UserManager.IsInRole(user.Id, "ZENMEZO_Mentors"))
            {
                var mentor = new MentorViewModel
                {
                    Biography = user.Mentor.Biography,
                    Competences = user.Mentor.Competences.Select(c => c.Name).ToArray(),
                    Email = user.Email,
                    FirstName = user.FirstName,
                    ImageUrl = user.ImageUrl,
                    LastName = user.LastName,
                    LinkedinUrl = user.Mentor.Linkedin,
                    PhoneNumber = user.PhoneNumber,
                    UserId = user.Id
                };
                return View(mentor);
            }
            return View();
        }

        [HttpPost]
        [Authorize(Roles = "ZENMEZO_Mentors,ZENMEZO_SuperAdmins")]
        public async Task<ActionResult> Create(MentorViewModel mentor)
        {
            if (!ModelState.IsValid)
            {
                return View(mentor);
            }

            // Non-admins can only ever save their own profile, whatever id was posted.
            if (!User.IsInRole("ZENMEZO_SuperAdmins"))
            {
                mentor.UserId = User.Identity.GetUserId();
            }

            using (var db = new ApplicationDbContext())
            {
                // Starts as the posted id and is replaced by the new account's id when one is
                // created.
                string mentorUserId = mentor.UserId;
                if (string.IsNullOrWhiteSpace(mentor.UserId))
                {
                    var mentorUser = new ApplicationUser
                    {
                        UserName = mentor.Email,
                        Email = mentor.Email,
                        FirstName = mentor.FirstName,
                        LastName = mentor.LastName,
                        ImageUrl = ""
                    };
                    // The role link is set before creation; if the role row is missing, the
                    // account is created without it.
                    var mentorRole = db.Roles.FirstOrDefault(r => r.Name == "ZENMEZO_Mentors");
                    if (mentorRole != null)
                    {
                        mentorUser.Roles.Add(new IdentityUserRole { RoleId = mentorRole.Id, UserId = mentorUser.Id });
                    }
                    // Creating the empty profile together with the account lets the lookup below
                    // find a row for the new user.
                    mentorUser.Mentor = new MentorProfile();
                    var result = await UserManager.CreateAsync(mentorUser);
                    if (result.Succeeded)
                    {
                        // The link is absolute, using the current request's scheme, and goes into
                        // the mail body in place of the placeholder.
                        var code = await UserManager.GenerateEmailConfirmationTokenAsync(mentorUser.Id);
                        var callbackUrl = Url.Action("ConfirmEmail", "Account", new { userId = mentorUser.Id, code = code }, protocol: Request.Url.Scheme);
                        await UserManager.SendEmailAsync(mentorUser.Id, ResourceLang.MailAccountCreateSubject, ResourceLang.MailAccountCreateBody.Replace("%%CALLBACK_URL%%", callbackUrl));
                    }
                    else
                    {
                        // Nothing was stored (an e-mail already taken): the errors go back on the form
                        result.Errors.ToList().ForEach(error => ModelState.AddModelError(string.Empty, error));
                        return View(mentor);
                    }
                    mentorUserId = mentorUser.Id;
                }

                // For a new account this finds the profile row stored by CreateAsync.
                var dbMentor = db.Mentors.FirstOrDefault(m => m.UserId == mentorUserId);
                // An upload replaces the image; without one an existing image is kept, and an
                // empty one, such as the new account's "", gets the default picture.
                if (dbMentor.User.ImageUrl.Length > 0)
                {
                    dbMentor.User.ImageUrl = HttpImageUpload.Save(HttpContext) ?? dbMentor.User.ImageUrl;
                }
                else
                {
                    dbMentor.User.ImageUrl = HttpImageUpload.Save(HttpContext) ?? "/Content/Images/profileimage.png";
                }
                dbMentor.User.FirstName = mentor.FirstName;
                dbMentor.User.LastName = mentor.LastName;
                dbMentor.Biography = mentor.Biography;
                dbMentor.Linkedin = mentor.LinkedinUrl;
                dbMentor.User.PhoneNumber = mentor.PhoneNumber;
                dbMentor.DateUpdated = DateTime.Now;

                // A null list leaves stored competences untouched; an empty list clears them.
                if (mentor.Competences != null)
                {
                    if (dbMentor.Competences == null) dbMentor.Competences = new List<CompetenceItem>();
                    // Clearing unlinks the items from the profile rather than deleting them,
                    // leaving rows for the statement after saving.
                    dbMentor.Competences.Clear();
                    // The collection was just cleared, so this set starts empty; it records each
                    // competence added, so a repeated entry in the posted list is stored once.
                    var competences = new HashSet<string>(dbMentor.Competences.Select(c => c.Name).Distinct());
                    foreach (var competence in mentor.Competences)
                    {
                        // Add returns false for a name already seen, so posting C#, SQL, C# stores
                        // two items.
                        if (competences.Add(competence))
                        {
                            dbMentor.Competences.Add(new CompetenceItem { Name = competence });
                        }
                    }
                }
                await db.SaveChangesAsync();
                // Runs after saving so the rows just unlinked already have a null key; it removes
                // every unlinked competence in the table, not only this mentor's.
                await db.Database.ExecuteSqlCommandAsync("DELETE FROM CompetenceItems WHERE [MentorProfile_UserId] IS NULL");
                
                // Only a super-admin creating a new mentor reaches this with a null id, and they
                // return to the administration page.
                if (mentor.UserId == null)
                {
                    return RedirectToAction("Index", "Administration");
                }
            }
            
            // Edits of existing profiles return to the Mentor index, which shows the caller's own
            // profile.
            return RedirectToAction("Index", "Mentor");
        }

        /// <summary>
        /// Has no verb attribute, so it answers any HTTP method by rendering its view.
        /// </summary>
        public ActionResult Companies()
        {
            return View();
        }
    }
}
