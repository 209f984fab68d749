/*
 * Delivers an in-app message and then e-mails the recipient a notice. SendAsync first turns CRLF
 * line breaks into <br> and applies the replacement pairs to body and subject, then looks up both
 * users by Id. Only when both exist does it add a new message and item to the recipient and save
 * them, and only after that save does it send the notice e-mail.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using DrateNo.ZENMEZO.ProofOfIdea.Models;

namespace DrateNo.ZENMEZO.ProofOfIdea.Shared
{
    public class ZENMEZOMessenger
    {

        /// <summary>
        /// Stores a message from senderId to recipientId and e-mails the recipient a notice. Any
        /// failure, including a null body, is thrown on to the caller.
        /// </summary>
        public static async Task SendAsync(String recipientId, string body, string subject = null, String senderId = null, Dictionary<string, string> magicWordList = null)
        {
            try
            {
                // Runs before the replacements, so CRLF inside replacement values stays as it is;
                // "Hi\r\nBye" becomes "Hi<br>Bye", while a lone "\n" is left unchanged.
                body = body.Replace("\r\n", "<br>");
                if (magicWordList != null)
                {
                    // Pairs are applied one after another in dictionary order, so a value that
                    // contains a later key is replaced again.
                    foreach (KeyValuePair<string, string> replacement in magicWordList)
                    {
                        body = body.Replace(replacement.Key, replacement.Value);
                        if (subject != null)
                            subject = subject.Replace(replacement.Key, replacement.Value);
                    }
                }

                using (var db = new ApplicationDbContext())
                {

                    // A null senderId is looked up as the Id "Unknown Sender", which finds only a
                    // user with exactly that Id.
                    var senderUserId = senderId != null ? senderId : "Unknown Sender";
                    // find user sender
                    var userSender = await db.Users.FirstOrDefaultAsync(u => u.Id == senderUserId);

                    // find user recipient
                    var userRecipient = await db.Users.FirstOrDefaultAsync(u => u.Id == recipientId);

                    // When either user is missing, the method returns without storing, sending or
                    // throwing.
                    if (userSender != null && userRecipient != null)
                    {
                        // One save inserts both the shared message and its item; both timestamps
                        // use local DateTime.Now.
                        userRecipient.ZENMEZOMessages.Add(new ZENMEZOMessageItem
                        {
                            Message = new ZENMEZOMessage
                            {
                                DateCreated = DateTime.Now,
                                Subject = subject != null ? subject : "No subject entered",
                                Body = body
                            },
                            Recipient = userRecipient,
                            Sender = userSender,
                            DateSent = DateTime.Now
                        });
                        // Saved before the e-mail, so a failed send leaves the message stored
                        // while the exception reaches the caller.
                        await db.SaveChangesAsync();


                        // The parameterless SmtpClient takes host and credentials from the
                        // application's mail settings; client and message are both disposed after
                        // the send.
                        using (var smtpClient = new System.Net.Mail.SmtpClient())
                        using (System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage())
                        {
                            // The notice uses fixed resource text, not the message's own subject
                            // or body.
                            msg.Subject = ResourceLang.MailNotificationSubject;
                            msg.IsBodyHtml = true;
                            msg.Body = ResourceLang.MailNotificationBody; ;

                            msg.From = new System.Net.Mail.MailAddress(ResourceLang.MailSenderAddress, ResourceLang.MailSenderName);
                            // A null recipient Email throws here, after the save.
                            msg.To.Add(userRecipient.Email);
                            await smtpClient.SendMailAsync(msg);
                        }

                    }
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the original exception with its stack trace unchanged.
                throw;
            }

        }

    }


}
