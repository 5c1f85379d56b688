using System.Text.RegularExpressions;

namespace VelnoZa
{
    /// <summary>
    /// Verifica o formato do e-mail com a mesma expressão das páginas de cadastro.
    /// </summary>
    class Valida_Email
    {
        public bool ValidarEmail(string email)
        {
            return email != null && Regex.IsMatch(email, @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0,9]{1,3})(\]?)$");
        }
    }
}
