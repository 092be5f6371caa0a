namespace profinet_qc
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Lists the targets that command.txt names. OK, or a double-click on a target, stores the
    /// chosen index in the parser's cmd_target_sel and closes the dialog. Closed any other way,
    /// cmd_target_sel keeps its value of 0.
    /// </summary>
    public class Target_Select : Form
    {
        
        private cmd_parser _parser;
        
        private ListBox target_list;
        
        private Button ok_button;
        
        public Target_Select(cmd_parser parser)
        {
            this._parser = parser;
            this.Text = "Target Select";
            this.target_list = new ListBox();
            this.target_list.Dock = DockStyle.Fill;
            for (int i = 0; (i < parser.cmd_target_cnt); i++)
            {
                this.target_list.Items.Add(parser.cmd_target[i]);
            }
            this.target_list.SelectedIndex = 0;
            this.target_list.DoubleClick += new EventHandler(this.ok_button_Click);
            this.ok_button = new Button();
            this.ok_button.Text = "OK";
            this.ok_button.Dock = DockStyle.Bottom;
            this.ok_button.Click += new EventHandler(this.ok_button_Click);
            this.Controls.Add(this.target_list);
            this.Controls.Add(this.ok_button);
            this.AcceptButton = this.ok_button;
        }
        
        private void ok_button_Click(object sender, EventArgs e)
        {
            this._parser.cmd_target_sel = this.target_list.SelectedIndex;
            this.Close();
        }
    }
}
