/*
 * Carries a single integer id.
 */
namespace Attain.Contract.Models;

public class IdModel
{
    public int Id { get; set; }
}
