/*
 * Runs the program's jobs end to end against the server configured for the tests: the start-up
 * database update, the main window, the details dialog, the connection check, server resource
 * locks and the SQLite reader. The tests share the data folders, the stored login data and App's
 * static state, so parallel runs are switched off. RuleTests also uses Find to reach controls by
 * name.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using TelroLor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelroLor.Tests
{
   /// <summary>
   /// One test a job of the program, against the stand-in server that the test command starts
   /// (tests/App.config points ALTARIX_HOME at it).
   /// </summary>
   public class JobTests
   {
      static readonly string FragenDb = Path.Combine(App.DB_PATH, "DB_Fragen");

      /// <summary>
      /// Nested controls are searched too; a missing name throws IndexOutOfRangeException and a
      /// control of another type throws InvalidCastException.
      /// </summary>
      internal static T Find<T>(Control form, string name) where T : Control
      {
         return (T)form.Controls.Find(name, true)[0];
      }

      static void deleteDatabases()
      {
         if (Directory.Exists(App.DB_PATH))
            foreach (string f in Directory.GetFiles(App.DB_PATH))
               File.Delete(f);
      }

      [Fact]
      public void Start_creates_the_data_folder_and_updates_the_databases_in_the_background()
      {
         deleteDatabases();
         Assert.True(App.Start());
         Assert.True(Directory.Exists(App.DATA_PATH));
         // The database is written in the background, so the test polls for the file for up to 10
         // seconds instead of checking once.
         Assert.True(SpinWait.SpinUntil(() => File.Exists(FragenDb), 10000));
         Thread.Sleep(500); // the update restores the working directory last
      }

      [Fact]
      public void Main_window_logs_in_lists_and_filters_codes_and_remembers_the_customer_until_logout()
      {
         // Clearing first keeps Main_Load from loading a customer left over from an earlier run.
         App.clearLoginData();
         using (Main main = new Main())
         {
            main.Show();
            Find<TextBox>(main, "txtKdNr").Text = "10001";
            // PerformClick runs loadCodes synchronously, so the four rows are already there when
            // the next line checks.
            Find<Button>(main, "btnLogin").PerformClick();
            Assert.Equal(4, Find<ListView>(main, "lvCodes").Items.Count);
         }
         // The login data live in exactly one .dat file; Single throws if there are none or
         // several, and the customer number must not appear in that file as plain text.
         Assert.DoesNotContain("10001", File.ReadAllText(Directory.GetFiles(App.DATA_PATH, "*.dat").Single()));

         using (Main main = new Main())
         {
            main.Show(); // a new start fills in the number and loads the list
            ListView list = Find<ListView>(main, "lvCodes");
            Assert.Equal(new[] { "R4T8-W2ZC-7KM1", "H3N6-Q1VD-8PM3", "G5J9-L2MX-4TJ1", "P2S7-U4YE-9A" },
               list.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(new[] { "H3N6-Q1VD-8PM3", "Lena Müller", "Mofa,A", "01.10.2026", "30.12.2026", "29 %" },
               list.Items[1].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            // Missing dates give empty cells through dateText, and the escaped quotes in the name
            // arrive as plain quote characters.
            Assert.Equal(new[] { "P2S7-U4YE-9A", "Sara \"Sasa\" Yilmaz", "B", "", "", "0 %" },
               list.Items[3].SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text));
            // Tag holds the bare code: "H3N6Q1VD8P" is shown as "H3N6-Q1VD-8PM3", grouped by four
            // with the suffix M3 added.
            Assert.Equal("H3N6Q1VD8P", ((ActivationCode)list.Items[1].Tag).Code);

            // Setting SelectedIndex raises SelectedIndexChanged, which reloads the same ListView,
            // so list still refers to the shown rows.
            Find<ComboBox>(main, "cbFilter").SelectedIndex = 1; // only active codes
            Assert.DoesNotContain("G5J9-L2MX-4TJ1", list.Items.Cast<ListViewItem>().Select(i => i.Text));
            Assert.Equal(3, list.Items.Count);

            Find<Button>(main, "btnLogout").PerformClick();
            Assert.Empty(list.Items);
            Assert.Equal("", Find<TextBox>(main, "txtKdNr").Text);
         }
         Assert.Equal("", App.loadLoginData());
      }

      [Fact]
      public void FetchSingleCode_finds_a_code_by_its_text()
      {
         // The code is looked up by its bare ten characters; the grouped form adds the suffix M2,
         // and FSK starts with "gesamt" and "Grundstoff" before the classes.
         ActivationCode code = ActivationCode.fetchSingleCode("F8K3N5RB2W");
         Assert.Equal("Paul Wagner", code.Benutzer);
         Assert.Equal("F8K3-N5RB-2WM2", code.splitActivationCode());
         Assert.Equal(new[] { "gesamt", "Grundstoff", "A", "A1" }, code.FSK);
      }

      [Fact]
      public void Details_shows_bars_and_counts_per_chapter_for_each_part()
      {
         using (Details details = new Details(ActivationCode.fetchSingleCode("H3N6Q1VD8P")))
         {
            details.Show();
            Label header = Find<Label>(details, "header");
            Assert.Equal("FS-Klassen Mofa,A - 64 Fragen", header.Text);
            // Each row has six counts, and the last is the sum of the other five: 2+1+2+0+3 = 8
            // and 1+2+0+3+2 = 8, the "(8)" shown in label l1.
            Assert.Equal(new[] { 2, 1, 2, 0, 3, 8 }, details.index_details[0]);
            Assert.Equal(new[] { 1, 2, 0, 3, 2, 8 }, details.index_details[1]);
            Assert.Equal("1. Gefahrenlehre  (8)", Find<Label>(details, "l1").Text);
            Assert.NotNull(Find<PictureBox>(details, "bar8").Image);
            Assert.EndsWith("Beantwortungen,  Lernzeit: 1 Std., 31 Min.", Find<Label>(details, "lblTimeCounter").Text);
            Assert.StartsWith("Hochgeladen vor ", Find<Label>(details, "lblActuality").Text);

            Button partA = Find<Button>(details, "btnFSK3");
            Assert.Equal("A-Zusatz", partA.Text);
            // Each part button reloads the header and the counts; for this part the time counter
            // label is hidden.
            partA.PerformClick();
            Assert.Equal("A-Zusatzstoff - 16 Fragen", header.Text);
            Assert.Equal(new[] { 1, 0, 0, 0, 1, 2 }, details.index_details[0]);
            Assert.False(Find<Label>(details, "lblTimeCounter").Visible);

            Button mofa = Find<Button>(details, "btnFSK2");
            Assert.Equal("Mofa", mofa.Text);
            mofa.PerformClick();
            Assert.Equal("Mofa-Zusatzstoff - 16 Fragen", header.Text);
            Assert.Equal(new[] { 0, 0, 1, 0, 1, 2 }, details.index_details[0]);

            Find<Button>(details, "btnFSK1").PerformClick();
            // The three parts add up to the whole: 32 + 16 + 16 = 64 questions.
            Assert.Equal("Grundstoff - 32 Fragen", header.Text);
            Assert.Equal("1. Gefahrenlehre  (4)", Find<Label>(details, "l1").Text);
         }
      }

      [Fact]
      public void UpdateDatabases_unzips_a_missing_database_in_place_and_skips_what_is_there()
      {
         deleteDatabases();
         App.updateDatabases();
         Assert.Equal(new[] { "DB_Fragen" }, Directory.GetFiles(App.DB_PATH).Select(Path.GetFileName));

         File.WriteAllText(FragenDb, ""); // a second run leaves the existing file alone
         App.updateDatabases();
         // A zero length after the second run shows that the existing file was neither replaced
         // nor refilled.
         Assert.Equal(0, new FileInfo(FragenDb).Length);
      }

      [Fact]
      public void IsINConnected_reaches_the_server_and_gives_up_on_a_silent_one_after_the_timeout()
      {
         Assert.True(App.isINConnected(false));

         // Swaps App's non-public static ALTARIX_HOME by reflection; the finally block sets it
         // back to Main.ALTARIX_HOME so later tests reach the configured server.
         FieldInfo home = typeof(App).GetField("ALTARIX_HOME", BindingFlags.NonPublic | BindingFlags.Static);
         TcpListener silent = new TcpListener(IPAddress.Loopback, 0); // accepts, never answers
         silent.Start();
         try
         {
            home.SetValue(null, "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
            Stopwatch watch = Stopwatch.StartNew();
            // With 1000 passed as the second argument, the call must return false, and well within
            // 10 seconds.
            Assert.False(App.isINConnected(false, 1000));
            Assert.InRange(watch.ElapsedMilliseconds, 0, 10000);
         }
         finally
         {
            home.SetValue(null, Main.ALTARIX_HOME);
            silent.Stop();
         }
      }

      [Fact]
      public void TryLockServerRsc_takes_a_free_resource_and_reports_one_held_by_another_owner()
      {
         // A fresh GUID in the name keeps locks from earlier runs out of the way; a result of 0
         // means the lock was taken.
         string rsc = "Kunde " + Guid.NewGuid();
         Assert.Equal(0, App.tryLockServerRsc(rsc, 30));
         Assert.Equal(0, App.tryLockServerRsc(rsc, 30)); // our own lock is renewed

         string held = "Kunde " + Guid.NewGuid();
         // Another owner locks the resource for 60 seconds through the server page directly; our
         // attempt then returns the seconds still left, 59 or 60 depending on how much time has
         // passed.
         App.makeWebRequest("lock_resource.php?owner=other&secs=60&rsc=" + Uri.EscapeDataString(held), out string answer);
         Assert.Equal("OK", answer);
         Assert.InRange(App.tryLockServerRsc(held, 30), 59, 60);
      }

      [Fact]
      public void ValbetiaSQLITE_reads_plain_null_float_and_encrypted_fields()
      {
         string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
         int seed = ValbetiaSQLITE.createSeedKey("4711", "Türkisch", -1);
         Assert.Equal(seed, ValbetiaSQLITE.createSeedKey("4711", "TURKISCH", 0));
         byte[] blob = Encoding.UTF8.GetBytes("Vorfahrt achten");
         // Encrypts so that getEncryptedString can read it back: the key starts at (seed + length)
         // mod 256, with a length of 15 here, and grows by 0x3B after each XOR, wrapping within a
         // byte.
         byte key = (byte)((seed + blob.Length) % 256);
         for (int i = 0; i < blob.Length; i++, key += 0x3B)
            blob[i] ^= key;
         using (SQLiteConnection c = new SQLiteConnection("Data Source=" + path))
         {
            c.Open();
            SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE t (s TEXT, n INTEGER, f REAL, ft TEXT, e BLOB); INSERT INTO t VALUES ('Text', NULL, 2.5, '2,5', @e)", c);
            cmd.Parameters.AddWithValue("@e", blob);
            cmd.ExecuteNonQuery();
         }

         Assert.True(ValbetiaSQLITE.open(path));
         SQLiteDataReader r = ValbetiaSQLITE.runSelect("SELECT * FROM t");
         Assert.True(r.Read());
         Assert.Equal("Text", ValbetiaSQLITE.getString(r, "s"));
         Assert.Equal(int.MinValue, ValbetiaSQLITE.getInt(r, "n"));
         // A REAL is formatted in the current culture, while text holding "2,5" comes back
         // unchanged.
         Assert.Equal(2.5.ToString(), ValbetiaSQLITE.getFloatString(r, "f"));
         Assert.Equal("2,5", ValbetiaSQLITE.getFloatString(r, "ft"));
         Assert.Equal("Vorfahrt achten", ValbetiaSQLITE.getEncryptedString(r, "e", seed));
         r.Close();
         ValbetiaSQLITE.close();
         // A path below a database file cannot exist, and a missing database reports the version
         // "000".
         Assert.Equal("000", ValbetiaSQLITE.getDatabaseVersion(Path.Combine(path, "missing")));
      }
   }
}
