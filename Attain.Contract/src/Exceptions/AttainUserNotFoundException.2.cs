/*
 * Defines an AttainException subtype with a parameterless constructor and one that takes a
 * message.
 */
namespace Attain.Contract.Exceptions
{
    public class AttainUserNotFoundException
        : AttainException
    {
        public AttainUserNotFoundException() { }

        public AttainUserNotFoundException(string message)
            : base(message)
        { }
    }
}
