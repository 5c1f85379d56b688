namespace VelnoZa.Models
{
    /// <summary>
    /// Expense or income category; the _ODOMETRO and _LITRAGEM flags are ints where 0 means no.
    /// </summary>
    public class Rubrica
    {
        public int ID_RUBRICA { get; set; }
        public int ID_USUARIO_ADMINISTRADOR { get; set; }
        public string RUBRICA_DESCRICAO { get; set; }
        public int RUBRICA_CREDITO_DEBITO { get; set; }
        public int RUBRICA_ODOMETRO { get; set; }
        public int RUBRICA_LITRAGEM { get; set; }

        /// <summary>
        /// Only 1 means expense; any other value shows as RECEITA.
        /// </summary>
        public string RubricaCreditoDebito
        {
            get
            {
                // Aqui definimos a regra de negócio para o valor da nova propriedade
                if (RUBRICA_CREDITO_DEBITO == 1)
                    return $"{"DESPESA"}";
                else
                    return $"{"RECEITA"}";


            }
        }

        /// <summary>
        /// Follows the same rule as LancamentoCor in Lancamento.
        /// </summary>
        public string RubricaCor
        {
            get
            {
                if (RUBRICA_CREDITO_DEBITO == 1)
                    return "Red";
                else
                    return "Green";
            }
        }

        /// <summary>
        /// Only 0 shows NÃO; any non-zero value shows SIM.
        /// </summary>
        public string RubricaOdometroSimNao
        {
            get
            {
                // Aqui definimos a regra de negócio para o valor da nova propriedade
                if (RUBRICA_ODOMETRO == 0)
                    return $"{"ODÔMETRO? NÃO"}";
                else
                    return $"{"ODÔMETRO? SIM"}";


            }
        }
        /// <summary>
        /// Same rule for litres: 0 shows NÃO, and anything else shows SIM.
        /// </summary>
        public string RubricaLitragemSimNao
        {
            get
            {
                // Aqui definimos a regra de negócio para o valor da nova propriedade
                if (RUBRICA_LITRAGEM == 0)
                    return $"{"LT? NÃO"}";
                else
                    return $"{"LT? SIM"}";


            }
        }


    }
}
