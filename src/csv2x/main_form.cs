using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Rock_On;

namespace csv2x
{
    class main_form : Form
    {
        TextBox m_log = new TextBox();
        TextBox m_out_directory = new TextBox();

        public main_form()
        {
            Text = "csv2x";
            ClientSize = new Size(640, 400);
            m_log.Multiline = true;
            m_log.ReadOnly = true;
            m_log.ScrollBars = ScrollBars.Vertical;
            m_log.Dock = DockStyle.Fill;
            m_out_directory.Text = Path.Combine(Directory.GetCurrentDirectory(), "output");
            m_out_directory.Dock = DockStyle.Fill;
            Button convert_button = new Button();
            convert_button.Text = "Convert...";
            convert_button.Dock = DockStyle.Right;
            convert_button.Click += convert_button_click;
            Panel panel = new Panel();
            panel.Dock = DockStyle.Top;
            panel.Height = convert_button.Height;
            panel.Controls.Add(m_out_directory);
            panel.Controls.Add(convert_button);
            Controls.Add(m_log);
            Controls.Add(panel);
        }

        void convert_button_click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "structure / .x files (*.csv;*.x)|*.csv;*.x|all files (*.*)|*.*";
            if (dialog.ShowDialog(this) != DialogResult.OK) { return; }
            foreach (string file in dialog.FileNames)
            {
                new xfile(file, m_log).generate(E_MESH_BUILDER_XFILE_TYPE.TEXT, m_out_directory.Text);
            }
        }
    }
}
