/*
 * Lists a customer's activation codes and opens a detail dialog for one of them. Start-up, the
 * login button and every filter change all run loadCodes, which checks the connection, stores the
 * customer number and refills the list. Each row keeps its ActivationCode in Tag, so a
 * double-click passes that object to Details without another fetch; logout clears the stored
 * number, the text box and the list.
 */
namespace TelroLor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Drawing;
    using System.Windows.Forms;
    /// <summary>
    /// Main window: customer login, the customer's activation codes with a filter, and the look-up
    /// of a single code. A double-click on a listed code opens its Details dialog.
    /// </summary>
    public class Main : Form
    {
        /// <summary>
        /// Static fields initialise in declaration order, so PHP is built from the value read here;
        /// if the setting is missing, ALTARIX_HOME is null and PHP becomes just "/php/".
        /// </summary>
        public static readonly string ALTARIX_HOME = ConfigurationManager.AppSettings["ALTARIX_HOME"];
        public static readonly string PHP = ALTARIX_HOME + "/php/";
        /// <summary>
        /// dateText leaves every date up to this one blank, such as DateTime.MinValue for a missing
        /// date.
        /// </summary>
        public static readonly DateTime MINDATE = new DateTime(2000, 1, 1);
        private IContainer components = null;
        private Label label1;
        private TextBox txtKdNr;
        private Button btnLogin;
        private Button btnLogout;
        private ComboBox cbFilter;
        private ListView lvCodes;
        private ColumnHeader colCode;
        private ColumnHeader colBenutzer;
        private ColumnHeader colFSK;
        private ColumnHeader colAktivierung;
        private ColumnHeader colAblauf;
        private ColumnHeader colCompletion;
        private Label label2;
        private TextBox txtCode;
        private Button btnShowCode;

        public Main()
        {
            this.InitializeComponent();
        }

        private void Main_Load(object sender, EventArgs e)
        {
            this.txtKdNr.Text = App.loadLoginData();
            if (this.txtKdNr.Text != "")
            {
                this.loadCodes();
            }
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            this.loadCodes();
        }

        private void btnLogout_Click(object sender, EventArgs e)
        {
            App.clearLoginData();
            this.txtKdNr.Text = "";
            this.lvCodes.Items.Clear();
        }

        private void lvCodes_DoubleClick(object sender, EventArgs e)
        {
            if (this.lvCodes.SelectedItems.Count > 0)
            {
                new Details((ActivationCode) this.lvCodes.SelectedItems[0].Tag).ShowDialog(this);
            }
        }

        private void btnShowCode_Click(object sender, EventArgs e)
        {
            ActivationCode code = ActivationCode.fetchSingleCode(this.txtCode.Text);
            if (code == null)
            {
                App.showErrMessage("Der Aktivierungscode " + this.txtCode.Text + " wurde nicht gefunden.", "Valbetia-CodeManager: Code anzeigen");
                return;
            }
            new Details(code).ShowDialog(this);
        }

        /// <summary>
        /// Stores the customer number and lists its codes under the chosen filter (0 all, 1 only
        /// active ones); without a server connection nothing changes.
        /// </summary>
        private void loadCodes()
        {
            // Without a connection nothing is stored and the list keeps its current rows.
            if (!App.isINConnected(true))
            {
                return;
            }
            // Storing comes before the fetch, so a number with no codes is still remembered for
            // the next start.
            App.storeLoginData(this.txtKdNr.Text);
            List<ActivationCode> list = ActivationCode.fetchAllCodes(this.txtKdNr.Text, this.cbFilter.SelectedIndex);
            // Clearing before the null check leaves an empty list, not stale rows, when nothing is
            // found.
            this.lvCodes.Items.Clear();
            if (list == null)
            {
                App.showInfoMessage("Zur Kundennummer " + this.txtKdNr.Text + " wurden keine Aktivierungscodes gefunden.", "Valbetia-CodeManager: Aktivierungscodes");
                return;
            }
            foreach (ActivationCode code in list)
            {
                // Cells follow the column order; for example a Completion of 29 becomes "29 %".
                ListViewItem item = new ListViewItem(new string[] { code.splitActivationCode(), code.Benutzer, code.FSKlassen, dateText(code.Dat_Aktivierung), dateText(code.Dat_Ablauf), code.Completion + " %" });
                item.Tag = code;
                this.lvCodes.Items.Add(item);
            }
        }

        private static string dateText(DateTime date)
        {
            // The comparison is strict: 1 Oct 2026 gives "01.10.2026", while 1 Jan 2000 itself and
            // anything earlier give an empty cell.
            return (date > MINDATE) ? date.ToString("dd.MM.yyyy") : "";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// cbFilter.SelectedIndex is set to 0 before its SelectedIndexChanged handler is attached,
        /// so building the form fetches nothing; afterwards each filter change runs btnLogin_Click,
        /// which is a full reload.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.txtKdNr = new TextBox();
            this.btnLogin = new Button();
            this.btnLogout = new Button();
            this.cbFilter = new ComboBox();
            this.lvCodes = new ListView();
            this.colCode = new ColumnHeader();
            this.colBenutzer = new ColumnHeader();
            this.colFSK = new ColumnHeader();
            this.colAktivierung = new ColumnHeader();
            this.colAblauf = new ColumnHeader();
            this.colCompletion = new ColumnHeader();
            this.label2 = new Label();
            this.txtCode = new TextBox();
            this.btnShowCode = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 17);
            this.label1.Name = "label1";
            this.label1.TabIndex = 0;
            this.label1.Text = "Kundennummer:";
            this.txtKdNr.Location = new Point(110, 14);
            this.txtKdNr.Name = "txtKdNr";
            this.txtKdNr.Size = new Size(120, 20);
            this.txtKdNr.TabIndex = 1;
            this.btnLogin.Location = new Point(240, 12);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new Size(90, 24);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Text = "Anmelden";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new EventHandler(this.btnLogin_Click);
            this.btnLogout.Location = new Point(340, 12);
            this.btnLogout.Name = "btnLogout";
            this.btnLogout.Size = new Size(90, 24);
            this.btnLogout.TabIndex = 3;
            this.btnLogout.Text = "Abmelden";
            this.btnLogout.UseVisualStyleBackColor = true;
            this.btnLogout.Click += new EventHandler(this.btnLogout_Click);
            this.cbFilter.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbFilter.Items.AddRange(new object[] { "Alle Codes", "Nur aktive Codes" });
            this.cbFilter.Location = new Point(600, 13);
            this.cbFilter.Name = "cbFilter";
            this.cbFilter.Size = new Size(140, 21);
            this.cbFilter.TabIndex = 4;
            this.cbFilter.SelectedIndex = 0;
            this.cbFilter.SelectedIndexChanged += new EventHandler(this.btnLogin_Click);
            this.lvCodes.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lvCodes.Columns.AddRange(new ColumnHeader[] { this.colCode, this.colBenutzer, this.colFSK, this.colAktivierung, this.colAblauf, this.colCompletion });
            this.lvCodes.FullRowSelect = true;
            this.lvCodes.HideSelection = false;
            this.lvCodes.Location = new Point(12, 46);
            this.lvCodes.MultiSelect = false;
            this.lvCodes.Name = "lvCodes";
            this.lvCodes.Size = new Size(728, 340);
            this.lvCodes.TabIndex = 5;
            this.lvCodes.View = View.Details;
            this.lvCodes.DoubleClick += new EventHandler(this.lvCodes_DoubleClick);
            this.colCode.Text = "Aktivierungscode";
            this.colCode.Width = 170;
            this.colBenutzer.Text = "Benutzer";
            this.colBenutzer.Width = 160;
            this.colFSK.Text = "FS-Klassen";
            this.colFSK.Width = 90;
            this.colAktivierung.Text = "Aktivierung";
            this.colAktivierung.Width = 100;
            this.colAblauf.Text = "Ablauf";
            this.colAblauf.Width = 100;
            this.colCompletion.Text = "Lernstand";
            this.colCompletion.Width = 80;
            this.label2.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 403);
            this.label2.Name = "label2";
            this.label2.TabIndex = 6;
            this.label2.Text = "Aktivierungscode:";
            this.txtCode.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.txtCode.Location = new Point(110, 400);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new Size(160, 20);
            this.txtCode.TabIndex = 7;
            this.btnShowCode.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnShowCode.Location = new Point(280, 398);
            this.btnShowCode.Name = "btnShowCode";
            this.btnShowCode.Size = new Size(110, 24);
            this.btnShowCode.TabIndex = 8;
            this.btnShowCode.Text = "Code anzeigen";
            this.btnShowCode.UseVisualStyleBackColor = true;
            this.btnShowCode.Click += new EventHandler(this.btnShowCode_Click);
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(752, 434);
            base.Controls.Add(this.btnShowCode);
            base.Controls.Add(this.txtCode);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.lvCodes);
            base.Controls.Add(this.cbFilter);
            base.Controls.Add(this.btnLogout);
            base.Controls.Add(this.btnLogin);
            base.Controls.Add(this.txtKdNr);
            base.Controls.Add(this.label1);
            base.Name = "Main";
            base.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Valbetia CodeManager";
            base.Load += new EventHandler(this.Main_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
