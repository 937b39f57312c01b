/*
 * Declares one reader that takes a message stream and a hyperlinks flag, returns a string, and
 * reports an encoding string through an out parameter.
 */
using System.IO;

namespace Attain.Core.Contract.Providers
{
    public interface IOutlookFileProvider
    {
        string ReadMsgEmail(Stream message, out string encoding, bool hyperlinks);
    }
}
