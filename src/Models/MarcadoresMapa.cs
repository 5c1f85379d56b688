/*
 * Holds one map marker's numeric coordinates, its position and status text, and three flags for
 * whether the pin is a vehicle, a student or a school.
 */
namespace VelnoZa.Models
{
  public class MarcadoresMapa
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Posicao { get; set; }
        public string Status { get; set; }
        public bool Pinoveiculo { get; set; }
        public bool Pinaluno { get; set; }
        public bool Pinescola { get; set; }
        public string Aluno_Escola { get; set; }
    }
}
