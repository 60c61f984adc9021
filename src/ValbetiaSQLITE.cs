using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Threading.Tasks;

using System.Text;

namespace TelroLor
{
   public static class ValbetiaSQLITE
   {
      // SQLite Datenbank-Connection der Knowledge-Card-Datenbank
      static SQLiteConnection dbConnection = null;
      const int MAX_BLOB_LEN = 8192;

      // This key is *not* a secure key. A high secure key is not required, as only some meta data
      // are encrypted. The actual content like questions and contents of Info-Cards is not encrypted.

      const int KEYMOD = 25768217;

      public static SQLiteDataReader runSelect(string queryString)
      {
         // SQLite-query erstellen:
         SQLiteCommand queryCommand;
         // Runs on the shared connection, so open must have succeeded first. The caller owns the
         // returned reader.
         queryCommand = new SQLiteCommand(queryString, dbConnection);

         // SQLite-query ausführen:
         SQLiteDataReader queryCommandReader = queryCommand.ExecuteReader();
         return queryCommandReader;
      }

      const int KEYSHIFT = 0x3B;
      static long DBOpenSyncTicks = 0L;
      const long MAX_DBOPEN_DELAY = 5000000L; // 500ms = 500*1000*10

      public static bool open(string dbPath)
      {
         long now = System.DateTime.Now.Ticks;
         while(now < DBOpenSyncTicks)
            {
            Task.Delay(5);
            now += 5L;
            }

         // Marks the next 500 ms (5,000,000 ticks of 100 ns) as the window a further open waits
         // through. close resets this value to 0.
         DBOpenSyncTicks = now + MAX_DBOPEN_DELAY;

         try
            {
            dbConnection = new SQLiteConnection(string.Format("Data Source={0};Version=3;", dbPath));
            dbConnection.Open();
            }
         catch (System.Exception )
            {
            // Any failure to build or open the connection is reported as false rather than thrown.
            return false;
            }
         return true;
      }

      public static void close()
      {
         if(dbConnection != null)
            {
            try
               {
               dbConnection.Close();
               dbConnection.Dispose();
               dbConnection = null;
               DBOpenSyncTicks = 0;
               }
            catch (System.Exception)
               {
               }
            }
      }

      public static int createSeedKey(string ID, string language,int variant)
      {
         // Variant -1 is encoded as "0", so it yields the same key as variant 0.
         string Lv = variant == -1 ? "0" : variant.ToString("0");

         language_ = language;

         // Upper-casing first lets "ü" become "Ü" and then "U", keeping the key independent of
         // letter case.
         language = language.ToUpper().Replace("Ü", "U");

         byte[] input = Encoding.ASCII.GetBytes(language + Lv + ID);

         int key = 1;
         for (int i = 0; i < input.Length; i++)
            {
            // Multiplies the key by each byte, modulo KEYMOD, starting from 1. For example, the
            // single byte 'A' (65) gives 65.
            key = (key * input[i]) % KEYMOD;
            }

         return key;
      }

      public static string getEncryptedString(SQLiteDataReader r, string field,int seedKey)
      {
         int ord = r.GetOrdinal(field);
         long getCount = -1;

         // At most MAX_BLOB_LEN bytes of the column are read.
         byte[] blob = new byte[MAX_BLOB_LEN];

         if (!r.IsDBNull(ord))
            getCount = r.GetBytes(ord, 0, blob, 0, MAX_BLOB_LEN);
         else
            return "";

         // make output
         byte key = (byte)((seedKey + (int)getCount) % 256);

         for (ord = 0; ord < getCount; ord++)
            {
            blob[ord] = (byte)(blob[ord] ^ key);
            key = (byte)(key + KEYSHIFT);
            }

         return Encoding.UTF8.GetString(blob, 0, (int)getCount);
      }

      public static string getString(SQLiteDataReader r, string field)
      {
         int ord = r.GetOrdinal(field);
         if (!r.IsDBNull(ord))
            return r.GetString(ord);
         return "";
      }

      public static int getInt(SQLiteDataReader r, string field)
      {
         int ord = r.GetOrdinal(field);
         if (!r.IsDBNull(ord))
            return r.GetInt32(ord);
         // int.MinValue marks a NULL column, so callers must compare against it rather than
         // against 0.
         return int.MinValue;
      }

      public static string getFloatString(SQLiteDataReader r, string field)
      {
         int ord = r.GetOrdinal(field);

         string val = "";
         if (!r.IsDBNull(ord))
            {
            try
               {
               val = Convert.ToString(r.GetFloat(ord));
               }
            catch (System.InvalidCastException)
               {
               // Columns whose values cannot be read as a float are returned as their stored text
               // instead.
               val = r.GetString(ord);
               }
            }
         return val;
      }

      public static string getDatabaseVersion(string dbPath)
      {
         int databaseversion = 0;
         try
            {
            ValbetiaSQLITE.open(dbPath);
            DbDataReader r = ValbetiaSQLITE.runSelect("pragma user_version");
            r.Read();
            databaseversion = r.GetInt16(0);
            }
         catch (System.Exception) { }
         // Runs whether or not the read failed, so the connection is not left open.
         ValbetiaSQLITE.close();
         // Pads with zeros and keeps the last three hex digits. For example, version 26 gives
         // "01A", and a failed read gives "000".
         string sdatabaseversion = "000" + databaseversion.ToString("X");
         return sdatabaseversion.Substring(sdatabaseversion.Length - 3);
      }
      static string language_ = "";
   }
}
