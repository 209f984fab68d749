/*
 * Lookup entity with an integer key and a Name, referenced by Company.ClusterId.
 */
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace DrateNo.ZENMEZO.ProofOfIdea.Models
{
    public class ClusterItem
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
