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
					FirstName = ind.FirstName,
					MiddleName = ind.MiddleName.NullIfEmpty(),
					LastName = ind.LastName,
					PreferredName = ind.PreferredName.NullIfEmpty(),
					Prefix = ind.Prefix.NullIfEmpty(),
					Suffix = ind.Suffix.NullIfEmpty(),
					Status = status,
					ItemType = Db.Set<REFType>().FirstOrDefault(t => t.SubjectId == 2 && t.Default) ?? Db.Set<REFType>().FirstOrDefault(t => t.SubjectId == 2),
				}).Entity;

				// Uses whatever organization comes back first and the Viewer role; if either
				// is missing, FirstOrDefault().Id throws and the catch clears the tracker.
				Db.Set<CORIndToOrg>().Add(new CORIndToOrg()
				{
					Ind = corInd,
					OrgId = Db.Set<COROrg>().FirstOrDefault().Id,
					RoleId = Db.Set<SECRole>().FirstOrDefault(r => r.Mask == Role.Viewer).Id,
				});

                // A null department and a department with Id 0 both skip this link.
                if (ind.Department?.Id > 0)
                {
					Db.Set<CORIndToDepartment>().Add(new CORIndToDepartment()
					{
						Ind = corInd,
						DepartmentId = ind.Department.Id,
						RoleId = Db.Set<SECRole>().FirstOrDefault(r => r.Mask == Role.Viewer).Id
					});
				}

				if (ind.HasLinkedAccount && ind.LinkedAccount != null)
                {
                    var uniqueId = Guid.Empty;
                    if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.InternalId))
                    {
                        Guid.TryParse(ind.LinkedAccount.InternalId, out uniqueId);
                    }

                    // This setting only matters when the caller gave no LiveDate: it gives the
                    // current UTC time if on, and null if off.
                    var liveDateAuto = Db.Set<REFSetting>().GetSetting<bool>(x => x.SetAccLiveDateAuto);
                    // With no password, the stored hash is an empty string, there is no expiry,
                    // and the temporary flag is forced to false.
                    var hasPassword = !string.IsNullOrWhiteSpace(ind.LinkedAccount.AccPassword);

					// The MFA secret is 20 random bytes in Base32, which is 160 bits / 5 = 32
					// characters.
					corAcc = Db.Set<CORAccount>().Add(new CORAccount
					{
						Login = ind.LinkedAccount.AccName?.Trim(),
						Password = hasPassword ? Attain.Contract.Misc.PasswordHash.CreateHash(ind.LinkedAccount.AccPassword) : "",
						PasswordExpire = hasPassword ? Utility.AuthSettings.GetNextPasswordExpireDate() : null,
						PasswordTemporary = hasPassword ? ind.LinkedAccount.PasswordTemporary : false,
						Ind = corInd,
						RoleId = RegularAccountRoleId,
						Active = ind.LinkedAccount.Active,
						IgnoreEtl = ind.LinkedAccount.IgnoreEtl,
						MfaSecret = Base32Encoding.ToString(KeyGeneration.GenerateRandomKey(20)),
						UniqueId = uniqueId == Guid.Empty ? Guid.NewGuid() : uniqueId,
						ManualLockTime = ind.LinkedAccount.ManualLockTime,
						LiveDate = ind.LinkedAccount.LiveDate ?? (liveDateAuto ? DateTime.UtcNow : default(DateTime?)),
						LiveDateRequiresApproval = ind.LinkedAccount.LiveDateRequiresApproval
					}).Entity;

                    // add licenses
                    if (ind.LinkedAccount?.Licenses?.Count > 0)
                    {
                        // One row is added per list entry, so a license listed twice yields two
                        // rows.
                        foreach (var license in ind.LinkedAccount.Licenses)
                        {
							Db.Set<CORAccountToLicense>().Add(new CORAccountToLicense
							{
								Account = corAcc,
								LicenseId = license.LicenseId,
							});
						}
                    }

					// This and the two layout-mode blocks below follow one pattern: find this
					// account's setting by key and update it, otherwise add a new one that points
					// at the matching AccountDefaultSetting.
					if (ind.LinkedAccount.Licenses.Any(l => l.FeatureIds.Contains(29)) && ind.DefaultAchFavorite != null && ind.DefaultAchFavorite.Id > 0)
					{
						var defAchSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "general*default-ach-favorite" && s.AccountId == corAcc.Id);
						if (defAchSetting != null)
						{
							var fave = Db.Set<REFFavorite>().FirstOrDefault(f => f.Id == ind.DefaultAchFavorite.Id);
							if (fave != null)
							{
								defAchSetting.Value = fave.InternalRef;
								Db.Set<AccountSetting>().Update(defAchSetting);
							}
						}
						// default ach favorite has been selected and has no existing account setting, just create one with the default
						else
						{
							Db.Set<AccountSetting>().Add(new AccountSetting()
							{
								Account = corAcc,
								InternalRef = "general*default-ach-favorite",
								Value = ind.DefaultAchFavorite.InternalId,
								Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == "general*default-ach-favorite"),
							});
						}
					}

					if (ind.NestedLayoutMode != null && ind.NestedLayoutMode.Id > 0)
					{
						var nestedLayoutModeSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "nested*layout-mode" && s.AccountId == corAcc.Id);
						if (nestedLayoutModeSetting != null)
						{
							nestedLayoutModeSetting.Value = ind.NestedLayoutMode.InternalId;
							Db.Set<AccountSetting>().Update(nestedLayoutModeSetting);
						}
						// no existing account setting, just create one with the selected value
						else
						{
							Db.Set<AccountSetting>().Add(new AccountSetting()
							{
								Account = corAcc,
								InternalRef = "nested*layout-mode",
								Value = ind.NestedLayoutMode.InternalId,
								Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == "nested*layout-mode"),
							});
						}
					}

					if (ind.RgraphLayoutMode != null && ind.RgraphLayoutMode.Id > 0)
					{
						var rgraphLayoutModeSetting = Db.Set<AccountSetting>().FirstOrDefault(s => s.InternalRef == "rgraph*layout-mode" && s.AccountId == corAcc.Id);
						if (rgraphLayoutModeSetting != null)
						{
							rgraphLayoutModeSetting.Value = ind.RgraphLayoutMode.InternalId;
							Db.Set<AccountSetting>().Update(rgraphLayoutModeSetting);
						}
						// no existing account setting, just create one with the selected value
						else
						{
							Db.Set<AccountSetting>().Add(new AccountSetting()
							{
								Account = corAcc,
								InternalRef = "rgraph*layout-mode",
								Value = ind.RgraphLayoutMode.InternalId,
								Default = Db.Set<AccountDefaultSetting>().FirstOrDefault(x => x.InternalRef == "rgraph*layout-mode"),
							});
						}
					}

					// An SSO identity is created only if it is non-blank, has no inner space after
					// trimming, HasLinkedIdentity is true, an ADFS authenticator exists,
					// and both SingleSignOn and UseAdfs are on; otherwise it is skipped without an
					// error.
					if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.Identity) && !ind.LinkedAccount.Identity.Trim().Contains(" ") && ind.HasLinkedIdentity)
					{
						var authenticator = Db.Set<AccountAuthenticator>().FirstOrDefault(x => x.Authentication == AuthType.ADFS);
						// AD identity
						if (authenticator != null)
						{
							if (AttainSettings.Authentication?.SingleSignOn ?? false)
							{
								if (AttainSettings.Authentication?.UseAdfs ?? false)
								{
									ind.LinkedAccount.Identity = ind.LinkedAccount.Identity.Trim();
									// An exact match scoped to this authenticator; the throw
									// passes through the catch, which discards everything staged
									// so far.
									if (Db.Set<AccountIdentity>().FirstOrDefault(x => x.Identity.Equals(ind.LinkedAccount.Identity) && x.AuthenticatorId == authenticator.Id) == null)
									{
										Db.Set<AccountIdentity>().Add(new AccountIdentity
										{
											Account = corAcc,
											AuthenticatorId = authenticator.Id,
											Identity = ind.LinkedAccount.Identity,
											Active = ind.LinkedAccount.IdentityActive && ind.HasLinkedIdentity,
											Exclusive = ind.LinkedAccount.IdentityExclusive && ind.HasLinkedIdentity
										});
									}
									else
										throw new AttainException($"'{ind.LinkedAccount.Identity}' is already in use by another account.");
								}
							}
						}
					}

					// Stores InternalId untrimmed, even though the space test above uses the
					// trimmed value.
					if (!string.IsNullOrWhiteSpace(ind.LinkedAccount.InternalId) && !ind.LinkedAccount.InternalId.Trim().Contains(" "))
					{
						Db.Set<EXTUserToAccount>().Add(new EXTUserToAccount
						{
							Account = corAcc,
							InternalId = ind.LinkedAccount.InternalId
						});
					}
				}


				foreach (var link in ind.IndLinks)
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

				if (ind.HasLinkedAccount && ind.LinkedAccount != null)
				{
					// Copies the generated account id and UniqueId back onto the caller's model.
					ind.LinkedAccount.AccId = corAcc?.Id ?? 0;
					ind.LinkedAccount.RemoteAccountUID = corAcc?.UniqueId ?? Guid.Empty;
				}

				if (recalcSecurity)
				{
					// A degree-0 row linking the person to itself, staged only after ids exist;
					// for id 42 the path is "-42-".
					Db.Set<CORIndToIndInheritance>().Add(new CORIndToIndInheritance()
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
					int[] parentIds = corIndLinks.Where(x => x.RoleId == 5).Select(x => x.ParentId).ToArray();
					int[] childIds = corIndLinks.Where(x => x.RoleId == 5).Select(x => x.ChildId).ToArray();
					foreach (var id in parentIds)
					{
						await Utility.Security.LinkIndToIndInheritanceUpdateAsync(id, corInd.Id, recalcGuid);
					}

					foreach (var id in childIds)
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
			ind.Title = corInd.GetIndTitle();
			ind.Id = corInd.Id;
			ind.Version = corInd.Version;
			return ind;
		}
	}
}
