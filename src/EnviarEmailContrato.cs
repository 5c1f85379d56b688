/*
 * Sends an HTML message to one recipient, with an optional copy, using the same HTML both as the
 * body and as an attachment. EnviandoEmailContrato first has SaveHtnlAsync write the HTML to a
 * file named by the caller. It then attaches a file of that name and sends the message over SMTP,
 * returning true on success and false on any exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace VelnoZa
{
    class EnviarEmailContrato
    {
        [Obsolete]
        public async Task<bool> EnviandoEmailContrato(string _email, string _email_copia, HtmlWebViewSource _coprpoemail, string _nome_arquivo)
        {
            try
            {
                MailMessage mail = new MailMessage();
                SmtpClient SmtpServer = new SmtpClient("smtp.transporte.example");

                mail.From = new MailAddress("contato@transporte.example");
                mail.To.Add(_email);

                // A null copy address skips CC; any other value is passed to CC as given.
                if (_email_copia != null)
                {
                    mail.CC.Add(_email_copia);
                }

                mail.Subject = $"O conteúdo do e-mail se encontra anexo.";
                mail.Body = _coprpoemail.Html;

                await SaveHtnlAsync(_coprpoemail, _nome_arquivo);

                var backingFile = Path.Combine(FileSystem.AppDataDirectory, _nome_arquivo);
                var attachment = new Attachment(backingFile);
                
                mail.Attachments.Add(attachment);

                mail.IsBodyHtml = true;

                SmtpServer.Port = 587;
                SmtpServer.Credentials = new System.Net.NetworkCredential("contato@transporte.example", "SMTP_PASSWORD_PLACEHOLDER");
                SmtpServer.EnableSsl = true;
                SmtpServer.UseDefaultCredentials = false;
                SmtpServer.Send(mail);

                await Task.Delay(1);

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task SaveHtnlAsync(HtmlWebViewSource _coprpoemail, string _anexo)
        {
            // Any exception while writing is swallowed, so the caller gets no signal that the save
            // failed.
            try
            {
                var backingFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), _anexo);

                // CreateText replaces an existing file of the same name, so repeated sends with
                // one name keep only the latest HTML.
                using (var writer = File.CreateText(backingFile))
                {
                    await writer.WriteLineAsync(_coprpoemail.Html);
                
                }
            }
            catch
            {
               
            }
        }
    }
}
