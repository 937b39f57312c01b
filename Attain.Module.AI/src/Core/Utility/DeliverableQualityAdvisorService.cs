/*
 * Rates the deliverables of an achievement with the deliverable assistant configured in the
 * settings (ref*ai-module-endpoint, ref*ai-module-apikey, ref*ai-module-deliverable-assistant):
 * the prompt goes to a new thread, the run is polled until it ends, and the assistant's last
 * message is read as a DeliverableAnalysis JSON. A scored answer (1 best .. 4 worst) is kept as the
 * achievement's deliverable quality row; an unscored one (0) leaves the row as it is.
 */
using System.Text;
using Attain.Contract;
using Attain.Contract.Enums;
using Attain.Contract.Models;
using Attain.Core.Contract;
using Attain.Module.AI.Storage;
using Attain.Storage.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using OpenAI.Assistants;

#pragma warning disable OPENAI001
namespace Attain.Module.AI.Core.Utility
{
    /// <summary>
    /// Scoped under both interfaces, so within one scope the Db that settings are read from is the
    /// same one the quality row is saved through.
    /// </summary>
    [ServiceExport(typeof(IDeliverableQualityAdvisorService), typeof(IAiCoreUtilityService), DependencyScope.Scoped)]
    public class DeliverableQualityAdvisorService : AiCoreUtilityService, IDeliverableQualityAdvisorService
    {
        public DeliverableQualityAdvisorService(AiCoreDependencies coreDependencies) : base(coreDependencies)
        {
        }

        /// <summary>
        /// Reads no settings and writes nothing; the overload below supplies the configured
        /// endpoint, key and assistant id.
        /// </summary>
        public async Task<DeliverableAnalysis> AdviseAsync(string endpoint, string key, string assistantId, string input, CancellationToken cancellationToken)
        {
            // A fresh client is built on each call, so a changed setting applies from the next
            // call on.
            AssistantClient assistants = new(new System.ClientModel.ApiKeyCredential(key), new OpenAI.OpenAIClientOptions { Endpoint = new Uri(endpoint) });

            var thread = new ThreadCreationOptions();
            thread.InitialMessages.Add(input);
            ThreadRun run = await assistants.CreateThreadAndRunAsync(assistantId, thread, cancellationToken: cancellationToken);
            // Polls once a second. The loop ends only at a terminal status, or when the token
            // cancels the delay or the fetch.
            while (!run.Status.IsTerminal)
            {
                await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
                run = await assistants.GetRunAsync(run.ThreadId, run.Id, cancellationToken);
            }
            // Any other terminal status, such as a failed or expired run, becomes an
            // AttainException that names it.
            if (run.Status != RunStatus.Completed)
                throw new AttainException($"The deliverable assistant run ended as '{run.Status}'.");

            // Newest first, so the first assistant message met is the latest answer; the prompt
            // and any other non-assistant messages are skipped.
            await foreach (ThreadMessage message in assistants.GetMessagesAsync(run.ThreadId,
                               new MessageCollectionOptions { Order = MessageCollectionOrder.Descending }, cancellationToken))
            {
                if (message.Role != MessageRole.Assistant)
                    continue;
                // Parts without text add nothing, since string.Concat treats null as empty.
                var text = string.Concat(message.Content.Select(c => c.Text));
                return Parse(text);
            }

            throw new AttainException("The deliverable assistant gave no answer.");
        }

        public async Task AdviseAsync(CoreItemModel item, CancellationToken cancellationToken)
        {
            ArgumentNullException.ThrowIfNull(item);

            var endpoint = await SettingAsync("ref*ai-module-endpoint", cancellationToken);
            var key = await SettingAsync("ref*ai-module-apikey", cancellationToken);
            var assistantId = await SettingAsync("ref*ai-module-deliverable-assistant", cancellationToken);
            // The key may be missing and is then sent as an empty string, but a blank endpoint or
            // assistant id stops here before any remote call.
            if (string.IsNullOrWhiteSpace(endpoint) || string.IsNullOrWhiteSpace(assistantId))
                throw new AttainException("The AI module endpoint or the deliverable assistant is not configured.");

            var analysis = await AdviseAsync(endpoint, key ?? string.Empty, assistantId, BuildPrompt(item), cancellationToken);
            // Only ratings 1 to 4 are stored. An answer with Rating 0, or a null analysis, returns
            // here and leaves any existing row as it was, while Rating 3 goes on to the save.
            if (analysis == null || analysis.Rating < 1 || analysis.Rating > 4)
                return;

            // Loaded tracked so the assignments below are saved. The unique AchId and Factor index
            // from InitializeAiStorage keeps this to at most one row.
            var quality = await Db.Set<AchQuality>()
                .FirstOrDefaultAsync(q => q.AchId == item.Id && q.Factor == AchievementQualityFactor.Deliverable, cancellationToken);
            if (quality == null)
            {
                quality = new AchQuality { AchId = item.Id, Factor = AchievementQualityFactor.Deliverable };
                Db.Set<AchQuality>().Add(quality);
            }
            quality.Rating = analysis.Rating;
            quality.Assessment = JsonConvert.SerializeObject(analysis);
            await Db.SaveChangesAsync(cancellationToken);
        }

        private static string BuildPrompt(CoreItemModel item)
        {
            var prompt = new StringBuilder();
            prompt.AppendLine($"Achievement: {item.Title}");
            if (item.EndDate.HasValue)
                prompt.AppendLine($"End date: {item.EndDate.Value:yyyy-MM-dd}");
            if (item is AchModel ach)
            {
                // With null links, or only blank last names, the Owner line is left out.
                var owners = ach.IndLinks?.Select(l => l.LastName).Where(n => !string.IsNullOrWhiteSpace(n)).ToList();
                if (owners?.Count > 0)
                    prompt.AppendLine($"Owner: {string.Join(", ", owners)}");
                prompt.AppendLine("Deliverables:");
                // A null list still writes the Deliverables: heading, with no items under it.
                foreach (var deliverable in ach.Deliverables ?? new List<DeliverableItemModel>())
                    prompt.AppendLine($"- {deliverable.Description}");
            }
            return prompt.ToString();
        }

        /// <summary>Reads the analysis from the answer: the JSON object it holds, wrapped or not.</summary>
        private static DeliverableAnalysis Parse(string text)
        {
            // For an answer like text {"Rating":2} text, only the part from the first brace to the
            // last is parsed. An answer with no brace, or with its only closing brace before the
            // first opening one, throws.
            int start = text.IndexOf('{'), end = text.LastIndexOf('}');
            if (start < 0 || end <= start)
                throw new AttainException("The deliverable assistant's answer holds no analysis.");
            var json = text.Substring(start, end - start + 1);
            // The wrapper type is tried first. When its DeliverableAnalysis comes back null, the
            // same JSON is read as a bare analysis; malformed JSON throws from JsonConvert.
            return JsonConvert.DeserializeObject<DeliverableAnalysisAIResponse>(json)?.DeliverableAnalysis
                   ?? JsonConvert.DeserializeObject<DeliverableAnalysis>(json);
        }

        /// <summary>
        /// Returns the Value of the first REFSetting with that InternalRef, read without tracking,
        /// or null when none matches.
        /// </summary>
        private Task<string> SettingAsync(string internalRef, CancellationToken cancellationToken) =>
            Db.Set<REFSetting>().AsNoTracking().Where(s => s.InternalRef == internalRef).Select(s => s.Value).FirstOrDefaultAsync(cancellationToken);
    }
}
