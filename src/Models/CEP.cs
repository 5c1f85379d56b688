/*
 * Stores one postal-code lookup result as plain strings. Each read of the three computed
 * properties joins those fields into a comma-separated address line.
 */
namespace VelnoZa.Models
{
  public  class CEP
    {
        public string Cep { get; set; }
        public string logradouro { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string localidade { get; set; }
        public string uf { get; set; }
        public string ibge { get; set; }
        public string gia { get; set; }
        public string ddd { get; set; }
        public string siafi { get; set; }
        /// <summary>
        /// Joins street, district, city, state and code with bare commas. A null part becomes an
        /// empty string, which leaves two commas side by side.
        /// </summary>
        public string enderecomontado
        {
            get
            {
                return this.logradouro + "," + this.bairro + "," + this.localidade + "," + this.uf + "," + this.Cep;
            }
        }
        public string enderecomnumeros
        {
            get
            {
                // Puts complemento after the street with a single space. An empty complement
                // therefore leaves a trailing space before the first comma.
                return this.logradouro + " " + this.complemento + "," +  this.bairro + "," + this.localidade + "," + this.uf + "," + this.Cep;
            }
        }

        public string enderecosemrua
        {
            get
            {
                // Leaves the street out but keeps the leading comma, so the fields after it sit in
                // the same positions as in the other two layouts.
                return "," + this.bairro + "," + this.localidade + "," + this.uf + "," + this.Cep;
            }
        }

    }
}
