/*
 * Subclass of AttainException with a parameterless constructor and one that passes a message to
 * the base.
 */
namespace Attain.Contract.Exceptions
{
    public class AttainUserNotFoundException : AttainException
    {
        public AttainUserNotFoundException()
        {

        }

        public AttainUserNotFoundException(string message) : base(message)
        {

        }
    }
}
