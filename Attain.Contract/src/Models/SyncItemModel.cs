/*
 * Wraps a model with its id and sync mode; the one-argument form fixes the id type to int.
 */
namespace Attain.Contract.Models
{
    public class SyncItemModel<TModel, TIdType>
    {
        #region Public Properties

        public TModel Model { get; set; }

        public TIdType Id { get; set; }

        public SyncMode SyncDataMode { get; set; }

        #endregion Public Properties
    }

    public class SyncItemModel<TModel> : SyncItemModel<TModel, int> { }
}
