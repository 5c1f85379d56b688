/*
 * Gives a new list of the three user kinds, numbered from 1 rather than 0:
 * Proprietário/Administrador, Condutor and Responsável.
 */
using VelnoZa.Models;
using System.Collections.ObjectModel;

namespace VelnoZa.Service
{
    public class TipoUsuarioService
    {
        public static ObservableCollection<TipoUsuario> GetTipoUsuario()
        {
            ObservableCollection<TipoUsuario> tiposLista = new ObservableCollection<TipoUsuario>();
            tiposLista.Add(new TipoUsuario { Id = 1, Descricao = "Proprietário/Administrador" });
            tiposLista.Add(new TipoUsuario { Id = 2, Descricao = "Condutor" });
            tiposLista.Add(new TipoUsuario { Id = 3, Descricao = "Responsável" });
            return tiposLista;
        }
    }
}
