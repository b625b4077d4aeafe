/*
 * Wraps a fixed-size dialog with a message label, a title label and three buttons, so other code
 * can drive it and hear its clicks. The setters do nothing until the form has loaded. After that
 * they hand each change to the form's UI thread with Invoke, so they can be called from other
 * threads. Button clicks are relayed to the three public events. The full-width Close button
 * shares its row with the No (left) and Yes (right) halves, so callers pick a layout by toggling
 * visibility.
 */
using System;
using System.Windows.Forms;

namespace Ucs
{
    public partial class UcsForm : Form
    {
        #region public cass
        public event EventHandler CancelButtonClicked;
        public event EventHandler YesButtonClicked;
        public event EventHandler NoButtonClicked;

        /// <summary>
        /// True from the end of OnLoad until the end of OnClosed. The setters below check it to
        /// skip work before the window exists or after it has closed.
        /// </summary>
        public bool WasLoaded { get; private set; }

        public UcsForm()
        {
            InitializeComponent();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // This is set after base.OnLoad, so Load event handlers run while it is still false,
            // and setter calls made from them are ignored.
            WasLoaded = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            WasLoaded = false;
        }

        /// <summary>
        /// Reads and writes the label directly, unlike SetMessage, so use it only on the UI thread.
        /// </summary>
        public string LabelText
        {
            get => UcsFormLabel.Text;
            set => UcsFormLabel.Text = value;
        }

        /// <summary>
        ///   Кнопки диалогового окна.
        /// </summary>
        public enum UcsFormButton
        {
            /// <summary>
            /// Кнопка "Закрыть".
            /// </summary>
            Cancel,

            /// <summary>
            /// Кнопка "Да".
            /// </summary>
            Yes,

            /// <summary>
            /// Кнопка "Нет".
            /// </summary>
            No
        }

        /// <summary>
        ///   Показать кнопку.
        /// </summary>
        /// <param name="button">Кнопка.</param>
        /// <param name="visible">Показать кнопку?</param>
        public void SetButtonVisible(UcsFormButton button, bool visible)
        {
            if (!WasLoaded) return;

            // A value outside the three enum members matches no case and changes nothing.
            switch (button)
            {
                case UcsFormButton.Cancel:
                    // Invoke blocks the caller until the delegate has run on the thread that owns
                    // the button.
                    UcsFormCancelButton?.Invoke(new Action(() => { UcsFormCancelButton.Visible = visible; }));
                    break;

                case UcsFormButton.Yes:
                    UcsFormYesButton?.Invoke(new Action(() => { UcsFormYesButton.Visible = visible; }));
                    break;

                case UcsFormButton.No:
                    UcsFormNoButton?.Invoke(new Action(() => { UcsFormNoButton.Visible = visible; }));
                    break;
            }
        }

        /// <summary>
        /// Установить доступность кнопки.
        /// </summary>
        /// <param name="button">Кнопка.</param>
        /// <param name="enabled">Кнопка доступная?</param>
        public void SetButtonEnabled(UcsFormButton button, bool enabled)
        {
            if (!WasLoaded) return;

            switch (button)
            {
                case UcsFormButton.Cancel:
                    UcsFormCancelButton?.Invoke(new Action(() => { UcsFormCancelButton.Enabled = enabled; }));
                    break;

                case UcsFormButton.Yes:
                    UcsFormYesButton?.Invoke(new Action(() => { UcsFormYesButton.Enabled = enabled; }));
                    break;

                case UcsFormButton.No:
                    UcsFormNoButton?.Invoke(new Action(() => { UcsFormNoButton.Enabled = enabled; }));
                    break;
            }
        }

        /// <summary>
        /// Скрыть все кнопки кроме "Закрыть" и сделать её недоступной.
        /// </summary>
        public void DisableAllButtons()
        {
            // Sets the properties directly, without the WasLoaded check or Invoke, so call this
            // from the form's own thread. It leaves a single full-width Close button that cannot
            // be clicked.
            UcsFormCancelButton.Visible = true;
            UcsFormYesButton.Visible = false;
            UcsFormNoButton.Visible = false;

            UcsFormCancelButton.Enabled = false;
        }

        /// <summary>          
        /// Отображнение текста
        /// </summary>
        public void SetMessage(String message)
        {
            if (!WasLoaded) return;

            UcsFormLabel?.Invoke(new Action(() => { UcsFormLabel.Text = message; }));
        }

        /// <summary>          
        /// Отображнение заголовка
        /// </summary>
        public void SetTitle(String message)
        {
            if (!WasLoaded) return;

            UcsTitleLabel?.Invoke(new Action(() => { UcsTitleLabel.Text = message; }));
        }
        #endregion public cass

        #region private methods
        private void UcsFormCancelButton_Click(object sender, EventArgs e)
        {
            // Passes the clicked button on as sender. With no subscribers, nothing happens.
            CancelButtonClicked?.Invoke(sender, e);
        }

        private void UcsFormYesButton_Click(object sender, EventArgs e)
        {
            YesButtonClicked?.Invoke(sender, e);
        }

        private void UcsFormNoButton_Click(object sender, EventArgs e)
        {
            NoButtonClicked?.Invoke(sender, e);
        }
        #endregion private methods
    }
}
