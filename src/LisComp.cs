/*
 * Shows comparison rows in a read-only grid. The caller assigns lista before showing the form,
 * because the grid binds on Load. After the form closes, the caller reads atualiza, which is true
 * only when the update button closed it.
 */
using SincImendes.DTO;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SincImendes
{
    public class LisComp : Form
    {
        public List<COMPARACAO_DTO> lista;
        public bool atualiza;
        public Button btnAtualizar = new Button { Text = "Atualizar produtos com os impostos iMendes", Dock = DockStyle.Bottom };

        public LisComp()
        {
            Text = "Comparação de impostos";
            Width = 1000;
            Height = 400;
            DataGridView grade = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true };
            Button btnFechar = new Button { Text = "Fechar", Dock = DockStyle.Bottom };
            btnAtualizar.Click += (s, e) => { atualiza = true; Close(); };
            btnFechar.Click += (s, e) => Close();
            Controls.Add(grade);
            Controls.Add(btnAtualizar);
            Controls.Add(btnFechar);
            Load += (s, e) => grade.DataSource = lista;
        }
    }
}
