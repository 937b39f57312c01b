/*
 * Creates a person record, and optionally a user account, on the shared Db context, and returns
 * the caller's model filled in with the new values. Input is checked first: field validation,
 * case-insensitive login and identity uniqueness, and a loop check on the requested links. After
 * that, the person, organization and department links, account, licenses, settings, identity,
 * external link and person links are all staged and written by one SaveChangesAsync. When
 * recalcSecurity is set, a self-inheritance row is saved next, and then the security service is
 * called once for each collected person link. Any exception clears the change tracker before it is
 * rethrown.
 */
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract.Misc;
using Attain.Core.Contract.Utility;
using Attain.Storage;
using Attain.Storage.Contract;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using OtpNet;
using System.Transactions;

namespace Attain.Core.Utility
{

	public partial class IndividualsUtilityService : UtilityService, Contract.Utility.IIndividualsUtilityService
	{
		public async Task<IndItemModel> CreateAsync(IndModel ind, bool indActive = true, bool recalcSecurity = false)
		{
			// Password rules come from the auth settings, and they are checked before any database
			// work, so a bad password fails with nothing staged.
			ind.Validate(minPasswordLength: Utility.AuthSettings.GetMinAccountPassword(), enforcePasswordComplexity: Utility.AuthSettings.EnforcePasswordComplexity(), checkPassPolicy: Utility.AuthSettings.ValidatePasswordReuse);

			if (ind.HasLinkedAccount && ind.LinkedAccount != null)
			{
				var login = ind.LinkedAccount.AccName?.Trim();
				if (!string.IsNullOrWhiteSpace(login))
				{
					// Both sides are trimmed and lowercased, so " Ann " collides with an existing
					// "ann".
					if (Db.Set<CORAccount>().Any(a => a.Login.ToLower() == login.ToLower()))
						throw new AttainException($"'{login}' is already in use by another account.");
				}
				var identity = ind.LinkedAccount.Identity?.Trim();
				if (!string.IsNullOrWhiteSpace(identity))
				{
					// This matches identities across every authenticator, while the later check
					// only looks within one authenticator.
					if (Db.Set<AccountIdentity>().Any(a => a.Identity.ToLower() == identity.ToLower()))
						throw new AttainException($"'{identity}' is already in use by another account identity.");
				}
			}

			if (ind.IndLinks != null)
			{
				// Runs with both ids set to 0, before the new person exists; because it is
				// awaited, any exception it raises stops the add before anything is staged.
				await Utility.Links.RelationLoopExistsAsync<IndItemLinkedModel>(0, 0, "ind", ind.IndLinks);
			}

			// These are declared outside the try so that the code after it can read the saved ids,
			// and corIndLinks keeps the staged links for the security pass.
			CORInd? corInd = null;
			CORAccount? corAcc = null;
			var corIndLinks = new List<CORIndToInd>();

			Contract.Misc.Utils.GenerateCidWithSpace();

			var item = ind;
			// When inactive, the status with InternalRef "13" is used. When active, the default
			// "ind" status is used, or else the first "ind" status; if nothing is found, Status
			// stays null.
			REFStatus status;
			if (!indActive)
			{
				status = Db.Set<REFStatus>().FirstOrDefault(x => x.InternalRef == "13");
			}
			else
			{
				status = Db.Set<REFStatus>().Include(x => x.Subject).FirstOrDefault(s => s.Subject.InternalRef == "ind" && s.Default);
				if (status == null)
				{
					status = Db.Set<REFStatus>().Include(x => x.Subject).FirstOrDefault(s => s.Subject.InternalRef == "ind");
				}
			}

            // Everything up to SaveChangesAsync is only staged on the context, so a failure before
            // that point writes nothing.
            try
            {
				// ItemType falls back from the default type of subject 2 to any type of subject 2.
				corInd = Db.Set<CORInd>().Add(new CORInd
				{
					FirstName = item.FirstName,
					MiddleName = item.MiddleName.NullIfEmpty(),
					LastName = item.LastName,
					PreferredName = item.PreferredName.NullIfEmpty(),
					Prefix = item.Prefix.NullIfEmpty(),
					Suffix = item.Suffix.NullIfEmpty(),
					Status = status,
					ItemType = Db.Set<REFType>().FirstOrDefault(t => t.SubjectId == 2 && t.Default) ?? Db.Set<REFType>().FirstOrDefault(t => t.SubjectId == 2),
				}).Entity;

				// Uses whatever organization comes back first and the role with mask 2; if either
				// is missing, FirstOrDefault().Id throws and the catch clears the tracker.
				_ = Db.Set<CORIndToOrg>().Add(new CORIndToOrg()
				{
					Ind = corInd,
					OrgId = Db.Set<COROrg>().FirstOrDefault().Id,
					RoleId = Db.Set<SECRole>().FirstOrDefault(r => (int)r.Mask == 2).Id,
				}).Entity;

                // A null department and a department with Id 0 both skip this link.
                if (item.Department?.Id > 0)
                {
					_ = Db.Set<CORIndToDepartment>().Add(new CORIndToDepartment()
					{
						Ind = corInd,
						DepartmentId = item.Department.Id,
						RoleId = Db.Set<SECRole>().FirstOrDefault(r => (int)r.Mask == 2).Id
					}).Entity;
				}

				if (item.HasLinkedAccount && item.LinkedAccount != null)
                {
                    var uniqueId = Guid.Empty;
                    if (!string.IsNullOrWhiteSpace(item.LinkedAccount.InternalId))
                    {
                        Guid.TryParse(item.LinkedAccount.InternalId, out uniqueId);
                    }

                    // This setting only matters when the caller gave no LiveDate: it gives the
                    // current UTC time if on, and null if off.
                    var liveDateAuto = Db.Set<REFSetting>().GetSetting<bool>(x => x.SetAccLiveDateAuto);
                    // With no password, the stored hash is an empty string, there is no expiry,
                    // and the temporary flag is forced to false.
                    var hasPassword = !string.IsNullOrWhiteSpace(item.LinkedAccount.AccPassword);

					// The MFA secret is 20 random bytes in Base32, which is 160 bits / 5 = 32
					// characters.
					corAcc = Db.Set<CORAccount>().Add(new CORAccount
					{
						Login = item.LinkedAccount.AccName?.Trim(),
						Password = hasPassword ? Attain.Contract.Misc.PasswordHash.CreateHash(item.LinkedAccount.AccPassword) : "",
						PasswordExpire = hasPassword ? Utility.AuthSettings.GetNextPasswordExpireDate() : null,
						PasswordTemporary = hasPassword ? item.LinkedAccount.PasswordTemporary : false,
						Ind = corInd,
						RoleId = 3,
						Active = item.LinkedAccount.Active,
						IgnoreEtl = item.LinkedAccount.IgnoreEtl,
						MfaSecret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20)),
						UniqueId = uniqueId == Guid.Empty ? Guid.NewGuid() : uniqueId,
						ManualLockTime = item.LinkedAccount.ManualLockTime,
						LiveDate = item.LinkedAccount.LiveDate ?? (liveDateAuto ? DateTime.UtcNow : default(DateTime?)),
						LiveDateRequiresApproval = item.LinkedAccount.LiveDateRequiresApproval
					}).Entity;

                    // add licenses
                    if (item.LinkedAccount?.Licenses?.Count > 0)
                    {
                        // One row is added per list entry, so a license listed twice yields two
                        // rows.
                        foreach (var card in item.LinkedAccount.Licenses)
                        {
							_ = Db.Set<CORAccountToLicense>().Add(new CORAccountToLicense
							{
								Account = corAcc,
								LicenseId = card.LicenseId,
							}).Entity;
						}
                    }

					// This and the two layout-mode blocks below follow one pattern: find this
					// account's setting by key and update it, otherwise add a new one that points
					// at the matching AccountDefaultSetting.
					if (item.LinkedAccount.Licenses.Any(l => l.FeatureIds.Contains(29)) && item.DefaultAchFavorite != null && item.DefaultAchFavorite.Id > 0)
					{
						var defAchSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "general*default-ach-favorite" && s.AccountId == corAcc.Id);
						if (defAchSetting != null)
						{
							var fave = Db.Set<REFFavorite>().FirstOrDefault(f => f.Id == item.DefaultAchFavorite.Id);
							if (fave != null)
							{
								defAchSetting.Value = fave.InternalRef;
								Db.Set<AccountSetting>().Update(defAchSetting);
							}
						}
						// default ach favorite has been selected and has no existing account setting, just create one with the default
						else
						{
							_ = Db.Set<AccountSetting>().Add(new AccountSetting()
							{
								Account = corAcc,
								InternalRef = "general*default-ach-favorite",
								Value = item.DefaultAchFavorite.InternalId,
								Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == "general*default-ach-favorite"),
							}).Entity;
						}
					}

					if (item.NestedLayoutMode != null && item.NestedLayoutMode.Id > 0)
					{
						var nestedLayoutModeSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "nested*layout-mode" && s.AccountId == corAcc.Id);
						if (nestedLayoutModeSetting != null)
						{
							nestedLayoutModeSetting.Value = item.NestedLayoutMode.InternalId;
							Db.Set<AccountSetting>().Update(nestedLayoutModeSetting);
						}
						// no existing account setting, just create one with the selected value
						else
						{
							_ = Db.Set<AccountSetting>().Add(new AccountSetting()
							{
								Account = corAcc,
								InternalRef = "nested*layout-mode",
								Value = item.NestedLayoutMode.InternalId,
								Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == "nested*layout-mode"),
							}).Entity;
						}
					}

					if (item.RgraphLayoutMode != null && item.RgraphLayoutMode.Id > 0)
					{
						var rgraphLayoutModeSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "rgraph*layout-mode" && s.AccountId == corAcc.Id);
						if (rgraphLayoutModeSetting != null)
						{
							rgraphLayoutModeSetting.Value = item.RgraphLayoutMode.InternalId;
							Db.Set<AccountSetting>().Update(rgraphLayoutModeSetting);
						}
						// no existing account setting, just create one with the selected value
						else
						{
							_ = Db.Set<AccountSetting>().Add(new AccountSetting()
							{
								Account = corAcc,
								InternalRef = "rgraph*layout-mode",
								Value = item.RgraphLayoutMode.InternalId,
								Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == "rgraph*layout-mode"),
							}).Entity;
						}
					}

					// An SSO identity is created only if it is non-blank, has no inner space after
					// trimming, HasLinkedIdentity is true, an authenticator with value 1 exists,
					// and both SingleSignOn and UseAdfs are on; otherwise it is skipped without an
					// error.
					if (!string.IsNullOrWhiteSpace(item.LinkedAccount.Identity) && !item.LinkedAccount.Identity.Trim().Contains(" ") && item.HasLinkedIdentity)
					{
						var authenticator = Db.Set<AccountAuthenticator>().FirstOrDefault(x => (int)x.Authentication == 1);
						// AD identity
						if (authenticator != null)
						{
							if (AttainSettings.Authentication?.SingleSignOn ?? false)
							{
								if (AttainSettings.Authentication?.UseAdfs ?? false)
								{
									item.LinkedAccount.Identity = item.LinkedAccount.Identity.Trim();
									// An exact match scoped to this authenticator; the throw
									// passes through the catch, which discards everything staged
									// so far.
									if (Db.Set<AccountIdentity>().FirstOrDefault(x => x.Identity.Equals(item.LinkedAccount.Identity) && x.AuthenticatorId == authenticator.Id) == null)
									{
										_ = Db.Set<AccountIdentity>().Add(new AccountIdentity
										{
											Account = corAcc,
											AuthenticatorId = authenticator.Id,
											Identity = item.LinkedAccount.Identity,
											Active = item.LinkedAccount.IdentityActive && item.HasLinkedIdentity,
											Exclusive = item.LinkedAccount.IdentityExclusive && item.HasLinkedIdentity
										}).Entity;
									}
									else
										throw new AttainException($"'{item.LinkedAccount.Identity}' is already in use by another account.");
								}
							}
						}
					}

					// Stores InternalId untrimmed, even though the space test above uses the
					// trimmed value.
					if (!string.IsNullOrWhiteSpace(item.LinkedAccount.InternalId) && !item.LinkedAccount.InternalId.Trim().Contains(" "))
					{
						_ = Db.Set<EXTUserToAccount>().Add(new EXTUserToAccount
						{
							Account = corAcc,
							InternalId = item.LinkedAccount.InternalId
						}).Entity;
					}
				}


				foreach (var link in item.IndLinks)
				{
					// A LinkSide of "parent" (in any case) makes the linked person the parent and
					// the new person the child; any other value reverses them. An unknown id
					// leaves that side null.
					var parent = link.LinkSide.ToLower() == "parent";
					var indLink = Db.Set<CORIndToInd>().Add(new CORIndToInd
					{
						Parent = parent ? Db.Set<CORInd>().FirstOrDefault(x => x.Id == link.Id) : corInd,
						Child = parent ? corInd : Db.Set<CORInd>().FirstOrDefault(x => x.Id == link.Id),
						RoleId = 5,
						LinkTypeId = 13
					}).Entity;
					corIndLinks.Add(indLink);
				}

				// The first save assigns the database ids that the model and the inheritance row
				// need.
				await Db.SaveChangesAsync();

				if (item.HasLinkedAccount && item.LinkedAccount != null)
				{
					// Copies the generated account id and UniqueId back onto the caller's model.
					item.LinkedAccount.AccId = corAcc?.Id ?? 0;
					item.LinkedAccount.RemoteAccountUID = corAcc?.UniqueId ?? Guid.Empty;
				}

				if (recalcSecurity)
				{
					// A degree-0 row linking the person to itself, staged only after ids exist;
					// for id 42 the path is "-42-".
					_ = Db.Set<CORIndToIndInheritance>().Add(new CORIndToIndInheritance()
					{
						Ind1Id = corInd.Id,
						Ind2Id = corInd.Id,
						Direction = Attain.Contract.Enums.Direction.Self,
						Degree = 0,
						Path = $"-{corInd.Id}-",
					});

					// Saved before the per-link security calls run.
					await Db.SaveChangesAsync();

					// One GUID is shared by every security update made in this call.
					var recalcGuid = Guid.NewGuid().ToString("D");
					// Only links whose RoleId equals the Member role are used. Parent ids are
					// passed as (parent, new person) and child ids as (new person, child).
					int[] ipids = corIndLinks.Where(x => x.RoleId == 5).Select(x => x.ParentId).ToArray();
					int[] icids = corIndLinks.Where(x => x.RoleId == 5).Select(x => x.ChildId).ToArray();
					foreach (var id in ipids)
					{
						await Utility.Security.LinkIndToIndInheritanceUpdateAsync(id, corInd.Id, recalcGuid);
					}

					foreach (var id in icids)
					{
						await Utility.Security.LinkIndToIndInheritanceUpdateAsync(corInd.Id, id, recalcGuid);
					}
				}
            }
            catch (Exception)
            {
				// Detaches every staged and tracked entity on the shared context so later saves
				// cannot write a partial person; throw; keeps the original stack trace.
				Db.ChangeTracker.Clear();
				throw;
            }

			// Returns the same model instance it was given, now carrying the new id, title and
			// version.
			item.Title = corInd.GetIndTitle();
			item.Id = corInd.Id;
			item.Version = corInd.Version;
			return item;
		}
	}
}
