/*
 * Supplies a fixed list of five active account entries, numbered one to five, as an observable
 * collection.
 */
using VelnoZa.Models;
using System.Collections.ObjectModel;

namespace VelnoZa.Service
{
    public class ContaService
    {
        private static ObservableCollection<Conta> contasLista { get; set; }

        public static ObservableCollection<Conta> GetContas()
        {      
            // Each call builds a fresh collection and replaces the static one, so collections
            // returned earlier are left unchanged.
            contasLista = new ObservableCollection<Conta>();
            contasLista.Add(new Conta { Id = 1, Nome = "Responsável", Status = "Ativa" });
            contasLista.Add(new Conta { Id = 2, Nome = "Transportado", Status = "Ativa" });
            contasLista.Add(new Conta { Id = 3, Nome = "Condutor", Status = "Ativa" });
            contasLista.Add(new Conta { Id = 4, Nome = "Veículo", Status = "Ativa" });
            contasLista.Add(new Conta { Id = 5, Nome = "Rota", Status = "Ativa" });
  
            return contasLista;
        }
    }
}
