using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Ralrilor.Hubble.Agent
{
    /// <summary>
    /// About box: product name, version and copyright of the given assembly.
    /// </summary>
    public class AgentAboutWindow : Form
    {
        private Label _productLabel = new Label();
        private Label _versionLabel = new Label();
        private Label _copyrightLabel = new Label();
        private Button _okButton = new Button();

        public AgentAboutWindow(Assembly assembly)
        {
            Text = CaltetecIndexerConstants.About + " " + CaltetecIndexerConstants.AgentProductName;
            ClientSize = new Size(340, 140);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;

            _productLabel.Text = CaltetecIndexerConstants.AgentProductName;
            _productLabel.Font = new Font(Font.FontFamily, 11f, FontStyle.Bold);
            _productLabel.SetBounds(12, 12, 316, 24);
            _versionLabel.Text = "Version " + assembly.GetName().Version;
            _versionLabel.SetBounds(12, 42, 316, 20);
            object[] copyright = assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            _copyrightLabel.Text = copyright.Length > 0 ? ((AssemblyCopyrightAttribute)copyright[0]).Copyright : String.Empty;
            _copyrightLabel.SetBounds(12, 66, 316, 20);

            _okButton.Text = "OK";
            _okButton.DialogResult = DialogResult.OK;
            _okButton.SetBounds(253, 105, 75, 25);
            AcceptButton = _okButton;
            CancelButton = _okButton;

            Controls.AddRange(new Control[] { _productLabel, _versionLabel, _copyrightLabel, _okButton });
        }
    }
}
