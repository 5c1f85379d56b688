/*
 * Builds the working days Monday to Saturday, numbered 1 to 6; Sunday has no entry.
 */
using VelnoZa.Models;
using System.Collections.ObjectModel;

namespace VelnoZa.Service
{
    public class DiaSemanaService
    {
        /// <summary>
        /// Static, and each call builds a new collection, so a caller may bind or edit its copy
        /// without touching anyone else's.
        /// </summary>
        public static ObservableCollection<DiaSemana> GetDiasSemana()
        {
            ObservableCollection<DiaSemana> diasLista = new ObservableCollection<DiaSemana>();
            diasLista.Add(new DiaSemana { Id = 1, Descricao = "Segunda" });
            diasLista.Add(new DiaSemana { Id = 2, Descricao = "Terça" });
            diasLista.Add(new DiaSemana { Id = 3, Descricao = "Quarta" });
            diasLista.Add(new DiaSemana { Id = 4, Descricao = "Quinta" });
            diasLista.Add(new DiaSemana { Id = 5, Descricao = "Sexta" });
            diasLista.Add(new DiaSemana { Id = 6, Descricao = "Sábado" });
            return diasLista;
        }
    }
}
