/*
 * Builds an SMTP client from ChatM.Cfg on each call and sends one plain-text notice that an
 * account's session has expired.
 */
using System.Net;
using System.Net.Mail;

namespace ChatManagerShared
{
    public static class EmailHelper
    {
        /// <summary>
        /// Mails the user that the account's session expired, through the mail server in
        /// ChatM.Cfg.
        /// </summary>
        public static void SendNotifSessionExpire(string email, ChatM.User user, Account account)
        {
            using var smtp = new SmtpClient(ChatM.Cfg.Mail_Host, ChatM.Cfg.Mail_Port) { EnableSsl = ChatM.Cfg.Mail_Ssl };
            // Without Mail_User no credentials are set. Send is synchronous, and its exceptions
            // are not caught here.
            if (!string.IsNullOrEmpty(ChatM.Cfg.Mail_User))
                smtp.Credentials = new NetworkCredential(ChatM.Cfg.Mail_User, ChatM.Cfg.Mail_Key);
            smtp.Send(new MailMessage(ChatM.Cfg.Mail_From, email,
                $"Session expired: {account.Name}",
                $"The session of account {account.Name} ({account.Id}) of tenant {user.TenantId} has expired. Please log in to it again."));
        }
    }
}
