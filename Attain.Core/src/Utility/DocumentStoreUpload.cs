/*
 * Runs a two-step attachment upload and logs a JSON report when either step fails. The first step
 * stores the content in the document store and the second saves its CORAttachment row.
 * StoreThenSave runs the two steps, supplied as delegates, in a fixed order. It picks the log
 * marker by which step failed and always rethrows the original exception. Describe builds the
 * report from an Upload record, the current UTC time and the innermost cause message.
 */
using System.Text.Json;
using Attain.Contract.Logging;
using Attain.Storage.Entities;

namespace Attain.Core.Utility;

/// <summary>
/// Reporting around a document store upload attempt. When the store itself fails, it logs what it was about to store
/// with the marker <see cref="NothingSavedMarker"/>. When the document landed in the store but the CORAttachment row
/// could not be saved, it logs the row it was about to write with the distinct marker <see cref="RowNotSavedMarker"/>.
/// </summary>
internal static class DocumentStoreUpload
{
	// Logged first, before the exception is rethrown, together with the full cause.
	internal const string NothingSavedMarker = "Attachment upload failed, nothing was saved in CORAttachment";
	internal const string RowNotSavedMarker = "Attachment upload failed while saving CORAttachment, the content stays in the document store without a row";

	/// <summary>What a caller is about to do when the document store rejects a document or its CORAttachment row.</summary>
	/// <param name="Row">The row about to be saved into CORAttachment.</param>
	/// <param name="AccountId">The logged in account doing this - the Creator when this is a create, otherwise the Modifier.</param>
	/// <param name="NonProxyAccountId">The logged in account's non proxy counterpart, if known.</param>
	internal sealed record Upload(string Operation, CORAttachment Row, string ItemType, int ItemId, int? AccountId, int? NonProxyAccountId, int ContentLength);

	/// <summary>
	/// Stores a document and then saves its row: <paramref name="storeContent"/> has to succeed before
	/// <paramref name="saveRow"/> runs. Any failure is logged with what was about to be stored or saved, then rethrown
	/// unchanged. A document store failure logs with the prefix <see cref="NothingSavedMarker"/>; a failure saving the
	/// row logs with the prefix <see cref="RowNotSavedMarker"/>.
	/// </summary>
	/// <param name="storeContent">Stores the content in the document store. Its failures travel up this method unchanged.</param>
	/// <param name="saveRow">Saves the CORAttachment row, only run once the store accepted the content.</param>
	internal static void StoreThenSave(ILog log, Upload upload, Action storeContent, Action saveRow)
	{
		try
		{
			storeContent();
		}
		catch (Exception ex)
		{
			// The message starts with the marker, so the two kinds of failure can be told apart by
			// prefix alone.
			log.Error(ex, "{0}", NothingSavedMarker + " : " + Describe(upload, ex));
			// A bare throw keeps the original exception type and stack trace, and saveRow never
			// runs after a store failure.
			throw;
		}

		try
		{
			saveRow();
		}
		catch (Exception ex)
		{
			// DataRef is named in the message because the content is already in the document store
			// under that reference, with no row pointing to it.
			log.Error(ex, "{0}", $"{RowNotSavedMarker} (document {upload.Row.DataRef}) : {Describe(upload, ex)}");
			throw;
		}
	}

	/// <returns>JSON describing everything CORAttachment is about to carry plus who is doing it now.</returns>
	internal static string Describe(Upload upload, Exception? cause = null)
	{
		var row = upload.Row;
		// The comparison is exact and case-sensitive, so "Create" or "update" both count as
		// modifications: Id is logged, and the keys become ModifiedBy and ModifiedAt.
		bool isCreate = upload.Operation == "create";
		// The timestamp is the moment of logging, not a value read from the row. Cause uses
		// GetBaseException, so a wrapped failure reports its innermost message, and it is null
		// when no cause is passed.
		var data = new Dictionary<string, object?>
		{
			["Operation"] = upload.Operation,
			["Id"] = isCreate ? null : row.Id,
			["DataRef"] = row.DataRef,
			["Title"] = row.Title,
			["Link"] = row.Link,
			["Size"] = row.Size,
			["MimeType"] = row.MimeType,
			["TypeRef"] = row.TypeRef.ToString(),
			[isCreate ? nameof(row.CreatedBy) : nameof(row.ModifiedBy)] = upload.AccountId,
			[isCreate ? nameof(row.CreatedAt) : nameof(row.ModifiedAt)] = DateTime.UtcNow,
			["NonProxyAccount"] = upload.NonProxyAccountId,
			["ItemType"] = upload.ItemType,
			["ItemId"] = upload.ItemId,
			["ContentLength"] = upload.ContentLength,
			["Cause"] = cause?.GetBaseException().Message
		};
		return JsonSerializer.Serialize(data, _json);
	}

	/// <summary>
	/// The options are static and shared by every call, and they write the JSON on a single line.
	/// </summary>
	private static readonly JsonSerializerOptions _json = new() { WriteIndented = false };
}
