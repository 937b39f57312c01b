/*
 * Lists an attachment together with the id and title of the Ach it belongs to.
 */
namespace Attain.Contract.Models;

public class AchAttachmentListItemModel
{
    public int Id { get; set; }
    public string Title { get; set; }
    public string Link { get; set; }
    public int AchId { get; set; }
    public string AchTitle { get; set; }
}
