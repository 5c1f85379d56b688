/*
 * Sends a plain-text message with a fixed sender and subject through one SMTP server on port 587
 * with SSL, and reports the outcome as a bool instead of throwing.
 */
using System;
using System.Net.Mail;
using System.Threading.Tasks;

namespace VelnoZa
{
    /// <summary>
    /// Envia e-mail de texto simples pelo mesmo servidor SMTP de EnviarEmailContrato; os destinatários
    /// podem vir separados por vírgula.
    /// </summary>
    class EnviarEmail
    {
        public async Task<bool> EnviandoEmail(string _email, string _corpoemail)
        {
            try
            {
                MailMessage mail = new MailMessage();
                SmtpClient SmtpServer = new SmtpClient("smtp.transporte.example");

                mail.From = new MailAddress("contato@transporte.example");
                // MailAddressCollection.Add parses a comma-separated list, so one string can hold
                // several recipients; an empty or malformed address throws here, and the method
                // returns false.
                mail.To.Add(_email);
                mail.Subject = "eVelnoZa";
                mail.Body = _corpoemail;

                SmtpServer.Port = 587;
                SmtpServer.Credentials = new System.Net.NetworkCredential("contato@transporte.example", "SMTP_PASSWORD_PLACEHOLDER");
                SmtpServer.EnableSsl = true;
                SmtpServer.UseDefaultCredentials = false;
                await SmtpServer.SendMailAsync(mail);

                return true;
            }
            catch (Exception)
            {
                // Every failure ends here, from address parsing to the server refusing the
                // message, so callers learn only that sending failed, never why.
                return false;
            }
        }
    }
}
