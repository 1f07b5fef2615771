using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Messaging;

namespace Lanlavik.PV.Common.Mail
{
    /// <summary>
    /// Contract of the mail service: sends a mail to its recipients.
    /// </summary>
    public interface IMailService
    {
        BusinessResult Send(MessageExtended message, List<Receiver> recipients);
    }
}
