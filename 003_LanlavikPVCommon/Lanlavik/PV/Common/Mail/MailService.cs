using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Lanlavik.Data;
using Lanlavik.Data.Messaging;
using Lanlavik.ServiceModel;
using Microsoft.Extensions.Configuration;

namespace Lanlavik.PV.Common.Mail
{
    /// <summary>
    /// Sends the product's mails through the SMTP server the host's settings give (<see cref="Initialize"/>, section
    /// <c>Mail</c>: <c>SmtpHost</c>, <c>SmtpPort</c>). The mail templates are kept nowhere the product names: none is
    /// found.
    /// </summary>
    public class MailService : ServiceBase, IMailService
    {
        private static string _smtpHost;
        private static int _smtpPort = 25;

        /// <summary>Reads the address of the SMTP server the mails go through.</summary>
        public static void Initialize(IConfiguration configuration)
        {
            _smtpHost = configuration["Mail:SmtpHost"];
            _smtpPort = configuration.GetValue("Mail:SmtpPort", 25);
        }

        /// <summary>Sends the mail to the recipients; a failure of the SMTP server is an error of the result.</summary>
        public BusinessResult Send(MessageExtended message, List<Receiver> recipients)
        {
            var businessResult = new BusinessResult();
            using (MailMessage mail = CreateMailMessage(message, recipients))
            using (var client = new SmtpClient(_smtpHost, _smtpPort))
            {
                try
                {
                    client.Send(mail);
                }
                catch (SmtpException exception)
                {
                    businessResult.AddError(BusinessErrorKinds.Message.SendMessageWSError, exception.Message);
                }
            }

            return businessResult;
        }

        /// <summary>The mail template of that level: none is kept, so a violation (the template is not found).</summary>
        public BusinessResult<MailBase> LoadMailInformations(MailLevel mailLevel)
        {
            var businessResult = new BusinessResult<MailBase>();
            businessResult.AddError(BusinessErrorKindsPV.EntityRef.NotExistError, "Core.Third.FarmLabor.Message.FarmLaborMailTemplateNotFound");
            return businessResult;
        }

        /// <summary>The mail as SMTP sends it: from the sender, to the recipients, its HTML text when it has one (else its
        /// plain text), with its attached files.</summary>
        internal static MailMessage CreateMailMessage(MessageExtended message, List<Receiver> recipients)
        {
            var mail = new MailMessage
            {
                From = new MailAddress(message.Sender.EMail, message.Sender.Label),
                Subject = message.Title,
                IsBodyHtml = !string.IsNullOrEmpty(message.ContentHtml),
            };
            mail.Body = mail.IsBodyHtml ? message.ContentHtml : message.ContentText;
            foreach (Receiver recipient in recipients)
            {
                mail.To.Add(new MailAddress(recipient.EMail, string.Join(" ", new[] { recipient.FirstName, recipient.LastName }.Where(name => !string.IsNullOrEmpty(name)))));
            }

            foreach (MessageAttachmentBinary attachment in message.ExtendedAttachment)
            {
                mail.Attachments.Add(new Attachment(new MemoryStream(attachment.File), attachment.FileName));
            }

            return mail;
        }
    }
}
