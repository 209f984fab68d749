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
                var task = db.Companies.FirstOrDefault(c => c.Id == CompanyId)?.Tasks.FirstOrDefault(t => t.Id == TaskId);
                if (task != null)
                {
                    var userId = User.Identity.GetUserId();
                    var user = db.Users.FirstOrDefault(u => u.Id == userId);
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

        public int GetTaskAreaStatus(TaskArea taskArea)
        {
            return 0;
        }
    }
}
