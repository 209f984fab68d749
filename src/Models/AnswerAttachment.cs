/*
 * Entity for a file attached to a proposal answer: ProposalAnswerId is the foreign key behind
 * Answer, and FileName and StorageFileName keep two separate name strings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Web.Mvc;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class AnswerAttachment
    {
        public Guid Id { get; set; }

        public int ProposalAnswerId { get; set; }

        [ForeignKey("ProposalAnswerId")]
        public virtual ProposalAnswer Answer { get; set; }

        public string FileName { get; set; }

        public string StorageFileName { get; set; }
    }


}
