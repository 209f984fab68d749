/*
 * Renders the cluster view with the filter string as its model.
 */
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Controllers
{
    public class ClusterController : Controller
    {        
        [HttpGet]
        public ActionResult Index(string Filter)
        {
            // Casting to object picks the model overload instead of the view-name one.
            return View((object)Filter);
        }
    }
}
