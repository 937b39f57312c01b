/*
 * Declares creation, update and removal of indicator items, plus lookups of an indicator and its
 * notes.
 */
using Attain.Contract.Models;
using Attain.Core.Contract;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Attain.Core.Services
{
    public interface IIndicatorService : ICoreService, IServiceWithCache
    {
        /// <summary>
        /// The parent achievement id may be null, and autoSave defaults to true.
        /// </summary>
        Task<IndicatorItemModel> CreateItemAsync(int? parentAchId, IndicatorItemModel indicator, bool autoSave=true);
        /// <summary>
        /// Removal takes the owning achievement id and a checksum alongside the indicator id.
        /// </summary>
        Task<IndicatorModel> RemoveIndicatorAsync(int id, int achId, string checksum);
        Task<IndicatorItemModel> UpdateItemAsync(IndicatorItemModel indicator);
        Task<IList<NoteItemModel>> GetIndicatorNotesAsync(int indicatorId);
        Task<IndicatorModel> GetIndicatorAsync(int id);        
    }
}
