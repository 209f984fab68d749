/*
 * Extra data for one user, keyed by that user's Id, holding birth date, occupation, school years,
 * previous startups and an optional selected company.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class UserProfile
    {
        public UserProfile()
        {
            // Starts with an empty list so Add works on a new profile without a null check.
            PreviousStartups = new List<CompanyStartup>();
        }

        /// <summary>
        /// No explicit values, so Student is 0 and is what an unset profile gets.
        /// </summary>
        public enum OccupationTypes
        {
            Student, Unemployed, Other
        }

        [Key]
        [ForeignKey("User")]
        public string UserId { get; set; }
        public virtual ApplicationUser User { get; set; }

        /// <summary>
        /// The same format is used for display and editing, e.g. 5 March 2001 shows as
        /// "05/03/2001".
        /// </summary>
        [Required]
        [DisplayFormat(DataFormatString = "{0:dd/MM/yyyy}", ApplyFormatInEditMode = true)]
        public DateTime DateOfBirth { get; set; }

        public OccupationTypes CurrentOccupation { get; set; }

        public string SchoolName { get; set; }

        public Int16 SchoolYearStart { get; set; }

        public Int16 SchoolYearEnd { get; set; }

        /// <summary>
        /// A Byte holds 0 to 255 and is stored apart from the PreviousStartups collection.
        /// </summary>
        public Byte PreviousStartupsCount { get; set; }

        public virtual ICollection<CompanyStartup> PreviousStartups { get; set; }

        /// <summary>
        /// Nullable, so the link to Company is optional.
        /// </summary>
        public int? SelectedCompanyId { get; set; }
        public virtual Company SelectedCompany { get; set; }

        public int ImpressionCount { get; set; }

        public DateTime? DateUpdated { get; set; }
    }
}
