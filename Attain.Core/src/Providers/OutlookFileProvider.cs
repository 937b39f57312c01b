/*
 * Extracts the body of an Outlook .msg message from a stream, returning the first non-empty body
 * among HTML, RTF and plain text. The name of the message's internet code page is reported through
 * the out parameter.
 */
using Attain.Core.Contract.Providers;
using Microsoft.Extensions.DependencyInjection;
using MsgReader.Exceptions;
using MsgReader.Outlook;
using System;
using System.IO;
using System.Reflection;

namespace Attain.Core.Providers;

[Export(typeof(IOutlookFileProvider))]
public class OutlookFileProvider : IOutlookFileProvider
{
    public string ReadMsgEmail(Stream stream, out string encoding, bool hyperlinks = false)
    {
        using var msg = new MsgReader.Outlook.Storage.Message(stream, FileAccess.Read, false);
        
        switch (msg.Type)
        {
            case MessageType.Email:
            case MessageType.EmailSms:
            case MessageType.EmailNonDeliveryReport:
            case MessageType.EmailDeliveryReport:
            case MessageType.EmailDelayedDeliveryReport:
            case MessageType.EmailReadReceipt:
            case MessageType.EmailNonReadReceipt:
            case MessageType.EmailEncryptedAndMaybeSigned:
            case MessageType.EmailEncryptedAndMaybeSignedNonDelivery:
            case MessageType.EmailEncryptedAndMaybeSignedDelivery:
            case MessageType.EmailClearSignedReadReceipt:
            case MessageType.EmailClearSignedNonDelivery:
            case MessageType.EmailClearSignedDelivery:
            case MessageType.EmailBmaStub:
            case MessageType.CiscoUnityVoiceMessage:
            case MessageType.EmailClearSigned:
                // For example, with HTML empty and RTF present, RTF is returned even if plain text
                // also exists; if all three are empty, the result is an empty string.
                encoding = msg.InternetCodePage.WebName;
                return string.IsNullOrEmpty(msg.BodyHtml)
                    ? string.IsNullOrEmpty(msg.BodyRtf)
                        ? string.IsNullOrEmpty(msg.BodyText)
                            ? string.Empty
                            : msg.BodyText
                        : msg.BodyRtf
                    : msg.BodyHtml;
            default:
                // Any other message type ends in MRFileTypeNotSupported. Its constructor is
                // reached through reflection with non-public binding flags rather than a direct
                // new.
                throw (Exception)Activator.CreateInstance(
                    typeof(MRFileTypeNotSupported),
                    BindingFlags.Instance | BindingFlags.NonPublic,
                    null,
                    new object[] { "Message type not supported" },
                    null);
        }
    }
}
