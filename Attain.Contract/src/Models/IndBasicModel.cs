/*
 * Minimal individual record: id, title, first and last name, and an active flag.
 */
using System.ComponentModel.DataAnnotations;
using Attain.Contract.Dtos;
using Attain.Contract.Enums;

namespace Attain.Contract.Models;

public class IndBasicModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public bool Active { get; set; }
}
