using VelnoZa.Models;
using System.Collections.ObjectModel;

namespace VelnoZa.Service
{
    /// <summary>
    /// Modalidades de pagamento de parcela; a posição na lista é o IdTipo, e IdTipo 4 exclui a operação.
    /// </summary>
    public class DadosTipoPagamento
    {
        public ObservableCollection<TipoPagamento> GetTipoPagamento()
        {
            ObservableCollection<TipoPagamento> tiposLista = new ObservableCollection<TipoPagamento>();
            tiposLista.Add(new TipoPagamento { IdTipo = 0, Descricao = "Dinheiro" });
            tiposLista.Add(new TipoPagamento { IdTipo = 1, Descricao = "Depósito/Transferência" });
            tiposLista.Add(new TipoPagamento { IdTipo = 2, Descricao = "Cartão" });
            tiposLista.Add(new TipoPagamento { IdTipo = 3, Descricao = "Pix" });
            tiposLista.Add(new TipoPagamento { IdTipo = 4, Descricao = "Excluir operação" });
            return tiposLista;
        }
    }
}
