/*
 * Plain data classes for startups, tasks and the assignment of a task to a company, with records
 * of approval and mentor confirmation. TaskAssignment ties a TaskItem to a company by an integer
 * CompanyId instead of an object reference.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class CompanyStartup
    {
        public String Name { get; set; }
        public Int32 Id { get; set; }
        public String VATNumber { get; set; }
    }

    public class TaskAssignment
    {
        public int Id { get; set; }
        public virtual TaskItem Task { get; set; }
        public DateTime DateCreated { get; set; }
        /// <summary>
        /// Null until the assignment is approved; DateConfirmed is likewise null until a mentor
        /// confirms it.
        /// </summary>
        public DateTime? DateApproved { get; set; }
        public virtual ApplicationUser ApprovedBy { get; set; }
        public virtual ApplicationUser ConfirmedByMentor { get; set; }
        public virtual ApplicationUser CreatedBy { get; set; }
        public DateTime? DateConfirmed { get; set; }
        /// <summary>
        /// Stored as the int column Company_Id, with no navigation property linking it to
        /// CompanyStartup.
        /// </summary>
        [Column("Company_Id", Order = 0, TypeName = "int")]
        public int CompanyId { get; set; }
    }

    public class TaskItem
    {
        public enum TaskArea
        {
            /// <summary>
            /// Values start at 1, so an unset Area of 0 matches no named member.
            /// </summary>
            POI = 1,
            POC = 2,
            POB = 3
        }
        public int Id { get; set; }
        public TaskArea Area { get; set; }
        public String Description { get; set; }
        public String Action { get; set; }
        public String ActionDescription { get; set; }
    }
}
