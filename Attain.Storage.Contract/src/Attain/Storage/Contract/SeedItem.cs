/*
 * Describes one seed operation for an entity: create from an instance, update or update defaults
 * by key through an action, or delete by key. SeedItem<TEntity> fixes the key type to object and
 * builds key-based items. The non-generic SeedItem builds items from an entity with an int key.
 * The list extensions append such items and return the same list so calls can be chained.
 */
namespace Attain.Storage.Contract;

public class SeedItem<TEntity, TKey>
{
    public TEntity? Entity { get; set; }
    /// <summary>
    /// Settable only from this assembly or from derived types, so items get their action through
    /// the factory methods; New and Del leave it null.
    /// </summary>
    public Action<TEntity>? UpdateAction { get; protected internal set; }
    public TKey? Key { get; set; }
    public SeedMode SeedEntityMode { get; set; }
}

public class SeedItem<TEntity> : SeedItem<TEntity, object>
{
    public static SeedItem<TEntity> Upd(object key, Action<TEntity> updateAction) => new SeedItem<TEntity>
    {
        UpdateAction = updateAction,
        Key = key,
        SeedEntityMode = SeedMode.Update
    };

    public static SeedItem<TEntity> Def(object key, Action<TEntity> updateAction) => new SeedItem<TEntity>
    {
        UpdateAction = updateAction,
        Key = key,
        SeedEntityMode = SeedMode.UpdateDefaults
    };

    public static SeedItem<TEntity> Del(object key) => new SeedItem<TEntity>
    {
        Key = key,
        SeedEntityMode = SeedMode.Delete
    };
}

public class SeedItem
{
    public static SeedItem<TEntity> New<TEntity>(TEntity entity) => new SeedItem<TEntity>
    {
        Entity = entity,
        SeedEntityMode = SeedMode.Create
    };

    public static SeedItem<TEntity> Upd<TEntity>(TEntity entity, int key) => new SeedItem<TEntity>
    {
        Entity = entity,
        UpdateAction = e => e.CopyProperties(entity),
        Key = key,
        SeedEntityMode = SeedMode.Update
    };

    public static SeedItem<TEntity> Def<TEntity>(TEntity entity, int key) => new SeedItem<TEntity>
    {
        Entity = entity,
        UpdateAction = e => e.CopyProperties(entity),
        Key = key,
        SeedEntityMode = SeedMode.UpdateDefaults
    };

    public static SeedItem<TEntity> Del<TEntity>(int key) => new SeedItem<TEntity>
    {
        Key = key,
        SeedEntityMode = SeedMode.Delete
    };
}

public static class SeedItemListExtensions
{
    public static List<SeedItem<TEntity>> New<TEntity>(this List<SeedItem<TEntity>> list, TEntity entity)
    {
        var item = SeedItem.New(entity);
        list.Add(item);
        return list;
    }

    public static List<SeedItem<TEntity>> Update<TEntity>(this List<SeedItem<TEntity>> list, string key, Action<TEntity> updateAction)
    {
        var item = SeedItem<TEntity>.Upd(key, updateAction);
        list.Add(item);
        return list;
    }

    /// <summary>
    /// A string key binds to the string overload; this one takes any other key object, such as a
    /// composite key, and builds the same kind of item.
    /// </summary>
    public static List<SeedItem<TEntity>> Update<TEntity>(this List<SeedItem<TEntity>> list, object compositeKey, Action<TEntity> updateAction)
    {
        var item = SeedItem<TEntity>.Upd(compositeKey, updateAction);
        list.Add(item);
        return list;
    }

    public static List<SeedItem<TEntity>> UpdateDefaults<TEntity>(this List<SeedItem<TEntity>> list, string key, Action<TEntity> updateAction)
    {
        var item = SeedItem<TEntity>.Def(key, updateAction);
        list.Add(item);
        return list;
    }

    public static List<SeedItem<TEntity>> Delete<TEntity>(this List<SeedItem<TEntity>> list, string key)
    {
        var item = SeedItem<TEntity>.Del(key);
        list.Add(item);
        return list;
    }
}
