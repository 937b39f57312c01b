/*
 * Minimal account reference with its linked IndividualId.
 */
namespace Attain.Contract.Models;

public class AccountBasicModel
{
    public int AccId { get; set; }
    public string AccName { get; set; }
    public int IndividualId { get; set; }
}
