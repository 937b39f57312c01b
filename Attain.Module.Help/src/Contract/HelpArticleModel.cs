/*
 * Full help article as exchanged with callers: besides the list fields it carries the content
 * body, a section value and created and modified audit stamps.
 */
using Attain.Core.Contract;
using System;
using System.Collections.Generic;

namespace Attain.Module.Help.Contract;

public class HelpArticleModel
{
    public int id { get; set; }
    public string section { get; set; }
    public string title { get; set; } = string.Empty;
    public string slug { get; set; } = string.Empty;
    public string content { get; set; } = string.Empty;
    public int order { get; set; }
    public int? parentId { get; set; }
    public DateTime createdAt { get; set; }
    public string createdBy { get; set; } = string.Empty;
    public DateTime modifiedAt { get; set; }
    public string modifiedBy { get; set; } = string.Empty;
    public HelpCategoryModel category { get; set; }
    /// <summary>
    /// Tags start as an empty list, so a new model can be added to without a null check.
    /// </summary>
    public ICollection<HelpTagModel> tags { get; set; } = new List<HelpTagModel>();
}
