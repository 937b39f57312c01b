/*
 * A named template with its collection of section names.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class JsonTemplateModel
{
    public string Name { get; set; }

    public ICollection<string> Sections { get; set; }
}
