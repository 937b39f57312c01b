/*
 * Utility contract that maps a collection of EXTTransform entities to EtlIndividualModel
 * collections, in synchronous and Task-returning forms. Through IServiceWithCache it also exposes
 * an IAttainCache.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Attain.Contract.Models;
using Attain.Core.Contract.Utility;
using Attain.Storage.Entities;

namespace Attain.Core.Contract {
  public interface IExtTransformUtilityService : IUtilityService, IServiceWithCache {
    Task<ICollection<EtlIndividualModel>> PivotIndividualEntryAsync(ICollection<EXTTransform> transforms);
    ICollection<EtlIndividualModel> PivotIndividualEntry(ICollection<EXTTransform> transforms);
  }
}
