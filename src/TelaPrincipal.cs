/*
 * Main window: a flow panel of buttons and fields, then a read-only grid, then the log list
 * filling the rest of the form. Each button runs one FUNC_DAL operation and writes its count or
 * message to the log, or binds the returned list to the grid. The FUNC_DAL is created only in the
 * Load handler, so the button actions depend on the form having been loaded first. The user and
 * password boxes mirror the first record of func.cadastros: they are filled on Load and written
 * back by Salvar.
 */
using SincImendes.DAL;
using System;
using System.Windows.Forms;

namespace SincImendes
{
    public class TelaPrincipal : Form
    {
        /// <summary>
        /// This field is public so code outside the form can read the log; the tests do so through
        /// Program.telap.
        /// </summary>
        public ListBox lstLog = new ListBox { Dock = DockStyle.Fill };
        private DataGridView grade = new DataGridView { Dock = DockStyle.Top, Height = 180, ReadOnly = true };
        private FlowLayoutPanel painel = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 100 };
        private TextBox txtDescricao = new TextBox { Width = 160 }, txtUsuario = new TextBox(), txtSenha = new TextBox { UseSystemPasswordChar = true };
        private FUNC_DAL func;

        public TelaPrincipal()
        {
            Text = "Imendes";
            Width = 1000;
            Height = 600;
            // The last control added is docked first, so painel takes the very top, the grid sits
            // below it, and lstLog fills what is left.
            Controls.Add(lstLog);
            Controls.Add(grade);
            Controls.Add(painel);
            Botao("Buscar impostos", () => func.tela_log("Grupos recebidos: " + func.impostos_produtos_imendes()));
            Botao("Verificar alterações", () => func.alterados_imendes());
            Botao("Buscar alterados", () => func.tela_log("Grupos alterados recebidos: " + func.impostos_alterados_imendes()));
            Botao("Histórico", () => func.historico_imendes());
            Botao("Remover devolvidos", () => func.remove());
            // The grid shows whatever list is returned; a null result, as DESCPRO gives for an
            // empty description, clears it.
            Botao("Devolvidos", () => grade.DataSource = func.lista_devolvidos());
            Botao("Atualizar produtos", () => func.atualiza_tslc003());
            Botao("Simulador", () => func.simulador());
            Botao("Comparar", () => func.comparacao());
            Botao("Reprocessar tudo", () => func.tela_log("Produtos para reprocessar: " + func.reset_status()));
            Botao("Status", () => func.tela_log("Status: " + func.status()));
            // The flow panel lays out controls in the order they are added, so the text box lands
            // just before its search button.
            painel.Controls.Add(txtDescricao);
            Botao("Pesquisar descrição", () => grade.DataSource = func.DESCPRO(txtDescricao.Text));
            painel.Controls.Add(new Label { Text = "Usuário / senha iMendes:", AutoSize = true });
            painel.Controls.Add(txtUsuario);
            painel.Controls.Add(txtSenha);
            Botao("Salvar", () =>
            {
                // With no company record there is nothing to save into.
                if (func.cadastros.Count == 0) { return; }
                // Only the first record is edited and saved, matching the one loaded into the
                // boxes.
                func.cadastros[0].IMDUSER = txtUsuario.Text;
                func.cadastros[0].IMDPASS = txtSenha.Text;
                func.atualiza_config(func.cadastros[0]);
            });
            // The FUNC_DAL is built here rather than in the constructor, so a form that is never
            // shown never creates it.
            Load += (s, e) =>
            {
                func = new FUNC_DAL();
                if (func.cadastros.Count > 0)
                {
                    txtUsuario.Text = func.cadastros[0].IMDUSER;
                    txtSenha.Text = func.cadastros[0].IMDPASS;
                }
            };
        }

        /// <summary>
        /// The panel receives the buttons in call order, and that order is the order they appear on
        /// screen.
        /// </summary>
        private void Botao(string texto, Action acao)
        {
            Button botao = new Button { Text = texto, AutoSize = true };
            botao.Click += (s, e) => acao();
            painel.Controls.Add(botao);
        }
    }
}
