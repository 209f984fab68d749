/*
 * Serves the pages for viewing, creating and editing a company record, its member list and its
 * per-area task confirmations, and each action opens its own ApplicationDbContext for the request.
 * Viewing goes through Index to Edit, which counts an impression and uses mayEdit to choose
 * between the editable form and the read-only page. The GET Create prepares the form, and the POST
 * Create saves it, rebuilds the members, seeds default tasks and sends welcome and mentor messages
 * through ZENMEZOMessenger. After a save, users who are not super admins land on the Tasks page
 * with UpdComSel=true, which stores the company as their selected one. SubmitConfirmation lets
 * users ask the mentor to confirm a task area and lets the mentor mark it confirmed.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

using MimeTypes;
using DrateNo.ZENMEZO.ProofOfIdea.Shared;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    /// <summary>
    /// Every action needs a signed-in user unless it is marked AllowAnonymous, and the routes below
    /// sit under the company prefix.
    /// </summary>
    [Authorize]
    [RoutePrefix("company")]
    public class CompanyController : Controller
    {
        [HttpGet]
        public async Task<ActionResult> Index()
        {
            // Without an id the call goes on to Edit with -1, so unless a company has that id,
            // Edit finds none and shows the error page.
            return await this.Index(id: -1);
        }

        [AllowAnonymous]
        [HttpGet]
        [Route("{id:int}")]
        public async Task<ActionResult> Index(int id = -1)
        {
            // Edit is called here as a plain method, so its own route and verb attributes play no
            // part; viewing a company takes the same path as opening it for editing.
            return await this.Edit(companyId: id);
        }

        [HttpGet]
        [Route("Edit/{companyId:int?}")]
        public async Task<ActionResult> Edit(int companyId = -1)
        {
            // This is set before the lookup so it is present on every view this action returns,
            // the error page included.
            this.ViewBag.CompanyId = companyId;
            var dbCompany = new Company();
            using (var db = new ApplicationDbContext())
            {
                // The assignment inside the condition replaces the placeholder Company; when no
                // row matches, dbCompany becomes null and the else branch returns before mayEdit
                // can read it.
                if ((dbCompany = await db.Companies.FirstOrDefaultAsync(c => c.Id == companyId)) != null)
                {
                    // Each page view counts as one impression and is saved at once, before the
                    // permission check, so the count rises for readers and editors alike.
                    dbCompany.ImpressionCount++;
                    await db.SaveChangesAsync();
                }
                else
                {
                    this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyNotFound;
                    return View("Error");                    
                }

                // Users allowed to edit get the Create view, which serves as the editable form;
                // everyone else gets the Edit view for the same view model.
                if (this.mayEdit(dbCompany))
                {
                    return View("Create", this.getCompanyVM(dbCompany));
                }
                else
                {
                    return View("Edit", this.getCompanyVM(dbCompany));
                }
            }
        }

        /// <summary>
        /// Resolves the user manager from the OWIN context on every access; mayEdit, the POST
        /// Create and ChangeStatus rely on it for the super admin role check.
        /// </summary>
        public ApplicationUserManager UserManager
	        {
	            get
	            {
	                return HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>();
	            }
	        }

        [HttpGet]
        [Route("Create/{companyId:int?}")]
        public async Task<ActionResult> Create(int companyId = -1)
        {
            // The user is loaded up front because both branches need its id: a new company gets
            // the current user as administrator, and an existing one is checked against it.
            var currentUser = HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().FindByName(User.Identity.Name);

            // Any negative id means a new company; 0 and above go to the lookup below.
            if (companyId < 0)
            {
                //create company, use current user as administrator
                return View(new CompanyViewModel { MentorId = null, AdministratorId = currentUser.Id });
            }
            
            this.ViewBag.CompanyId = companyId;
            var vmCompany = new CompanyViewModel();
            // Status starts as Active and the copy below does not set it, so the form shows Active
            // for an existing company as well.
            vmCompany.Status = Company.CompanyStatus.Active;
            
            using (var db = new ApplicationDbContext())
            {
                // The role is looked up by name so the super admin test can compare the user's
                // role ids; if no such role exists, only the mentor or the administrator can pass.
                IdentityRole superAdminRole = await db.Roles.FirstOrDefaultAsync(r => r.Name == "ZENMEZO_SuperAdmins");
                Company dbCompany = await db.Companies.FirstOrDefaultAsync(c => c.Id == companyId);

                // Access is granted to the company's mentor, its administrator, or a holder of the
                // super admin role, the same rule as mayEdit but tested against the loaded user's
                // roles.
                if (dbCompany != null && ((dbCompany.Mentor != null && dbCompany.Mentor.Id == currentUser.Id) || (dbCompany.Administrator != null && dbCompany.Administrator.Id == currentUser.Id || (superAdminRole != null && currentUser.Roles.FirstOrDefault(r => r.RoleId == superAdminRole.Id) != null))))
                {
                    //mentor, administrator and super administrators can edit
                    vmCompany.Id = dbCompany.Id;
                    vmCompany.AdministratorId = dbCompany.AdministratorId;
                    // This reads the id through the Cluster navigation property, whereas
                    // getCompanyVM copies ClusterId directly.
                    vmCompany.ClusterId = dbCompany.Cluster.Id;
                    vmCompany.Exit = dbCompany.Exit;
                    vmCompany.ExitBusiness = dbCompany.ExitBusiness;
                    vmCompany.ExitScale = dbCompany.ExitScale;
                    // Only member ids go to the view model; the POST Create turns them back into
                    // users.
                    vmCompany.Members = dbCompany.Members.Select(m => m.Id).ToArray();
                    vmCompany.Membership = dbCompany.Membership;
                    vmCompany.MentorId = dbCompany.MentorId;
                    vmCompany.Name = dbCompany.Name;
                    vmCompany.Place = dbCompany.Place;
                    vmCompany.ProfileDescription = dbCompany.ProfileDescription;
                    vmCompany.VATStatus = dbCompany.VATStatus;
                    vmCompany.Website = dbCompany.Website;
                    vmCompany.VATNumber = dbCompany.VATNumber;
                    vmCompany.LogoUrl = dbCompany.LogoUrl;
                }
                else if (dbCompany != null)
                {
                    
                    //only admins may edit
                    this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyEditNotAllowed.Replace("%%URL_VIEW_COMPANY%%", "/company/" + companyId);
                    return View("Error");
                }
                else if (dbCompany == null)
                {
                    this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyNotFound;
                    return View("Error");
                }
            }

            // Reached only when the user may edit, with the form filled from the stored company;
            // it posts back to the POST Create.
            return View("Create", vmCompany);
        }

        [HttpGet]
        public ActionResult Error()
        {
            // Renders the Error view directly; the other actions return View("Error") themselves
            // after putting a message in ViewBag.
            return base.View();
        }

        [HttpGet]
        [Route("{CompanyId:int}/Tasks")]
        public ActionResult Tasks(int CompanyId, bool UpdComSel = false)
        {
            using (var db = new ApplicationDbContext())
            {
                Company dbCompany;
                // A missing company ends at the error page before any change to the user's
                // profile.
                if ((dbCompany = db.Companies.FirstOrDefault(c => c.Id == CompanyId)) == null)
                {
                    this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyNotFound;
                    return base.View("Error");
                }

                // The redirect at the end of the POST Create sets this flag; it records this
                // company as the user's selected one, and nothing changes when the user has no
                // profile.
                if (UpdComSel)
                {
                    string UserId = User.Identity.GetUserId();
                    UserProfile userProfile;
                    if ((userProfile = db.Profiles.FirstOrDefault(p => p.UserId == UserId)) != null)
                    {
                        userProfile.SelectedCompanyId = CompanyId;
                        db.SaveChanges();
                    }
                }

                 //verify that mentor has been selected
                if (dbCompany.Mentor == null)
                {
                    // The selection above is already saved when this error is shown; the message
                    // links to the edit page so that a mentor can be chosen.
                    this.ViewBag.ErrorMessage = ResourceLang.ErrorMentorNotAssociated.Replace("%%COMPANY_EDIT_URL%%", "/company/edit/" + CompanyId);
                    return base.View("Error");
                }

                return base.View("Tasks", this.getCompanyVM(dbCompany));
            }
        }
        //the administrator, the mentor and super administrators edit a company
        private bool mayEdit(Company dbCompany)
        {
            // Checks the current user id against the administrator id and then the mentor id, and
            // only then falls back to the super admin role check through UserManager; Edit, the
            // POST Create and ChangeStatus all use this rule.
            return dbCompany.AdministratorId == User.Identity.GetUserId() || dbCompany.MentorId == User.Identity.GetUserId() || this.UserManager.IsInRole(User.Identity.GetUserId(), "ZENMEZO_SuperAdmins");
        }

        //builds the view model from a database company
        private CompanyViewModel getCompanyVM(Company dbCompany )
        {
            // Copies Status and Id as well, so the Edit, Create and Tasks views that use this
            // builder see the stored status.
            var vmCompany = new CompanyViewModel
            {
                AdministratorId = dbCompany.AdministratorId,
                ClusterId = dbCompany.ClusterId,
                Exit = dbCompany.Exit,
                ExitBusiness = dbCompany.ExitBusiness,
                ExitScale = dbCompany.ExitScale,
                Members = dbCompany.Members.Select(m => m.Id).ToArray(),
                Membership = dbCompany.Membership,
                MentorId = dbCompany.MentorId,
                Name = dbCompany.Name,
                Place = dbCompany.Place,
                ProfileDescription = dbCompany.ProfileDescription,
                VATStatus = dbCompany.VATStatus,
                Website = dbCompany.Website,
                VATNumber = dbCompany.VATNumber,
                LogoUrl = dbCompany.LogoUrl,
                Status = dbCompany.Status,
                Id = dbCompany.Id
            };

            return (vmCompany);
        }

        [HttpPost]
        [Route("Create/{CompanyId:int?}")]
        public async Task<ActionResult> Create(CompanyViewModel model, int CompanyId = -1)
        {
            try
            {
                // On a validation failure the posted model is shown again with its errors and
                // nothing is saved.
                if (ModelState.IsValid == false)
                {
                    return View(model);
                }

                using (var db = new ApplicationDbContext())
                {
                    var currentUser = HttpContext.Request.GetOwinContext().GetUserManager<ApplicationUserManager>().FindByName(User.Identity.Name);
                    
                    Company dbCompany;
                    // A company counts as new only when both the route id and the posted Id are 0
                    // or less; otherwise the row is loaded by the posted Id, not by the route id.
                    if (CompanyId <= 0 && model.Id <= 0)
                    {
                        // Only the plain fields are set here; administrator, mentor, cluster,
                        // members and tasks are set below on both paths.
                        dbCompany = new Company
                        {
                            Exit = model.Exit,
                            ExitBusiness = model.ExitBusiness,
                            ExitScale = model.ExitScale,
                            ImpressionCount = 0,
                            Place = model.Place,
                            ProfileDescription = model.ProfileDescription,
                            VATStatus = model.VATStatus,
                            Website = model.Website,
                            VATNumber = model.VATNumber,
                            Membership = model.Membership,
                            Name = model.Name,
                            DateCreated = DateTime.Now,
					        Status = model.Status
                        };
                    }
                    else
                    {
                        dbCompany = await db.Companies.FirstOrDefaultAsync(c => c.Id == model.Id);
                        if (dbCompany == null)
                        {
                            this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyNotFound;
                            return View("Error");
                        }
                        // The same permission rule as the GET form is checked again here, because
                        // the check made when the form was shown does not carry over to the post.
                        if (this.mayEdit(dbCompany) == false)
                        {
                            //only the administrator, the mentor and super administrators can edit
                            this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyEditNotAllowed.Replace("%%URL_VIEW_COMPANY%%", "/company/" + model.Id);
                            return View("Error");
                        }
                        dbCompany.Exit = model.Exit;
                        dbCompany.ExitBusiness = model.ExitBusiness;
                        dbCompany.ExitScale = model.ExitScale;
                        dbCompany.Place = model.Place;
                        dbCompany.ProfileDescription = model.ProfileDescription;
                        dbCompany.VATStatus = model.VATStatus;
                        dbCompany.Website = model.Website;
                        dbCompany.VATNumber = model.VATNumber;
                        dbCompany.Membership = model.Membership;
                        dbCompany.Name = model.Name;
                    }

                    // The administrator is set for new and existing companies alike from the
                    // posted id; an unknown id leaves the navigation property null.
                    dbCompany.AdministratorId = model.AdministratorId;
                    dbCompany.Administrator = db.Users.FirstOrDefault(u => u.Id == model.AdministratorId);
                    //the new mentor is notified once the company is saved and has its id
                    bool mentorSelected = false;
                    // A blank mentor id leaves the current mentor in place; this code never clears
                    // the mentor.
                    if (string.IsNullOrWhiteSpace(model.MentorId) == false)
                    {
                        // This is true only for a real change, meaning there was no mentor or the
                        // mentor differs. Example: posting mentor A again for a company already
                        // mentored by A gives false, so A is not notified twice.
                        mentorSelected = dbCompany.Mentor == null || dbCompany.Mentor.Id != model.MentorId;
                        dbCompany.Mentor = db.Users.FirstOrDefault(u => u.Id == model.MentorId);
                        dbCompany.MentorId = model.MentorId;
                    }
                    // A cluster id of 0 or less keeps the current cluster.
                    if (model.ClusterId > 0)
                    {
                        dbCompany.Cluster = db.Clusters.FirstOrDefault(c => c.Id == model.ClusterId);
                        dbCompany.ClusterId = model.ClusterId;
                    }

                    //members who already belong to the company are not welcomed again
                    var formerMemberIds = dbCompany.Members?.Select(m => m.Id).ToList() ?? new List<string>();
                    // The old member ids were captured just before because the list is replaced
                    // here; the null-conditional covers a new company, which has no list yet.
                    dbCompany.Members = new List<ApplicationUser>();
                    // The administrator goes in before the posted ids. Example: former members {a,
                    // b}, posted {b, c} and administrator a give members {a, b, c} and a welcome
                    // only to c.
                    dbCompany.Members.Add(db.Users.FirstOrDefault(u => u.Id == model.AdministratorId)); //administrator is a member by definition

                    ApplicationUser memberUser;
                    if (model.Members != null)
                    {
                        foreach (string memberUserId in model.Members)
                        {
                            // Ids that match no user are skipped, with no error and no welcome.
                            if ((memberUser = db.Users.FirstOrDefault(u => u.Id == memberUserId)) != null)
                            {
                                dbCompany.Members.Add(memberUser);
                                if (formerMemberIds.Contains(memberUserId) == false)
                                {
                                    // Welcomes are sent one member at a time before
                                    // SaveChangesAsync, with the posted administrator as sender
                                    // and placeholders filled from the model and the loaded
                                    // administrator.
                                    await ZENMEZOMessenger.SendAsync(
                                        memberUserId,
                                        ResourceLang.CompanyWelcomeMessageBody,
                                        ResourceLang.CompanyWelcomeMessageSubject,
                                        model.AdministratorId,
                                        new Dictionary<string, string>
                                        {{"%%COMPANY_NAME%%", model.Name},
                                         {"%%FIRST_NAME%%", memberUser.FirstName},
                                         {"%%ADMINISTRATOR_FULLNAME%%", dbCompany.Administrator.Fullname}});
                                }
                            }
                        }
                    }

                    // Only a new company gets a fresh task list; an existing company whose Tasks
                    // is null keeps it null and gets no default tasks.
                    if (dbCompany.Tasks == null && CompanyId <= 0)
                    {
                        dbCompany.Tasks = new List<TaskAssignment>();
                    }
                    // An empty list, whether new or existing, is filled with one assignment per
                    // TaskItem in the database, so every such company starts with the full task
                    // catalogue.
                    if (dbCompany.Tasks != null && dbCompany.Tasks.Count == 0)
                    {
                        //create default tasks
                        foreach (TaskItem task in db.Tasks)
                        {
                            dbCompany.Tasks.Add( new TaskAssignment {
                                                                DateCreated = DateTime.Now, 
                                                                Task = task
                                                             });
                        }
                    }

                    //save the uploaded logo, otherwise keep the current one
                    dbCompany.LogoUrl = HttpImageUpload.Save(this.HttpContext) ?? dbCompany.LogoUrl;
                    dbCompany.DateUpdated = DateTime.Now;                    

                    // Uses the same new-company test as above; only then is the entity added,
                    // while a loaded company is already tracked and saved through its changes.
                    if (CompanyId <= 0 && model.Id <= 0)
                    {
                        dbCompany.DateCreated = DateTime.Now;
                        db.Companies.Add(dbCompany);
                    }

                    // This save assigns the id of a new company, which is why the redirect id and
                    // the mentor message URL are read after it.
                    await db.SaveChangesAsync();
                    if (CompanyId <= 0)
                    {
                        // The redirect below uses this id; for an existing company the route id is
                        // kept as posted.
                        CompanyId = dbCompany.Id; //load up new id
                    }
                    // The mentor hears of the selection only after the save, so the company URL
                    // carries a real id.
                    if (mentorSelected)
                    {
                        //send a notification to the user that they have been selected (model.MentorId)
                        string mentorSelectMessageBody = ResourceLang.MailMentorSelectedBody;
                        // Line breaks in the resource text become HTML breaks before the
                        // placeholders are filled, so the inserted values are not touched by this
                        // step.
                        mentorSelectMessageBody = mentorSelectMessageBody.Replace("\r\n", "<br>");
                        mentorSelectMessageBody = mentorSelectMessageBody.Replace("%%SENDER_NAME%%", currentUser.Fullname);
                        mentorSelectMessageBody = mentorSelectMessageBody.Replace("%%COMPANY_NAME%%", dbCompany.Name);
                        mentorSelectMessageBody = mentorSelectMessageBody.Replace("%%COMPANY_URL%%", "/Company/" + dbCompany.Id);
                        string mentorSelectMessageSubject = ResourceLang.MailMentorSelectedSubject.Replace("%%COMPANY_NAME%%", dbCompany.Name);
                        await ZENMEZOMessenger.SendAsync(model.MentorId, mentorSelectMessageBody, mentorSelectMessageSubject, this.User.Identity.GetUserId(), null);
                    }
                }

                /**
                 * admins go back to the admin panel
                 * users go back to their company tasks
                 */
                if (this.UserManager.IsInRole(User.Identity.GetUserId(), "ZENMEZO_SuperAdmins"))
                {
                    // The role is checked for the current user, not for the posted administrator;
                    // everyone else goes to the company's Tasks page with UpdComSel=true.
                    return RedirectToAction("", "Administration");
                }
                return Redirect("/Company/" + CompanyId + "/Tasks?UpdComSel=true");
            }
            catch (Exception)
            {
                throw;
            }
        }

        [AllowAnonymous]
        public async Task<ActionResult> List()
        {
            // Only renders the view; no data is loaded here.
            return View();
        }

        //Task confirmation
        [HttpPost]
        public async Task<ActionResult> SubmitConfirmation(int CompanyId, TaskItem.TaskArea TaskArea, string TaskVerify)
        {
            try
            {
                // TaskVerify selects the step: REQUESTCONFIRM asks the mentor to confirm TaskArea,
                // MENTORCONFIRM records the confirmation, and any other value changes nothing and
                // redirects to Index.
                var userId = User.Identity.GetUserId();

                using (var db = new ApplicationDbContext())
                {
                    var dbCompany = await db.Companies.FirstOrDefaultAsync(c => c.Id == CompanyId);
                    if (dbCompany == null)
                    {
                        this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyNotFound;
                        return View("Error");
                    }

                    // Both steps need a mentor, because the request is mailed to the mentor and
                    // the confirmation must come from the mentor.
                    if (dbCompany.Mentor == null)
                    {
                        this.ViewBag.ErrorMessage = ResourceLang.ErrorMentorNotAssociated.Replace("%%COMPANY_EDIT_URL%%", "/company/edit/" + dbCompany.Id);
                        return View("Error");
                    }

                    switch (TaskVerify)
                    {
                        case "REQUESTCONFIRM":
                            // The user is loaded only in this branch, to supply the sender's name
                            // and id for the message.
                            var currentUser = HttpContext.Request.GetOwinContext().GetUserManager<ApplicationUserManager>().FindByName(User.Identity.Name);
                            
                            //send a notification email to the current company's mentor for approval

                            string reviewMessageBody = ResourceLang.RequestConfirmationMailBody;
                            reviewMessageBody = reviewMessageBody.Replace("\r\n", "<br>");
                            reviewMessageBody = reviewMessageBody.Replace("%%SENDER_NAME%%", currentUser.FirstName + " " + currentUser.LastName);
                            reviewMessageBody = reviewMessageBody.Replace("%%TASK_AREA%%", TaskArea.ToString());
                            reviewMessageBody = reviewMessageBody.Replace("%%COMPANY_NAME%%", dbCompany.Name);
                            reviewMessageBody = reviewMessageBody.Replace("%%COMPANY_TASK_URL%%", "/Company/" + dbCompany.Id + "/tasks/");
                            // The subject is the company name, a colon and the resource subject,
                            // so requests for different companies can be told apart.
                            await ZENMEZOMessenger.SendAsync(
                                dbCompany.Mentor.Id, 
                                reviewMessageBody, 
                                dbCompany.Name + ": " + ResourceLang.RequestConfirmationMailSubject,
                                currentUser.Id, null);
                            break;

                        case "MENTORCONFIRM":
                            //only the company's mentor confirms
                            if (dbCompany.Mentor.Id != userId)
                            {
                                this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyEditNotAllowed.Replace("%%URL_VIEW_COMPANY%%", "/company/" + dbCompany.Id);
                                return View("Error");
                            }
                            //record the current user as confirming mentor
                            foreach (var task in from t in dbCompany.Tasks where t.Task.Area == TaskArea select t)
                            {
                                // Every assignment in the chosen area is stamped, including ones
                                // already confirmed, so a second confirmation overwrites the date
                                // and the mentor.
                                task.DateConfirmed = DateTime.Now;
                                // The user is looked up once per task, and the same record is
                                // assigned each time.
                                task.ConfirmedByMentor = db.Users.FirstOrDefault(u => u.Id == userId);
                            }
                            break;
                    }
                        
                    // For REQUESTCONFIRM or an unknown value nothing has changed, so this save
                    // writes nothing.
                    await db.SaveChangesAsync();
                }
                
                // The redirect is chosen from the same TaskVerify value after the context is
                // disposed, so the save has finished before the browser moves on.
                switch (TaskVerify)
                {
                    case "REQUESTCONFIRM":
                        return RedirectToAction("ConfirmationSent");

                    case "MENTORCONFIRM":
                        return RedirectToAction("Confirmed");

                    default:
                        return RedirectToAction("Index");
                }
            }
            catch (Exception)
            {
                // Any exception from the lookups, the messaging or the save ends here with a
                // generic failure page.
                this.ViewBag.ErrorMessage = ResourceLang.ErrorCompanyEditFailed;
                return View("Error");
            }
        }


        public ActionResult ConfirmationSent()
        {
            // Shown after a confirmation request has been mailed to the mentor.
            return base.View();
        }

        public ActionResult Confirmed()
        {
            // Shown after the mentor has confirmed a task area.
            return base.View();
        }

        [HttpPost]
        public async Task<ActionResult> ChangeStatus(CompanyViewModel model)
        {
            using (var db = new ApplicationDbContext())
            {
                var dbCompany = await db.Companies.FirstOrDefaultAsync(c => c.Id == model.Id);
                //those who edit the company change its status
                if (dbCompany != null && this.mayEdit(dbCompany))
                {
                    // Only Status is taken from the posted model; all other posted fields are
                    // ignored.
                    dbCompany.Status = model.Status;
                    await db.SaveChangesAsync();
                }
            }
            // Redirects to the company page whether or not the status changed, so a missing
            // company or a user who may not edit gets no error from this action.
            return Redirect("/Company/" + model.Id);
        }
       
    }
}
