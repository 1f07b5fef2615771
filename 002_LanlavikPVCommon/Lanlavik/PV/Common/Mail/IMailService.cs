using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.Messaging;

namespace Lanlavik.PV.Common.Mail
{
    /// <summary>
    /// Contract of the mail service: sends a mail to its recipients, and gives the mail templates of the product.
    /// </summary>
    public interface IMailService
    {
        BusinessResult Send(MessageExtended message, List<Receiver> recipients);

        /// <summary>The mail template of that level (none found: a violation).</summary>
        BusinessResult<MailBase> LoadMailInformations(MailLevel mailLevel);
    }
}
