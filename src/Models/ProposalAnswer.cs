/*
 * Entity for one answer inside a business proposal: a composite unique index lets each proposal
 * have at most one answer per question number, and Attachments links files to the answer.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class ProposalAnswer
    {

        public ProposalAnswer()
        {
        }

        [Key]
        public int Id { get; set; }

        /// <summary>
        /// Parts 1 and 2 form one unique index; for example, a second answer to question 3 of
        /// proposal 7 fails on save, while question 3 of proposal 8 is allowed.
        /// </summary>
        [Index("IX_QniqueAnswer", 1, IsUnique = true)]
        public int QuestionNo { get; set; }

        [Index("IX_QniqueAnswer", 2, IsUnique = true)]
        public int BusinessProposalId { get; set; }

        public string Comment { get; set; }


        [ForeignKey("BusinessProposalId")]
        public virtual BusinessProposal BusinessProposal { get; set; }

        public virtual ICollection<AnswerAttachment> Attachments { get; set; }

        [AllowHtmlAttribute]
        [Required]
        public string Body { get; set; }

    }
}
