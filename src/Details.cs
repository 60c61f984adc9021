/*
 * Shows a learner's status for one activation code, split over eight chapters, as bar charts. On
 * Load the part buttons are labelled from AC.FSK, the per-question index is fetched by a web
 * request, and redraw is called. Redraw has parse_fs_index count each chapter's questions into
 * new, red, yellow, green, dark green and total for the selected part. It then draws one chart per
 * chapter and fills in the header, age and time labels. A part button stores its text in
 * FSKSelection and redraws, and the form closes on OK or on losing activation or focus.
 */
namespace TelroLor
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Web;
    public class Details : Form
    {
        /// <summary>
        /// Slots in each inner array of index_details: iTOTAL counts every matching line of a
        /// chapter, and the other five count lines by answer state.
        /// </summary>
        public const int iNEW = 0;
        public const int iRED = 1;
        public const int iYELLOW = 2;
        public const int iGREEN = 3;
        public const int iDARKGREEN = 4;
        public const int iTOTAL = 5;
        public ActivationCode AC;
        /// <summary>
        /// Stays empty when the fetch returns too little, and parse_fs_index then leaves every
        /// count at zero.
        /// </summary>
        public string fs_index = "";
        public string FSKSelection;
        private IContainer components = null;
        /// <summary>
        /// Eight chapter arrays of six counters, rebuilt on every parse.
        /// </summary>
        public int[][] index_details;
        private Button OK;
        private TableLayoutPanel chapterTable;
        private Label l1;
        private Label l3;
        private Label l5;
        private Label l7;
        private Label l2;
        private Label l4;
        private Label l6;
        private Label l8;
        private Label header;
        private PictureBox bar8;
        private PictureBox bar7;
        private PictureBox bar6;
        private PictureBox bar5;
        private PictureBox bar4;
        private PictureBox bar3;
        private PictureBox bar2;
        private PictureBox bar1;
        private Label lblActuality;
        private Button btnFSK0;
        private Button btnFSK1;
        private Button btnFSK2;
        private Button btnFSK3;
        private Label label1;
        private Label lblTimeCounter;

        public Details(ActivationCode ac)
        {
            if (ac == null)
            {
                return;
            }
            this.AC = ac;
            this.InitializeComponent();
        }

        private void OK_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        private void btnFSK_Click(object sender, EventArgs e)
        {
            // The button text is the key that parse_fs_index and redraw match against, so button
            // labels and filters must agree.
            this.FSKSelection = ((Button) sender).Text;
            this.redraw();
        }

        private void parse_fs_index()
        {
            // New arrays on each call keep counts from an earlier selection from carrying over.
            this.index_details = new int[][] { new int[6], new int[6], new int[6], new int[6], new int[6], new int[6], new int[6], new int[6] };
            if (string.IsNullOrEmpty(this.fs_index))
            {
                return;
            }
            // FSKSelection must be set before the first call; Load sets it to the "Gesamt" button
            // text.
            string selection = this.FSKSelection.ToUpper();
            string partFilter = "";
            string classFilter = "";
            // "Gesamt" applies no filter, "Grundst." keeps part '1', and a class button keeps part
            // '2' lines that list that class.
            if (selection.StartsWith("GESAMT"))
            {
                partFilter = "";
                classFilter = "";
            }
            else if (selection.StartsWith("GRUND"))
            {
                partFilter = "1";
                classFilter = "";
            }
            else if (selection.Contains("-ZUS") || selection == "MOFA")
            {
                partFilter = "2";
                // For a button text such as "A-Zusatz" this yields ",A,", and ",MOFA," for "Mofa".
                // The categories field must wrap each entry in commas for Contains to match it.
                classFilter = "," + selection.Split('-')[0] + ",";
            }
            string[] strArray = this.fs_index.Split(new char[] { '\n' });
            for (int index = 0; index < strArray.Length; index++)
            {
                string[] fields = strArray[index].Split(new char[] { ';' });
                // Lines with fewer than four fields or a first field under ten characters are
                // skipped, which covers a trailing empty line.
                if ((fields.Length < 4) || (fields[0].Length < 10))
                {
                    continue;
                }
                // The first character is the part, and the third is a chapter digit: '1' to '8'
                // maps to index 0 to 7.
                char part = fields[0][0];
                int chapter = fields[0][2] - '1';
                string categories = fields[1];
                int diff = fields[2][0] - '0';
                string flags = fields[3];
                // Only the first character of partFilter is compared with the part character.
                if (!(string.IsNullOrEmpty(partFilter) || partFilter[0].Equals(part)))
                {
                    continue;
                }
                if (!(string.IsNullOrEmpty(classFilter) || categories.ToUpper().Contains(classFilter)))
                {
                    continue;
                }
                this.index_details[chapter][iTOTAL]++;
                // Empty flags count as new and a trailing "F" counts as red. Otherwise trailing
                // R's, up to three, are compared with the difficulty digit. With diff 3, "RRR"
                // gives dark green, "RR" gives green (3-2=1) and "R" gives yellow (3-1=2).
                if (string.IsNullOrEmpty(flags))
                {
                    this.index_details[chapter][iNEW]++;
                }
                else if (flags.EndsWith("F"))
                {
                    this.index_details[chapter][iRED]++;
                }
                else
                {
                    int rightCount = 0;
                    if (flags.EndsWith("RRR"))
                    {
                        rightCount = 3;
                    }
                    else if (flags.EndsWith("RR"))
                    {
                        rightCount = 2;
                    }
                    else if (flags.EndsWith("R"))
                    {
                        rightCount = 1;
                    }
                    if (rightCount >= diff)
                    {
                        this.index_details[chapter][iDARKGREEN]++;
                    }
                    else if ((diff - rightCount) == 1)
                    {
                        this.index_details[chapter][iGREEN]++;
                    }
                    else if ((diff - rightCount) == 2)
                    {
                        this.index_details[chapter][iYELLOW]++;
                    }
                }
            }
        }

        private void redraw()
        {
            // The selected part's button is drawn flat and the others standard.
            Button[] buttonArray = new Button[] { this.btnFSK0, this.btnFSK1, this.btnFSK2, this.btnFSK3 };
            foreach (Button button in buttonArray)
            {
                button.FlatStyle = button.Text.Equals(this.FSKSelection) ? FlatStyle.Flat : FlatStyle.Standard;
            }
            // A null at slot 0 lets these arrays use chapter numbers 1 to 8, while index_details
            // is indexed 0 to 7.
            PictureBox[] boxArray = new PictureBox[] { null, this.bar1, this.bar2, this.bar3, this.bar4, this.bar5, this.bar6, this.bar7, this.bar8 };
            Label[] labelArray = new Label[] { null, this.l1, this.l2, this.l3, this.l4, this.l5, this.l6, this.l7, this.l8 };
            this.parse_fs_index();
            int questionCount = 0;
            for (int i = 1; i <= 8; i++)
            {
                boxArray[i].Image = App.createBarChart(boxArray[i].Width, boxArray[i].Height, this.index_details[i - 1]);
                this.updateLabel(labelArray[i], this.index_details[i - 1][iTOTAL]);
                questionCount += this.index_details[i - 1][iTOTAL];
            }
            // With nothing counted, the header depends on whether Dat_Ablauf is still ahead and
            // Completion is under 3. The part buttons and counter are hidden and the age label is
            // skipped.
            if (questionCount == 0)
            {
                if ((this.AC.Dat_Ablauf > DateTime.Now) && (this.AC.Completion < 3))
                {
                    this.header.Text = "Noch keine Detaildaten vorhanden";
                }
                else
                {
                    this.header.Text = "Keine Detaildaten mehr vorhanden";
                }
                this.btnFSK0.Visible = this.btnFSK1.Visible = this.btnFSK2.Visible = this.btnFSK3.Visible = this.lblTimeCounter.Visible = false;
                return;
            }
            if (this.FSKSelection.ToUpper().StartsWith("GES"))
            {
                // Adds a plural "n" when FSK has more than three entries.
                this.header.Text = "FS-Klasse" + ((this.AC.FSK.Length > 3) ? "n" : "") + " " + this.AC.FSKlassen;
            }
            else if (this.FSKSelection.ToUpper().StartsWith("GRUND"))
            {
                this.header.Text = "Grundstoff";
            }
            else
            {
                this.header.Text = $"{this.FSKSelection.Split('-')[0]}-Zusatzstoff";
            }
            this.header.Text = this.header.Text + $" - {questionCount} Fragen";
            // Age is given in days when more than one full day has passed, otherwise in whole
            // hours, otherwise in minutes. A 30-hour span has Days 1, so it shows "30 Stunden".
            if (this.AC.Timestamp > Main.MINDATE)
            {
                this.lblActuality.Text = "Hochgeladen vor ";
                TimeSpan span = DateTime.Now.Subtract(this.AC.Timestamp);
                if (span.Days > 1)
                {
                    this.lblActuality.Text = this.lblActuality.Text + $"{span.Days} Tagen";
                }
                else if ((int) span.TotalHours > 0)
                {
                    this.lblActuality.Text = this.lblActuality.Text + $"{(int) span.TotalHours} Stunden";
                }
                else
                {
                    this.lblActuality.Text = this.lblActuality.Text + $"{span.Minutes} Minuten";
                }
            }
            this.lblTimeCounter.Text = "";
            if (this.AC.AnzahlAntworten > 0)
            {
                // The "###,###" format groups thousands, so 12345 gets the culture's group
                // separator, as in "12,345".
                this.lblTimeCounter.Text = this.AC.AnzahlAntworten.ToString("###,###") + " Beantwortungen";
                this.lblTimeCounter.Visible = this.AC.AnzahlAntworten > 0;
            }
            // A learning time of 30 seconds or less is left out.
            if (this.AC.Lernzeit > 30)
            {
                if (this.lblTimeCounter.Text != "")
                {
                    this.lblTimeCounter.Text = this.lblTimeCounter.Text + ",  ";
                }
                // Lernzeit is in seconds. The minute part is rounded to the nearest minute.
                // Example: 5430 s gives 1 Std., and (1830 + 30) / 60 = 31 Min.
                int hours = this.AC.Lernzeit / 3600;
                int minutes = ((this.AC.Lernzeit % 3600) + 30) / 60;
                this.lblTimeCounter.Text = this.lblTimeCounter.Text + "Lernzeit: ";
                if (hours > 0)
                {
                    this.lblTimeCounter.Text = this.lblTimeCounter.Text + $"{hours} Std.";
                }
                if (minutes > 0)
                {
                    this.lblTimeCounter.Text = this.lblTimeCounter.Text + ((hours > 0) ? ", " : "") + $"{minutes} Min.";
                }
            }
            // This final visibility overrides the earlier setting, so the counter shows only for
            // the "Gesamt" selection and only when it has text.
            this.lblTimeCounter.Visible = !(this.lblTimeCounter.Text == "") && this.FSKSelection.ToUpper().StartsWith("GES");
        }

        /// <summary>
        /// Frees the designer component container before the base form disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: bars sit in columns 1 and 3 and chapter labels in columns 0 and 2. The
        /// label texts set here are the base that updateLabel extends. Deactivate and Leave are
        /// both wired to close the form.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(Details));
            this.OK = new Button();
            this.chapterTable = new TableLayoutPanel();
            this.bar1 = new PictureBox();
            this.bar2 = new PictureBox();
            this.bar3 = new PictureBox();
            this.bar4 = new PictureBox();
            this.bar5 = new PictureBox();
            this.bar6 = new PictureBox();
            this.bar7 = new PictureBox();
            this.bar8 = new PictureBox();
            this.l1 = new Label();
            this.l3 = new Label();
            this.l5 = new Label();
            this.l7 = new Label();
            this.l2 = new Label();
            this.l4 = new Label();
            this.l6 = new Label();
            this.l8 = new Label();
            this.header = new Label();
            this.lblActuality = new Label();
            this.btnFSK0 = new Button();
            this.btnFSK1 = new Button();
            this.btnFSK2 = new Button();
            this.btnFSK3 = new Button();
            this.label1 = new Label();
            this.lblTimeCounter = new Label();
            this.chapterTable.SuspendLayout();
            ((ISupportInitialize) this.bar1).BeginInit();
            ((ISupportInitialize) this.bar2).BeginInit();
            ((ISupportInitialize) this.bar3).BeginInit();
            ((ISupportInitialize) this.bar4).BeginInit();
            ((ISupportInitialize) this.bar5).BeginInit();
            ((ISupportInitialize) this.bar6).BeginInit();
            ((ISupportInitialize) this.bar7).BeginInit();
            ((ISupportInitialize) this.bar8).BeginInit();
            base.SuspendLayout();
            this.OK.DialogResult = DialogResult.OK;
            this.OK.Location = new Point(0x27c, 0x17a);
            this.OK.Name = "OK";
            this.OK.Size = new Size(80, 30);
            this.OK.TabIndex = 0;
            this.OK.Text = "OK";
            this.OK.UseVisualStyleBackColor = true;
            this.OK.Click += new EventHandler(this.OK_Click);
            this.chapterTable.Anchor = AnchorStyles.None;
            this.chapterTable.ColumnCount = 4;
            this.chapterTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
            this.chapterTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20f));
            this.chapterTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30f));
            this.chapterTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20f));
            this.chapterTable.Controls.Add(this.bar1, 1, 0);
            this.chapterTable.Controls.Add(this.bar2, 3, 0);
            this.chapterTable.Controls.Add(this.bar3, 1, 1);
            this.chapterTable.Controls.Add(this.bar4, 3, 1);
            this.chapterTable.Controls.Add(this.bar5, 1, 2);
            this.chapterTable.Controls.Add(this.bar6, 3, 2);
            this.chapterTable.Controls.Add(this.bar7, 1, 3);
            this.chapterTable.Controls.Add(this.bar8, 3, 3);
            this.chapterTable.Controls.Add(this.l1, 0, 0);
            this.chapterTable.Controls.Add(this.l3, 0, 1);
            this.chapterTable.Controls.Add(this.l5, 0, 2);
            this.chapterTable.Controls.Add(this.l7, 0, 3);
            this.chapterTable.Controls.Add(this.l2, 2, 0);
            this.chapterTable.Controls.Add(this.l4, 2, 1);
            this.chapterTable.Controls.Add(this.l6, 2, 2);
            this.chapterTable.Controls.Add(this.l8, 2, 3);
            this.chapterTable.Location = new Point(0x10, 90);
            this.chapterTable.Name = "chapterTable";
            this.chapterTable.RowCount = 4;
            this.chapterTable.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            this.chapterTable.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            this.chapterTable.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            this.chapterTable.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            this.chapterTable.Size = new Size(700, 250);
            this.chapterTable.TabIndex = 1;
            this.bar1.Anchor = AnchorStyles.None;
            this.bar1.ErrorImage = null;
            this.bar1.InitialImage = null;
            this.bar1.Location = new Point(0xde, 13);
            this.bar1.Name = "bar1";
            this.bar1.Size = new Size(0x73, 0x23);
            this.bar1.TabIndex = 10;
            this.bar1.TabStop = false;
            this.bar2.Anchor = AnchorStyles.None;
            this.bar2.ErrorImage = null;
            this.bar2.InitialImage = null;
            this.bar2.Location = new Point(0x23c, 13);
            this.bar2.Name = "bar2";
            this.bar2.Size = new Size(0x73, 0x23);
            this.bar2.TabIndex = 11;
            this.bar2.TabStop = false;
            this.bar3.Anchor = AnchorStyles.None;
            this.bar3.ErrorImage = null;
            this.bar3.InitialImage = null;
            this.bar3.Location = new Point(0xde, 0x4b);
            this.bar3.Name = "bar3";
            this.bar3.Size = new Size(0x73, 0x23);
            this.bar3.TabIndex = 12;
            this.bar3.TabStop = false;
            this.bar4.Anchor = AnchorStyles.None;
            this.bar4.ErrorImage = null;
            this.bar4.InitialImage = null;
            this.bar4.Location = new Point(0x23c, 0x4b);
            this.bar4.Name = "bar4";
            this.bar4.Size = new Size(0x73, 0x23);
            this.bar4.TabIndex = 13;
            this.bar4.TabStop = false;
            this.bar5.Anchor = AnchorStyles.None;
            this.bar5.ErrorImage = null;
            this.bar5.InitialImage = null;
            this.bar5.Location = new Point(0xde, 0x89);
            this.bar5.Name = "bar5";
            this.bar5.Size = new Size(0x73, 0x23);
            this.bar5.TabIndex = 14;
            this.bar5.TabStop = false;
            this.bar6.Anchor = AnchorStyles.None;
            this.bar6.ErrorImage = null;
            this.bar6.InitialImage = null;
            this.bar6.Location = new Point(0x23c, 0x89);
            this.bar6.Name = "bar6";
            this.bar6.Size = new Size(0x73, 0x23);
            this.bar6.TabIndex = 15;
            this.bar6.TabStop = false;
            this.bar7.Anchor = AnchorStyles.None;
            this.bar7.ErrorImage = null;
            this.bar7.InitialImage = null;
            this.bar7.Location = new Point(0xde, 200);
            this.bar7.Name = "bar7";
            this.bar7.Size = new Size(0x73, 0x23);
            this.bar7.TabIndex = 0x10;
            this.bar7.TabStop = false;
            this.bar8.Anchor = AnchorStyles.None;
            this.bar8.ErrorImage = null;
            this.bar8.InitialImage = null;
            this.bar8.Location = new Point(0x23c, 200);
            this.bar8.Name = "bar8";
            this.bar8.Size = new Size(0x73, 0x23);
            this.bar8.TabIndex = 0x11;
            this.bar8.TabStop = false;
            this.l1.Anchor = AnchorStyles.Left;
            this.l1.AutoSize = true;
            this.l1.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.l1.Location = new Point(8, 0x16);
            this.l1.Margin = new Padding(8, 0, 3, 0);
            this.l1.Name = "l1";
            this.l1.Size = new Size(0x84, 0x11);
            this.l1.TabIndex = 2;
            this.l1.Text = "1. Gefahrenlehre";
            this.l3.Anchor = AnchorStyles.Left;
            this.l3.AutoSize = true;
            this.l3.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.l3.Location = new Point(8, 0x54);
            this.l3.Margin = new Padding(8, 0, 3, 0);
            this.l3.Name = "l3";
            this.l3.Size = new Size(0x9a, 0x11);
            this.l3.TabIndex = 3;
            this.l3.Text = "3. Vorfahrt, Vorrang";
            this.l5.Anchor = AnchorStyles.Left;
            this.l5.AutoSize = true;
            this.l5.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.l5.Location = new Point(8, 0x92);
            this.l5.Margin = new Padding(8, 0, 3, 0);
            this.l5.Name = "l5";
            this.l5.Size = new Size(0x7d, 0x11);
            this.l5.TabIndex = 4;
            this.l5.Text = "5. Umweltschutz";
            this.l7.Anchor = AnchorStyles.Left;
            this.l7.AutoSize = true;
            this.l7.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.l7.Location = new Point(8, 0xd1);
            this.l7.Margin = new Padding(8, 0, 3, 0);
            this.l7.Name = "l7";
            this.l7.Size = new Size(0x54, 0x11);
            this.l7.TabIndex = 5;
            this.l7.Text = "7. Technik";
            this.l2.Anchor = AnchorStyles.Left;
            this.l2.AutoSize = true;
            this.l2.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.l2.Location = new Point(0x166, 0x16);
            this.l2.Margin = new Padding(8, 0, 3, 0);
            this.l2.Name = "l2";
            this.l2.Size = new Size(180, 0x11);
            this.l2.TabIndex = 6;
            this.l2.Text = "2. Verhalten im Verkehr";
            this.l4.Anchor = AnchorStyles.Left;
            this.l4.AutoSize = true;
            this.l4.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.l4.Location = new Point(0x166, 0x54);
            this.l4.Margin = new Padding(8, 0, 3, 0);
            this.l4.Name = "l4";
            this.l4.Size = new Size(0x94, 0x11);
            this.l4.TabIndex = 7;
            this.l4.Text = "4. Verkehrszeichen";
            this.l6.Anchor = AnchorStyles.Left;
            this.l6.AutoSize = true;
            this.l6.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.l6.Location = new Point(0x166, 0x92);
            this.l6.Margin = new Padding(8, 0, 3, 0);
            this.l6.Name = "l6";
            this.l6.Size = new Size(0x90, 0x11);
            this.l6.TabIndex = 8;
            this.l6.Text = "6. Betrieb des KFZ";
            this.l8.Anchor = AnchorStyles.Left;
            this.l8.AutoSize = true;
            this.l8.Font = new Font("Microsoft Sans Serif", 10f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.l8.Location = new Point(0x166, 0xc9);
            this.l8.Margin = new Padding(8, 0, 3, 0);
            this.l8.Name = "l8";
            this.l8.Size = new Size(0x7b, 0x22);
            this.l8.TabIndex = 9;
            this.l8.Text = "8. Eignung und Befähigung";
            this.header.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.header.BackColor = Color.DarkOrange;
            this.header.Font = new Font("Microsoft Sans Serif", 12f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.header.ForeColor = Color.Black;
            this.header.Location = new Point(220, 0x13);
            this.header.Name = "header";
            this.header.Size = new Size(0x125, 30);
            this.header.TabIndex = 2;
            this.header.Text = "header";
            this.header.TextAlign = ContentAlignment.MiddleCenter;
            this.lblActuality.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblActuality.Location = new Point(0x12b, 0x17e);
            this.lblActuality.Name = "lblActuality";
            this.lblActuality.Size = new Size(0x122, 0x17);
            this.lblActuality.TabIndex = 3;
            this.lblActuality.TextAlign = ContentAlignment.MiddleRight;
            this.btnFSK0.FlatAppearance.MouseOverBackColor = Color.FromArgb(0xe0, 0xe0, 0xe0);
            this.btnFSK0.FlatStyle = FlatStyle.System;
            this.btnFSK0.Location = new Point(0x10, 0x17a);
            this.btnFSK0.Name = "btnFSK0";
            this.btnFSK0.Size = new Size(60, 30);
            this.btnFSK0.TabIndex = 4;
            this.btnFSK0.Text = "Gesamt";
            this.btnFSK0.UseVisualStyleBackColor = true;
            this.btnFSK0.Click += new EventHandler(this.btnFSK_Click);
            this.btnFSK1.Location = new Point(80, 0x17a);
            this.btnFSK1.Name = "btnFSK1";
            this.btnFSK1.Size = new Size(60, 30);
            this.btnFSK1.TabIndex = 5;
            this.btnFSK1.Text = "Grundst.";
            this.btnFSK1.UseVisualStyleBackColor = true;
            this.btnFSK1.Click += new EventHandler(this.btnFSK_Click);
            this.btnFSK2.Location = new Point(0x90, 0x17a);
            this.btnFSK2.Name = "btnFSK2";
            this.btnFSK2.Size = new Size(60, 30);
            this.btnFSK2.TabIndex = 6;
            this.btnFSK2.Text = "A-Zusatz";
            this.btnFSK2.UseVisualStyleBackColor = true;
            this.btnFSK2.Click += new EventHandler(this.btnFSK_Click);
            this.btnFSK3.Location = new Point(0xd0, 0x17a);
            this.btnFSK3.Name = "btnFSK3";
            this.btnFSK3.Size = new Size(60, 30);
            this.btnFSK3.TabIndex = 7;
            this.btnFSK3.Text = "B-Zusatz";
            this.btnFSK3.UseVisualStyleBackColor = true;
            this.btnFSK3.Click += new EventHandler(this.btnFSK_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(0x10, 0x167);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x48, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "Teil-Bereiche:";
            this.lblTimeCounter.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblTimeCounter.BackColor = Color.Transparent;
            this.lblTimeCounter.Font = new Font("Microsoft Sans Serif", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lblTimeCounter.ForeColor = Color.Black;
            this.lblTimeCounter.Location = new Point(0x74, 0x3d);
            this.lblTimeCounter.Name = "lblTimeCounter";
            this.lblTimeCounter.Size = new Size(500, 0x10);
            this.lblTimeCounter.TabIndex = 9;
            this.lblTimeCounter.Text = "lblTimeCounter";
            this.lblTimeCounter.TextAlign = ContentAlignment.MiddleCenter;
            base.AcceptButton = this.OK;
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Orange;
            base.CancelButton = this.OK;
            base.ClientSize = new Size(0x2dc, 0x1a0);
            base.Controls.Add(this.lblTimeCounter);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.btnFSK3);
            base.Controls.Add(this.btnFSK2);
            base.Controls.Add(this.btnFSK1);
            base.Controls.Add(this.btnFSK0);
            base.Controls.Add(this.lblActuality);
            base.Controls.Add(this.header);
            base.Controls.Add(this.chapterTable);
            base.Controls.Add(this.OK);
            base.Icon = (Icon) manager.GetObject("$this.Icon");
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "Details";
            base.SizeGripStyle = SizeGripStyle.Hide;
            base.StartPosition = FormStartPosition.Manual;
            this.Text = "Lernstatus Detailanzeige";
            base.TopMost = true;
            base.Deactivate += new EventHandler(this.StatsDetails_Leave);
            base.Load += new EventHandler(this.StatsDetails_Load);
            base.Leave += new EventHandler(this.StatsDetails_Leave);
            this.chapterTable.ResumeLayout(false);
            this.chapterTable.PerformLayout();
            ((ISupportInitialize) this.bar1).EndInit();
            ((ISupportInitialize) this.bar2).EndInit();
            ((ISupportInitialize) this.bar3).EndInit();
            ((ISupportInitialize) this.bar4).EndInit();
            ((ISupportInitialize) this.bar5).EndInit();
            ((ISupportInitialize) this.bar6).EndInit();
            ((ISupportInitialize) this.bar7).EndInit();
            ((ISupportInitialize) this.bar8).EndInit();
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Closing on deactivation or focus loss makes the form behave like a popup.
        /// </summary>
        private void StatsDetails_Leave(object sender, EventArgs e)
        {
            base.Close();
        }

        private void StatsDetails_Load(object sender, EventArgs e)
        {
            // FSK must have at least three entries, since FSK[2] is read without a check. FSK[3]
            // is used only when present, and otherwise its button is hidden.
            this.Text = "Lernstatus anzeigen:   " + this.AC.Benutzer + " / Code " + this.AC.splitActivationCode();
            if (this.AC.FSK[2].ToUpper() == "MOFA")
            {
                this.btnFSK2.Text = "Mofa";
            }
            else
            {
                // One-letter classes get "-Zusatz" and longer ones "-Zus.". Both keep the "-ZUS"
                // that parse_fs_index filters on.
                this.btnFSK2.Text = (this.AC.FSK[2].Length == 1) ? this.AC.FSK[2] + "-Zusatz" : this.AC.FSK[2] + "-Zus.";
            }
            if (this.AC.FSK.Length > 3)
            {
                if (this.AC.FSK[3].ToUpper() == "MOFA")
                {
                    this.btnFSK3.Text = "Mofa";
                }
                else
                {
                    this.btnFSK3.Text = (this.AC.FSK[3].Length == 1) ? this.AC.FSK[3] + "-Zusatz" : this.AC.FSK[3] + "-Zus.";
                }
            }
            else
            {
                this.btnFSK3.Visible = false;
            }
            // Starts on the "Gesamt" view, with no part or class filter.
            this.FSKSelection = this.btnFSK0.Text;
            string rsp = "";
            this.fs_index = "";
            // The response is kept only if longer than 1000 characters, and its first line is
            // dropped. A shorter reply leaves fs_index empty, so redraw shows the no-data header.
            App.makeWebRequest("fetch_stats_details3.php?CODE=" + this.AC.Code, out rsp);
            if (rsp.Length > 1000)
            {
                this.fs_index = rsp.Substring(rsp.IndexOf('\n') + 1);
            }
            this.redraw();
        }

        /// <summary>
        /// Cuts off an earlier "  (n)" suffix before adding the new count, so repeated redraws
        /// don't stack counts: "1. Gefahrenlehre  (12)" becomes "1. Gefahrenlehre  (7)".
        /// </summary>
        private void updateLabel(Label l, int x)
        {
            string text = l.Text;
            int index = text.IndexOf("  (");
            if (index >= 0)
            {
                text = text.Substring(0, index);
            }
            l.Text = $"{text}  ({x})";
        }
    }
}
