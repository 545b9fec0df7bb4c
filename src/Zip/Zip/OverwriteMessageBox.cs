/*
 * Asks in a modal window whether an existing file may be overwritten, offering five answers. Show
 * builds the window and blocks in ShowDialog until a button or the close box shuts it. It then
 * returns the chosen OverwriteDialogResult and disposes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zip
{
    public class OverwriteMessageBox : Form
    {
        /// <summary>
        /// Stays Cancel when the window is closed without a button, for example through its close
        /// box.
        /// </summary>
        private OverwriteDialogResult result = OverwriteDialogResult.Cancel;
        private FlowLayoutPanel buttons = new FlowLayoutPanel();

        private OverwriteMessageBox(string fileName)
        {
            Text = "Overwrite file - Altator Zip";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(500, 130);

            Label message = new Label();
            message.Text = String.Format("The file {0} already exists.\n\nDo you want to overwrite it?", fileName);
            message.Padding = new Padding(10);
            message.Dock = DockStyle.Fill;

            buttons.AutoSize = true;
            buttons.Dock = DockStyle.Bottom;
            // The & marks each button's access-key letter. Buttons appear left to right in the
            // order they are added.
            AddButton("&Yes", OverwriteDialogResult.Yes);
            AddButton("Yes to &all", OverwriteDialogResult.YesToAll);
            AddButton("&No", OverwriteDialogResult.No);
            AddButton("No &to all", OverwriteDialogResult.NoToAll);
            AddButton("Cancel", OverwriteDialogResult.Cancel);

            Controls.Add(buttons);
            Controls.Add(message);
        }

        private void AddButton(string text, OverwriteDialogResult value)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            // Each handler captures its own value, so a click stores that answer and closes the
            // window, which ends ShowDialog in Show.
            button.Click += delegate { result = value; Close(); };
            buttons.Controls.Add(button);
        }

        public static OverwriteDialogResult Show(string fileName)
        {
            using (OverwriteMessageBox box = new OverwriteMessageBox(fileName))
            {
                box.ShowDialog();
                // Read before the using block disposes the window.
                return box.result;
            }
        }
    }
}
