/*
 * Checks whether a string is a valid CPF number. It strips dots and dashes, requires exactly
 * eleven digits, then recomputes the two check digits from the first nine and compares them with
 * the last two.
 */
using System.Threading.Tasks;

namespace VelnoZa.Validator
{
    class CPF
    {
        public async Task<bool> IsCpf(string cpf)
        {
            int[] multiplicador1 = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };

            cpf = cpf.Trim();
            cpf = cpf.Replace(".", "").Replace("-", "");
            // Only dots and dashes are stripped. Any other non-digit character makes the value
            // invalid.
            if (cpf.Length != 11) return false;
            foreach (char c in cpf) if (c < '0' || c > '9') return false;
            string tempCpf = cpf.Substring(0, 9);
            int soma = 0;
            for (int i = 0; i < 9; i++) soma += int.Parse(tempCpf[i].ToString()) * multiplicador1[i];
            int resto = soma % 11;
            // A remainder below 2 gives check digit 0, otherwise 11 minus the remainder. For
            // 123456789 the weighted sum is 210 and 210 % 11 is 1, so the digit is 0. The second
            // pass over 1234567890 sums to 255, remainder 2, digit 9, so 12345678909 passes.
            if (resto < 2) resto = 0; else resto = 11 - resto;
            string digito = resto.ToString();
            tempCpf += digito;
            soma = 0;
            for (int i = 0; i < 10; i++) soma += int.Parse(tempCpf[i].ToString()) * multiplicador2[i];
            resto = soma % 11;
            if (resto < 2) resto = 0; else resto = 11 - resto;
            digito += resto.ToString();
            return cpf.EndsWith(digito);
        }
    }
}
