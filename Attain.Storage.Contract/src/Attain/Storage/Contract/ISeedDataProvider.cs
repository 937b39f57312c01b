/*
 * Seeds one entity type into a StorageContext; the generic form also supplies the SeedItem list to
 * seed.
 */
using System;
using System.Collections.Generic;

namespace Attain.Storage.Contract;

public interface ISeedDataProvider
{
    Type GetEntityType();
    void Seed(StorageContext db);
}

public interface ISeedDataProvider<TEntity> : ISeedDataProvider where TEntity : class
{
    IList<SeedItem<TEntity>> GetEntities();
}
