/*
 * Extends CoreItemModel with name parts, linked account and identity flags, bonuses, level, active
 * state and other individual fields. Both constructors leave LinkedAccount and Bonuses non-null by
 * creating an empty account and an empty list.
 */
using System;
using System.Collections.Generic;
using Attain.Contract.Dtos;

namespace Attain.Contract.Models;

public class IndItemModel : CoreItemModel
{
    public string FirstName { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string PreferredName { get; set; }
    public string Prefix { get; set; }
    public string Suffix { get; set; }
    public bool HasLinkedAccount { get; set; }

    public bool CanLinkIdentities { get; set; }

    public bool HasLinkedIdentity { get; set; }
    public AccountModel LinkedAccount { get; set; }

    public IList<BonusItemModel> Bonuses { get; set; }

    public bool Active { get; set; }
    public int Level { get; set; }

    public bool EtlIssue { get; set; }

    public string ShortTitle { get; set; }

    public string Secured { get; set; }

    /// <summary>
    /// Throws ArgumentNullException on a null source, and runs after the parameterless constructor,
    /// so the defaults exist before CopyProperties applies the source values.
    /// </summary>
    public IndItemModel(CoreItemModel baseObject)
        : this()
    {
        ArgumentNullException.ThrowIfNull(baseObject, nameof(baseObject));
        this.CopyProperties(baseObject, true);
    }

    public IndItemModel()
    {
        LinkedAccount = new AccountModel();
        Bonuses = new List<BonusItemModel>();
    }
}
