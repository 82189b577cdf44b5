using System.Windows.Forms;

namespace Solveria.Common
{
    /// <summary>
    /// Small window showing a caption, a label made from Format with the percentage, and a progress bar
    /// </summary>
    public class ProgressForm : Form
    {
        readonly Label label = new Label { Dock = DockStyle.Top, Height = 24 };
        readonly ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Top };

        /// <summary>
        /// Label text, {0} is replaced by the percentage
        /// </summary>
        public string Format { get; set; }

        public ProgressForm(string format, int maximum, string caption, bool allowCancel)
        {
            Format = format;
            Text = caption;
            ControlBox = allowCancel;
            Width = 400;
            Height = 100;
            progressBar.Maximum = maximum;
            Controls.Add(progressBar);
            Controls.Add(label);
            Show();
            SetValue(0, false);
        }

        public void SetValue(int value, int maximum)
        {
            progressBar.Maximum = maximum;
            SetValue(value, false);
        }

        public void SetValue(int value, bool relative)
        {
            progressBar.Value = relative ? progressBar.Value + value : value;
            label.Text = string.Format(Format, 100 * progressBar.Value / progressBar.Maximum);
            Application.DoEvents();
        }

        public void CloseForm()
        {
            Close();
            Application.DoEvents();
        }
    }
}
