// Stands in for RaptorDB's RegisterViewAttribute (marks a class as a RaptorDB view for the server to load).
namespace RaptorDB
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterViewAttribute : Attribute
    {
    }
}
