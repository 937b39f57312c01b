/*
 * One action entry: id, name, value and the act string.
 */
namespace Attain.Contract.Models;

public class HubObjectActionModel
{
    public int Id { get; set; }

    public string Name { get; set; }

    public string Value { get; set; }

    public string Act { get; set; }
}
