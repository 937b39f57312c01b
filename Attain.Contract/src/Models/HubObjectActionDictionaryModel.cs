/*
 * Groups name, condition and action lists, plus dictionaries from a string key to arrays of values
 * and of specific actions.
 */
using System.Collections.Generic;

namespace Attain.Contract.Models;

public class HubObjectActionDictionaryModel
{
    public string[] Names { get; set; }
    public string[] Conditions { get; set; }
    public IDictionary<string, string[]> Values { get; set; }
    public string[] Actions { get; set; }
    public IDictionary<string, string[]> SpecActions { get; set; }
}
