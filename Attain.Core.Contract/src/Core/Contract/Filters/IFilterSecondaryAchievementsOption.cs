/*
 * Read-only contract with an id, title, section and order.
 */
namespace Attain.Core.Contract.Filters {
  public interface IFilterSecondaryAchievementsOption {
    int Id { get; }
    string Title { get; }
    int Section { get; }
    int Order { get; }
  }
}
