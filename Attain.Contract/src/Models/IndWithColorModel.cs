/*
 * Individual summary with id, title, color, last name and active flag.
 */
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class IndWithColorModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Color { get; set; }
    public string LastName { get; set; }
    public bool Active { get; set; }
}
