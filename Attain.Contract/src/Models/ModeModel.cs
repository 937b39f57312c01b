/*
 * Describes a selectable mode with an id, internal id, title, and active and default flags.
 */
namespace Attain.Contract.Models

{

    public class ModeModel
    {
        public int Id { get; set; }

        public string InternalId { get; set; } = null!;
        public string Title { get; set; } = null!;
        public bool Active { get; set; }
        public bool Default { get; set; }

    }

}
