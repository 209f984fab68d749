/*
 * Entity for a company's business proposal: CompanyId is the foreign key behind Company, Version
 * and Status describe the proposal, and ProposalAnswers collects its answers, one per question
 * number.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web;
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class BusinessProposal
    {
        /// <summary>
        /// Values start at 1, so an unset Status of 0 matches no named member.
        /// </summary>
        public enum ProposalStatus
        {
            Open = 1,
            Closed = 2,
            Draft = 3
        }

        public int Id { get; set; }

        public int CompanyId { get; set; }

        [ForeignKey("CompanyId")]
        public virtual Company Company { get; set; }

        public int Version { get; set; }

        public ProposalStatus Status { get; set; }

        public virtual ICollection<ProposalAnswer> ProposalAnswers { get; set; }
    }
}
