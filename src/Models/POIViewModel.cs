using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
}
