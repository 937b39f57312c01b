/*
 * Holds an individual's id with first and last name.
 */
namespace Attain.Contract.Models;

public class IndividualNameModel
{
    public int Id { get; set; }
    public string FirstName { get; set; }

    public string LastName { get; set; }
}
