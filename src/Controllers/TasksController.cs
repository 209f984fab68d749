/*
 * Lets users open their company's task list, approve tasks and see per-area progress.
 * ToggleTaskStatus opens its own ApplicationDbContext, finds the task only inside a company where
 * the caller is mentor or member, and flips its approval. GetTaskAreaStatus reads tasks either
 * from the user's selected company or from the request's OWIN database context, and sums up an
 * area as 0, 1 or 2.
 */
using DrateNo.ZENMEZO.ProofOfIdea.Models;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using static DrateNo.ZENMEZO.ProofOfIdea.Models.TaskItem;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    [RoutePrefix("Tasks")]
    public class TasksController : Controller
    {
        // GET: Tasks
        public ActionResult Index()
        {
            var user = HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().FindById(User.Identity.GetUserId());
            // Users with no companies get an error page; a user who is not found still gets the
            // normal view.
            if(user != null && user.Companies.Count <= 0)
            {
                ViewBag.ErrorMessage = ResourceLang.TaskListNotAssociatedWithCompany;
                return View("Error");
            }

            return View();
        }

        public ActionResult Error()
        {
            return View();
        }

        [Route("ToggleTaskStatus/{TaskId}")]
        public bool ToggleTaskStatus(int TaskId, int CompanyId = -1)
        {
            using (var db = new ApplicationDbContext())
            {
                var userId = User.Identity.GetUserId();
                //only the company's members and its mentor approve its tasks
                var task = db.Companies.FirstOrDefault(c => c.Id == CompanyId && userId != null && (c.MentorId == userId || c.Members.Any(m => m.Id == userId)))?.Tasks.FirstOrDefault(t => t.Id == TaskId);
                // A null task means the company id did not match, the caller is neither mentor nor
                // member, or the task is not in that company; each of these returns false.
                if (task != null)
                {
                    var user = db.Users.FirstOrDefault(u => u.Id == userId);
                    // Approval toggles: an unapproved task gets the caller and the current time,
                    // and an approved one is cleared, so two calls restore the first state.
                    if (task.ApprovedBy == null)
                    {
                        task.ApprovedBy = user;
                        task.DateApproved = DateTime.Now;
                    }
                    else
                    {
                        task.ApprovedBy = null;
                        task.DateApproved = null;
                    }
                    db.SaveChanges();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The state of an area's tasks in the given company, or without one in the user's selected
        /// company: 0 while some task is not approved, 1 when all are approved, 2 when the mentor
        /// has confirmed them all.
        /// </summary>
        public int GetTaskAreaStatus(TaskArea taskArea, int CompanyId = -1)
        {
            var user = HttpContext.GetOwinContext().GetUserManager<ApplicationUserManager>().FindById(User.Identity.GetUserId());
            // A value of -1 picks the user's selected company; any other value is looked up by id.
            var company = CompanyId == -1 ? user?.Profile?.SelectedCompany : HttpContext.GetOwinContext().Get<ApplicationDbContext>().Companies.FirstOrDefault(c => c.Id == CompanyId);
            var tasks = company?.Tasks.Where(t => t.Task.Area == taskArea).ToList();
            // No company, or no tasks in the area, yields 0, the same as unfinished work.
            if (tasks == null || tasks.Count == 0)
            {
                return 0;
            }
            // Confirmation is tested first, so three tasks that all have DateConfirmed give 2,
            // while only two of three approved gives 0.
            return tasks.All(t => t.DateConfirmed != null) ? 2 : tasks.All(t => t.DateApproved != null) ? 1 : 0;
        }
    }
}
