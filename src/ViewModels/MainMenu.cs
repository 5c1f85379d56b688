/*
 * Builds the flyout menu shown after login and swaps the detail page when an entry is picked. The
 * constructor stores the ids and the paid flag in fields and picks one set of entries from them.
 * Each entry keeps only a title and a page type, so CriarPagina reads those same fields to build
 * the target page with its arguments. Picking Sair replaces the whole application page with Login
 * instead of changing the detail.
 */
using System;
using System.Collections.Generic;
using VelnoZa.Models;
using VelnoZa.Service;
using Xamarin.Forms;

namespace VelnoZa.ViewModels
{
    /// <summary>
    /// Menu principal após o login: as opções dependem do tipo de usuário (condutor, responsável ou
    /// administrador); o administrador com a taxa mensal pendente só vê Pagamentos e Sair.
    /// </summary>
    public class MainMenu : FlyoutPage
    {
        int intresponsavel, intadministrador, intcondutor, intsenha, intidadministrador;
        bool blnpago;
        string strusuario;
        ListView lstMenu;

        public MainMenu(int _intresponsavel, int _intadministrador, int _intcondutor, bool _blnpago, string _usuario = null, int _intsenha = 0, int _intidadministrador = 0)
        {
            intresponsavel = _intresponsavel;
            intadministrador = _intadministrador;
            intcondutor = _intcondutor;
            blnpago = _blnpago;
            strusuario = _usuario;
            intsenha = _intsenha;
            // A missing separate id (0) falls back to the administrator id, e.g. (…, 7, …, 0)
            // gives 7; the map, contract and password pages read this field.
            intidadministrador = _intidadministrador != 0 ? _intidadministrador : _intadministrador;

            List<MasterPageItem> itens = new List<MasterPageItem>();
            // The checks run in order: a driver id beats a guardian id, and both beat the paid
            // flag. With intcondutor 3 and intresponsavel 5, only Rota is offered.
            if (intcondutor > 0)
            {
                itens.Add(Item("Rota", typeof(SelecionaCondutorRota)));
            }
            else if (intresponsavel > 0)
            {
                itens.Add(Item("Acompanhar", typeof(MapaResponsavelInterativo)));
                itens.Add(Item("Ausência/Restrição", typeof(RestringirTransportado)));
                itens.Add(Item("Contrato", typeof(ContratoFirmado)));
            }
            else if (blnpago == false)
            {
                // An unpaid administrator gets this entry alone.
                itens.Add(Item("Pagamentos", typeof(PagamentoControle)));
            }
            else
            {
                itens.Add(Item("Responsável", typeof(Responsavel)));
                itens.Add(Item("Transportado", typeof(ResponsavelTransportado)));
                itens.Add(Item("Condutor", typeof(Condutor)));
                itens.Add(Item("Veículo", typeof(Veiculo)));
                itens.Add(Item("Instituição", typeof(Instituicao)));
                itens.Add(Item("Rotas Editar", typeof(Rota)));
                itens.Add(Item("Rotas Automáticas", typeof(RotasAutomatizadas)));
                itens.Add(Item("Ausências", typeof(RestringirTransportado)));
                itens.Add(Item("Contrato", typeof(ContratoFirmado)));
                itens.Add(Item("Financeiro", typeof(Financeiro)));
                itens.Add(Item("Pagamentos", typeof(PagamentoControle)));
                itens.Add(Item("Administrador", typeof(AdministradorCadastro)));
                itens.Add(Item("Contas", typeof(ContasPage)));
                itens.Add(Item("Manual", typeof(Privacidade)));
            }
            // Drivers and guardians get these entries whatever blnpago holds, so only an unpaid
            // administrator ends up with just Pagamentos and Sair.
            if (blnpago || intcondutor > 0 || intresponsavel > 0)
            {
                itens.Add(Item("Atualizar Senhas", typeof(SenhaAlteracao)));
                itens.Add(Item("Sobre", typeof(HomePage)));
            }
            // Sair is added for every user kind, so the list is never empty and itens[0] below
            // always exists.
            itens.Add(Item("Sair", typeof(Login)));

            lstMenu = new ListView { StyleId = "lstMenu", ItemsSource = itens, ItemTemplate = new DataTemplate(typeof(TextCell)) };
            lstMenu.ItemTemplate.SetBinding(TextCell.TextProperty, "Title");
            lstMenu.ItemSelected += LstMenu_ItemSelected;
            Flyout = new ContentPage { Title = "Menu", Content = lstMenu };
            // A guardian starts on HomePage even though his first entry is Acompanhar. Everyone
            // else starts on the first entry, e.g. Rota for a driver or Responsável for a paid
            // administrator.
            Detail = new NavigationPage(CriarPagina(intresponsavel > 0 ? typeof(HomePage) : itens[0].TargetType));
        }

        static MasterPageItem Item(string titulo, Type tipo)
        {
            return new MasterPageItem { Title = titulo, TargetType = tipo };
        }

        void LstMenu_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            MasterPageItem item = e.SelectedItem as MasterPageItem;
            // Setting SelectedItem to null just below raises this event again with no item; this
            // check ends that second call.
            if (item == null)
                return;
            // Clearing the selection lets the same entry be picked again, and closing the flyout
            // reveals the new detail page.
            lstMenu.SelectedItem = null;
            IsPresented = false;
            // Login bypasses CriarPagina and replaces MainPage, so the menu and its stored ids go
            // with it.
            if (item.TargetType == typeof(Login))
                Application.Current.MainPage = new Login();
            else
                Detail = new NavigationPage(CriarPagina(item.TargetType));
        }

        /// <summary>
        /// The switch matches on the type's simple name, so each menu page type needs a case here
        /// to get its ids. Any type without one, HomePage included, falls to the default and gets a
        /// HomePage built with no arguments.
        /// </summary>
        Page CriarPagina(Type tipo)
        {
            switch (tipo.Name)
            {
                case nameof(SelecionaCondutorRota): return new SelecionaCondutorRota(intcondutor);
                case nameof(MapaResponsavelInterativo): return new MapaResponsavelInterativo(intresponsavel, intidadministrador);
                // Both menus offer this page: a guardian opens it with his own id and false, an
                // administrator with the administrator id and true.
                case nameof(RestringirTransportado): return intresponsavel > 0 ? new RestringirTransportado(intresponsavel, false) : new RestringirTransportado(intadministrador, true);
                case nameof(ContratoFirmado): return new ContratoFirmado(intidadministrador, intresponsavel);
                // The second argument is true exactly when blnpago is false, the case in which
                // this is the only working entry.
                case nameof(PagamentoControle): return new PagamentoControle(intadministrador, !blnpago);
                case nameof(Responsavel): return new Responsavel(intadministrador);
                case nameof(ResponsavelTransportado): return new ResponsavelTransportado(0, intadministrador);
                case nameof(Condutor): return new Condutor(intadministrador);
                case nameof(Veiculo): return new Veiculo(intadministrador);
                case nameof(Instituicao): return new Instituicao(intadministrador);
                case nameof(Rota): return new Rota(intadministrador);
                case nameof(RotasAutomatizadas): return new RotasAutomatizadas(intadministrador);
                case nameof(Financeiro): return new Financeiro(intadministrador);
                case nameof(AdministradorCadastro): return new AdministradorCadastro(intadministrador);
                case nameof(ContasPage): return new ContasPage();
                case nameof(Privacidade): return new Privacidade();
                case nameof(SenhaAlteracao): return new SenhaAlteracao(strusuario, intsenha, intresponsavel, intidadministrador, intcondutor, blnpago);
                default: return new HomePage();
            }
        }
    }
}
