/*
 * Checks the rules the jobs rely on: activation-code suffixes and grouping, row and JSON parsing,
 * results for unknown data, bar chart colours and a details dialog with no answers. The code
 * helper sets the activation to 1 Jan 2026 08:00 and the expiry a given number of days later. Its
 * distinct suffix values show which duration band was chosen.
 */
using System;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using Xunit;

namespace TelroLor.Tests
{
   /// <summary>
   /// The rules and error paths that the jobs rest on.
   /// </summary>
   public class RuleTests
   {
      static ActivationCode code(string code, int days)
      {
         return new ActivationCode("\"Code\":\"" + code + "\",\"A30\":\"M1\",\"A60\":\"M2\",\"A90\":\"M3\",\"A370\":\"J1\",\"FSKlassen\":\"B\"," +
            "\"Dat_Aktivierung\":\"2026-01-01 08:00:00\",\"Dat_Ablauf\":\"" + new DateTime(2026, 1, 1, 8, 0, 0).AddDays(days).ToString("yyyy-MM-dd HH:mm:ss") + "\"");
      }

      [Fact]
      public void Suffix_follows_the_licence_duration_at_its_thresholds()
      {
         // Tested points: 28 days gives no suffix, 29 gives the A30 value M1, 59 gives M2, 89
         // gives M3 and 359 gives J1.
         Assert.Equal("", code("ABCDEFGHIJ", 28).UsedCodeSuffix);
         Assert.Equal("M1", code("ABCDEFGHIJ", 29).UsedCodeSuffix);
         Assert.Equal("M2", code("ABCDEFGHIJ", 59).UsedCodeSuffix);
         Assert.Equal("M3", code("ABCDEFGHIJ", 89).UsedCodeSuffix);
         Assert.Equal("J1", code("ABCDEFGHIJ", 359).UsedCodeSuffix);
         Assert.Equal(359, code("ABCDEFGHIJ", 359).Duration);
         Assert.Equal("", code("ABCDEFGHIJKL", 365).UsedCodeSuffix); // 12 characters leave no room
         Assert.Equal("", code("ABCDEFGHIJ", -1).UsedCodeSuffix);
      }

      [Fact]
      public void SplitActivationCode_groups_by_four_for_short_and_long_codes()
      {
         Assert.Equal("J1", code("ABCD", 365).splitActivationCode());
         Assert.Equal("ABCD-J1", code("ABCDEFGH", 365).splitActivationCode());
         // Ten characters plus the two-character suffix fill exactly three groups of four.
         Assert.Equal("ABCD-EFGH-IJJ1", code("ABCDEFGHIJ", 365).splitActivationCode());
      }

      [Fact]
      public void Row_parsing_reads_escapes_null_and_missing_keys_classes_and_completion()
      {
         // The code string holds a comma and a brace, the name holds escaped quotes and a \n
         // escape, and the activation date is null.
         ActivationCode ac = new ActivationCode("\"Code\":\"AB,C}D\",\"Benutzer\":\"Sara \\\"Sasa\\\"\\nYilmaz\",\"FSKlassen\":\"[B,A,BE]\"," +
            "\"Dat_Aktivierung\":null,\"Beendet\":\"1\",\"Sperre\":\"ja\",\"N\":\"1\",\"F\":\"0\",\"R1\":\"1\",\"R2\":\"1\",\"R3\":\"1\"");
         Assert.Equal("AB,C}D", ac.Code);
         Assert.Equal("Sara \"Sasa\"\nYilmaz", ac.Benutzer);
         Assert.Equal(new[] { "gesamt", "Grundstoff", "B", "A", "BE" }, ac.FSK);
         Assert.Equal("B,A,BE", ac.FSKlassen);
         // Integer division: (33 + 60 + 100 + 2) / 4 = 195 / 4 = 48.
         Assert.Equal((33 + 60 + 100 + 2) / 4, ac.Completion);
         Assert.Equal(4, ac.Details[5]);
         Assert.True(ac.Beendet);
         Assert.False(ac.Sperre);
         // A null date becomes DateTime.MinValue, a missing MACID becomes an empty string, and
         // without both dates the duration is 0.
         Assert.Equal(DateTime.MinValue, ac.Dat_Aktivierung);
         Assert.Equal("", ac.MACID);
         Assert.Equal(0, ac.Duration);
      }

      [Fact]
      public void SplitRows_keeps_braces_and_commas_inside_strings_and_gives_null_for_no_rows()
      {
         // Braces, brackets and commas inside quoted strings do not split rows, and an escaped
         // quote stays part of the value.
         var rows = JSON.splitRows("{\"ROWS\":2,\"DATA\":[{\"Code\":\"A}{,B\",\"FSKlassen\":\"[B]\"},{\"Code\":\"X\\\"Y\"}]}");
         Assert.Equal(2, rows.Count);
         Assert.Equal("A}{,B", new ActivationCode(rows[0]).Code);
         Assert.Equal("[B]", JSON.grepString(rows[0], "FSKlassen", out string fsk) ? fsk : null);
         Assert.Equal("X\"Y", new ActivationCode(rows[1]).Code);
         // No rows give null rather than an empty list; loadCodes uses that null to report that no
         // codes were found.
         Assert.Null(JSON.splitRows("{\"ROWS\":0,\"DATA\":[]}"));
      }

      [Fact]
      public void Unknown_customer_code_and_page_give_null_and_the_status()
      {
         Assert.Null(ActivationCode.fetchAllCodes("99999", 0));
         Assert.Null(ActivationCode.fetchSingleCode("XXXX"));
         Assert.Equal(HttpStatusCode.NotFound, App.makeWebRequest("nothing.php", out string text));
         Assert.Equal(HttpStatusCode.NotFound, App.LastHttpStatusCode);
         Assert.Equal("", text);
      }

      [Fact]
      public void BarChart_fills_mastered_to_failed_from_the_left_in_proportion()
      {
         // Entry 0 is 0 and entries 1 to 4 are each 1 of the total 4, so each takes a quarter of
         // the 104 pixels; one pixel is sampled in each quarter.
         Bitmap bmp = App.createBarChart(104, 10, new[] { 0, 1, 1, 1, 1, 4 });
         Assert.Equal(Color.FromArgb(0, 128, 10).ToArgb(), bmp.GetPixel(14, 5).ToArgb());
         Assert.Equal(Color.FromArgb(0, 255, 10).ToArgb(), bmp.GetPixel(39, 5).ToArgb());
         Assert.Equal(Color.FromArgb(255, 220, 0).ToArgb(), bmp.GetPixel(64, 5).ToArgb());
         Assert.Equal(Color.FromArgb(230, 0, 0).ToArgb(), bmp.GetPixel(89, 5).ToArgb());

         bmp = App.createBarChart(104, 10, new[] { 3, 1, 0, 0, 0, 4 }); // new cards stay empty
         Assert.Equal(Color.FromArgb(230, 0, 0).ToArgb(), bmp.GetPixel(14, 5).ToArgb());
         // With entries 2 to 4 at 0, the red quarter moves to the left edge, and x = 50 lies
         // beyond it.
         Assert.Equal(0, bmp.GetPixel(50, 5).A);
      }

      [Fact]
      public void Details_without_answer_index_says_that_no_data_exist_yet()
      {
         ActivationCode ac = new ActivationCode("\"Code\":\"NOINDEX\",\"FSKlassen\":\"B\",\"Dat_Ablauf\":\"2099-01-01 00:00:00\"");
         using (Details details = new Details(ac))
         {
            details.Show();
            Assert.Equal("Noch keine Detaildaten vorhanden", JobTests.Find<Label>(details, "header").Text);
            Assert.False(JobTests.Find<Button>(details, "btnFSK0").Visible);
            Assert.False(JobTests.Find<Button>(details, "btnFSK3").Visible);
         }
      }
   }
}
