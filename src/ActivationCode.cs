/*
 * Holds one activation-code record parsed from a JSON row, and derives from it the card total, a
 * completion percentage, the licence-class list and the code suffix that matches the licence
 * duration. The constructor does all parsing and derivation, so Duration, Completion, FSK and
 * UsedCodeSuffix are fixed once an instance exists. splitActivationCode then formats Code together
 * with that suffix. The static fetch methods send a web request through App.makeWebRequest, check
 * the ROWS count in the reply and build instances from it, returning null when the reply has no
 * usable rows.
 */
using System;
using System.Collections.Generic;
namespace TelroLor
{
   public class ActivationCode
   {
      public string Code;
      public string A30;
      public string A60;
      public string A90;
      public string A370;
      public string KdNr;
      public int Auftragsnummer;
      public DateTime Dat_Erstellung;
      public DateTime Dat_Gueltigkeit;
      public DateTime Dat_Aktivierung;
      public DateTime Dat_Ablauf;
      public DateTime Timestamp;
      public string Benutzer;
      public string FSKlassen;
      public string[] FSK;
      public bool Erweiterung;
      public string Sprache;
      public string MACID;
      public string GENID;
      public bool Sperre;
      public bool Beendet;
      public int AnzahlAntworten;
      public int Lernzeit;
      public int Completion;
      public int Duration;

      // Gespeicherte Ergebnisse:
      // [0]=N , [1]=F , [2]=R1 , [3]=R2, [4]=R3, [5]= Number of cards

      public int[] Details = new int[6];

      // alle Aktivierungscodes auf 12 Zeichen -> darüber hinausgehenden Speicherplatz für
      // Lizenzlaufzeit nutzen

      private const int MAXCODELEN = 12;

      // verwendete Aktivierungscodeerweiterung
      public string UsedCodeSuffix = "";
      public ActivationCode(string JSON_row)
      {
         string sErw = "";

         JSON.grepString(JSON_row, "Code", out Code);
         JSON.grepString(JSON_row, "A30", out A30);
         JSON.grepString(JSON_row, "A60", out A60);
         JSON.grepString(JSON_row, "A90", out A90);
         JSON.grepString(JSON_row, "A370", out A370);

         JSON.grepString(JSON_row, "KdNr", out KdNr);
         JSON.grepInt(JSON_row, "Auftragsnummer", out Auftragsnummer);
         JSON.grepDateTime(JSON_row, "Dat_Erstellung", out Dat_Erstellung);
         JSON.grepDateTime(JSON_row, "Dat_Gueltigkeit", out Dat_Gueltigkeit);
         JSON.grepDateTime(JSON_row, "Dat_Aktivierung", out Dat_Aktivierung);
         JSON.grepDateTime(JSON_row, "Dat_Ablauf", out Dat_Ablauf);
         JSON.grepDateTime(JSON_row, "Timestamp", out Timestamp);
         JSON.grepString(JSON_row, "Benutzer", out Benutzer);
         JSON.grepString(JSON_row, "FSKlassen", out FSKlassen);
         JSON.grepString(JSON_row, "Erweiterung", out sErw);
         // Erweiterung is true for any value starting with "ERW" in any letter case, such as "Erw"
         // or "erweitert".
         Erweiterung = sErw.ToUpper().StartsWith("ERW");
         JSON.grepString(JSON_row, "Sprache", out Sprache);
         JSON.grepString(JSON_row, "MACID", out MACID);
         JSON.grepString(JSON_row, "GENID", out GENID);
         JSON.grepBool(JSON_row, "Sperre", out Sperre);
         JSON.grepBool(JSON_row, "Beendet", out Beendet);
         JSON.grepInt(JSON_row, "counter", out AnzahlAntworten);
         JSON.grepInt(JSON_row, "learning_time", out Lernzeit);

         // Ergebniswerte
         JSON.grepInt(JSON_row, "N", out Details[0]);
         // Each count is stored by position in Details, following the index layout described above
         // the array.
         JSON.grepInt(JSON_row, "F", out Details[1]);
         JSON.grepInt(JSON_row, "R1", out Details[2]);
         JSON.grepInt(JSON_row, "R2", out Details[3]);
         JSON.grepInt(JSON_row, "R3", out Details[4]);
         // Anzahl Karten
         Details[5] = Details[0] + Details[1] + Details[2] + Details[3] + Details[4];

         // Prozentsatz erreichter Abschluß
         Completion = Details[5] > 0 ? ((Details[2] * 33 + Details[3] * 60 + Details[4] * 100 +
            Details[5] / 2) / Details[5]) : 0;

         // Strips the list brackets so that "[B, C]" becomes "B, C" before splitting.
         FSKlassen = FSKlassen.Trim(new char[] { '[', ']' });

         string[] fsk = FSKlassen.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
         // The first two slots are reserved, so "[B, C]" yields FSK = {"gesamt", "Grundstoff",
         // "B", "C"}; an empty list still yields those two entries.
         FSK = new string[2 + fsk.Length];

         // FSCodes mit spaltenwerten vertauschen
         FSK[0] = "gesamt";  // für keine Klasse
         FSK[1] = "Grundstoff"; // leeres Feld immer auf <Grundstoff> setzen
         int dest = 2;

         foreach(string item in fsk)
            FSK[dest++] = item.Trim();

         // Requires a real activation date after MINDATE and an expiry date later than it.
         // Otherwise Duration stays 0 and no suffix is chosen.
         if (Dat_Aktivierung > MINDATE && Dat_Ablauf > Dat_Aktivierung)
            {
            Duration = (Dat_Ablauf - Dat_Aktivierung).Days;
            // Check if any default extension fits
            if (Code.Length < MAXCODELEN)
               {
               // Thresholds sit just below 30, 60, 90 and 370 days. For example, 95 days picks A90
               // and 28 days picks nothing. This only applies to codes shorter than MAXCODELEN.
               if(Duration >= 359)
                  UsedCodeSuffix = A370;
               else if(Duration >= 89)
                  UsedCodeSuffix = A90;
               else if(Duration >= 59)
                  UsedCodeSuffix = A60;
               else if(Duration >= 29)
                  UsedCodeSuffix = A30;
               }
            }
      }

      /// <summary>
      /// Groups the code in blocks of four and appends UsedCodeSuffix. For example, "ABCDEFGHIJ"
      /// with suffix "XY" becomes "ABCD-EFGH-IJXY".
      /// </summary>
      public string splitActivationCode()
      {
         string splitCode = "";

         if (Code.Length > 4)
            splitCode += Code.Substring(0, 4) + "-";
         if (Code.Length > 8)
            splitCode += Code.Substring(4, 4) + "-" + Code.Substring(8, Code.Length - 8);
         splitCode += UsedCodeSuffix;

         return splitCode;
      }
      public static List<ActivationCode> fetchAllCodes(string kdnr, int filter)
      {
         string result;

         App.makeWebRequest(string.Format("fetch_codes2.php?kdnr={0}&filter={1}", kdnr, filter), out result);

         int length = 0;

         // Returns null when ROWS is missing or zero, so callers must check for null before using
         // the list.
         if (!JSON.grepInt(result, "ROWS", out length) || (length == 0))
            return null;

         List<string> rows = JSON.splitRows(result);
         if ((rows == null) || (rows.Count == 0))
            return null;

         List<ActivationCode> list = new List<ActivationCode>();
         // Each row becomes its own ActivationCode, so the list keeps the order of the reply.
         foreach (string row in rows)
            list.Add(new ActivationCode(row));

         return list;
      }
      public static ActivationCode fetchSingleCode(string code)
      {
         string result;

         App.makeWebRequest("fetch_codes.php?code=" + code, out result);

         int length = 0;

         // Only a reply with exactly one row is accepted, and the whole reply is passed to the
         // constructor rather than a split row.
         if (JSON.grepInt(result, "ROWS", out length) && (length == 1))
            return new ActivationCode(result);

         return null;
      }
      // Minimum valid date for a code
      static readonly DateTime MINDATE = new DateTime(2000, 1, 1);
   }
}
