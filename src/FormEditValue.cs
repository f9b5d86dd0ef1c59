/*
 * Shows a modal dialog with a text box and an OK button, and hands the confirmed text to a handler
 * the caller supplies. Both public show methods first set the start position, then share one path
 * that loads the initial text, stores the handler and blocks in the modal loop. OK, or Enter
 * through AcceptButton, runs the handler and then closes the form; closing it any other way calls
 * nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SelsaLin
{
    /// <summary>
    /// Обработчик подтвержденного значения
    /// </summary>
    /// <param name="Value">Значение</param>
    public delegate void ConfirmClickDelegate(string Value);

    /// <summary>
    /// Форма редактирования значения: поле ввода и кнопка OK (Enter)
    /// </summary>
    public class FormEditValue : Form
    {
        TextBox tbValue = new TextBox();
        Button btnOK = new Button();
        /// <summary>
        /// Handler for the current showing, replaced on every show; it may be null, so the click
        /// checks it.
        /// </summary>
        ConfirmClickDelegate confirmClick;

        public FormEditValue()
        {
            MinimumSize = new Size(150, 90);
            ClientSize = new Size(234, 62);

            tbValue.Location = new Point(8, 8);
            // Leaves an 8-pixel margin on each side of the 234-pixel client width (234 - 16 =
            // 218); the anchor keeps those margins when the form is resized.
            tbValue.Width = ClientSize.Width - 16;
            tbValue.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
            tbValue.TabIndex = 0;

            btnOK.Text = "OK";
            // Right-aligns the button with the same 8-pixel margin below the text box; with the
            // default button width of 75 it lands at x = 151.
            btnOK.Location = new Point(ClientSize.Width - btnOK.Width - 8, 34);
            btnOK.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOK.TabIndex = 1;
            btnOK.Click += new EventHandler(btnOK_Click);

            Controls.Add(tbValue);
            Controls.Add(btnOK);
            AcceptButton = btnOK;
        }

        /// <summary>
        /// Показ формы по центру окна
        /// </summary>
        public void ShowDialog(string InitialValue, ConfirmClickDelegate ConfirmClick)
        {
            // StartPosition only takes effect if it is set before the form is shown.
            StartPosition = FormStartPosition.CenterScreen;
            ShowDialogValue(InitialValue, ConfirmClick);
        }

        /// <summary>
        /// Показ формы в позиции курсора
        /// </summary>
        public void ShowDialogPosInCursor(string InitialValue, ConfirmClickDelegate ConfirmClick)
        {
            StartPosition = FormStartPosition.Manual;
            // With Manual placement the form's top-left corner is put at the cursor.
            Location = Cursor.Position;
            ShowDialogValue(InitialValue, ConfirmClick);
        }

        void ShowDialogValue(string InitialValue, ConfirmClickDelegate ConfirmClick)
        {
            tbValue.Text = InitialValue;
            confirmClick = ConfirmClick;
            ShowDialog();
        }

        // Подтверждение: значение передается обработчику, форма закрывается
        void btnOK_Click(object sender, EventArgs e)
        {
            if (confirmClick != null)
                confirmClick(tbValue.Text);
            // On a modal form, setting DialogResult closes it and returns from ShowDialog; the
            // handler has already run while the form was still open.
            DialogResult = DialogResult.OK;
        }
    }
}
