using System.Windows.Forms;

namespace Selmenex.Milestone.Sharing
{
    /// <summary>
    /// The page the host shows when the plug-in's node is selected: what the plug-in does.
    /// </summary>
    public class HelpPage : UserControl
    {
        public HelpPage()
        {
            Controls.Add(new Label { Dock = DockStyle.Fill, Text = Properties.Resources.HelpPageHelpText });
        }
    }
}
