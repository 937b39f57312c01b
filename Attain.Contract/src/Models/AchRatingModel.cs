/*
 * Holds an optional deliverable rating.
 */
namespace Attain.Contract.Models;

public class AchRatingModel
{
    public int? Deliverable { get; set; }
}
