/*
 * Builds a MailMessage from a MessageExtended and a list of receivers, then checks the sender,
 * recipients, subject, HTML body and attachment.
 */
using Lanlavik.Data.Messaging;
using Lanlavik.PV.Common.Mail;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

public class MailServiceTests
{
    [Fact]
    public void TheMailGoesFromTheSenderToTheRecipientsWithItsHtmlTextAndItsFiles()
    {
        var message = new MessageExtended(new Sender { EMail = "NoReply@PV.com", Label = "PV" }) { Title = "Import", ContentText = "Import", ContentHtml = "<p>Bonjour</p>" };
        message.ExtendedAttachment.Add(new MessageAttachmentBinary { FileName = "report.pdf", File = new byte[] { 1, 2, 3 } });
        // The first receiver has names and the second has only an address, so both formats of
        // address are checked.
        var recipients = new List<Receiver> { new Receiver { EMail = "ana@farm.example", FirstName = "Ana", LastName = "Rey" }, new Receiver { EMail = "log@farm.example" } };

        // MailMessage is disposable, and disposing it also disposes its attachments.
        using var mail = MailService.CreateMailMessage(message, recipients);

        // MailAddress.ToString puts a display name in quotes before the address in angle brackets.
        Assert.Equal("\"PV\" <NoReply@PV.com>", mail.From!.ToString());
        // FirstName and LastName are joined by a space to form the display name. With no names,
        // only the bare address is written.
        Assert.Equal(new[] { "\"Ana Rey\" <ana@farm.example>", "log@farm.example" }, mail.To.Select(to => to.ToString()));
        Assert.Equal("Import", mail.Subject);
        Assert.True(mail.IsBodyHtml);
        Assert.Equal("<p>Bonjour</p>", mail.Body);
        // The attachment's name comes from FileName.
        Assert.Equal("report.pdf", Assert.Single(mail.Attachments).Name);
    }
}
