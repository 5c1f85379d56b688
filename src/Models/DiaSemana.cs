/*
 * Pairs an integer id with a description for one day of the week.
 */
namespace VelnoZa.Models
{
    public class DiaSemana
    {
        public int  Id { get; set; }
        public string Descricao { get; set; }
    }
}
