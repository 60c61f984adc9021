using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

namespace TelroLor {
  public class App {
    /// <summary>
    /// SpecialFolderOption.Create makes the common application data folder exist before the
    /// subfolder name is appended.
    /// </summary>
    public readonly static string DATA_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.Create),"VALBETIA CodeManager");
    public readonly static string DB_PATH = Path.Combine(DATA_PATH, "DB");

    private readonly static string LoginFile = Path.Combine(DATA_PATH, Application.ProductName + ".dat");
    /// <summary>
    /// A random number drawn once per process and sent as the lock owner, so the server can tell
    /// this instance's locks from another's.
    /// </summary>
    private readonly static string MyRandomID = new Random().Next().ToString();

    /// <summary>
    /// Written by makeWebRequest on every return path; stays Unused until the first request.
    /// </summary>
    internal static HttpStatusCode LastHttpStatusCode = HttpStatusCode.Unused;

    private readonly static string ALTARIX_HOME = Main.ALTARIX_HOME;
    private readonly static string PHP = Main.PHP;

    public static bool Start() {
      if (!Directory.Exists(DATA_PATH)) Directory.CreateDirectory(DATA_PATH);
      if (!Directory.Exists(DATA_PATH)) Directory.CreateDirectory(DB_PATH);

      // Start returns true at once, before the download finishes, so callers cannot rely on the
      // databases being present yet.
      Task.Factory.StartNew(() => {
        updateDatabases();
      });  // This means the update process is run in the background and does not block further execution
      return true;
    }

    public static void Stop() {
    }

    /// <summary>
    /// Returns 0 when the server answers exactly "OK", the number after "LOCKED:" when it answers
    /// e.g. "LOCKED:42" (giving 42), and -1 for any other reply, non-OK status or unparsable
    /// number.
    /// </summary>
    public static int tryLockServerRsc(string rsc, int secs) {
      string contents;
      HttpStatusCode result = App.makeWebRequest(String.Format("lock_resource.php?owner={0}&rsc={1}&secs={2}", MyRandomID, Uri.EscapeDataString(rsc ?? ""), secs),out contents);
      if (result == HttpStatusCode.OK) {
        if (contents == "OK") return 0;
        int tag = -1;
        if (contents.StartsWith("LOCKED:") && int.TryParse(contents.Substring(7),out tag)) return tag;
      }
      return -1;
    }

    public static System.Windows.Forms.DialogResult showErrMessage(string errMsg, string errCaption) {
      return MessageBox.Show(errMsg,errCaption, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
    }

    public static System.Windows.Forms.DialogResult showInfoMessage(string msg, string errCaption) {
      return MessageBox.Show(msg, errCaption, MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
    }

    public static bool isINConnected(bool showUI) {
      return isINConnected(showUI, 5000);
    }
    /// <summary>
    /// Network availability is checked first so no request is attempted offline; any exception
    /// during the GET of ALTARIX_HOME, including a timeout after the given milliseconds (5000 in
    /// the overload), counts as not connected.
    /// </summary>
    public static bool isINConnected(bool showUI, int timeout) {
      bool connected = false;
      if (NetworkInterface.GetIsNetworkAvailable()) {
        try {
          WebRequest request = WebRequest.Create(ALTARIX_HOME);
          request.Timeout = timeout;
          WebResponse response = request.GetResponse();
          connected = ((HttpWebResponse)response).StatusCode == HttpStatusCode.OK;
          response.Close();
        } catch (Exception ) {
          connected = false;
        }
      }
      if (!connected && showUI) showErrMessage("Es besteht keine Internetverbindung oder der Server ist nicht erreichbar.\nBitte stellen Sie eine Verbindung her und versuchen Sie es erneut.", "Valbetia-CodeManager: Internet-Verbindungsfehler");
      return connected;
    }

    /// <summary>
    /// Relative URLs get the PHP prefix; on any failure responseText stays empty, so callers see an
    /// empty string rather than an error body.
    /// </summary>
    public static HttpStatusCode makeWebRequest(string url, out string responseText) {
      responseText = "";
      if (!url.StartsWith(PHP)) url = PHP+url;
      WebRequest req;
      try {
        req = WebRequest.Create(url);
        req.Timeout = 10000; // 10 sec should be fine for all
      } catch {
        // An URL that WebRequest.Create rejects is reported as BadRequest without contacting the
        // server.
        return LastHttpStatusCode = HttpStatusCode.BadRequest;
      }
      // A fixed credential string is Base64-encoded into an HTTP Basic Authorization header sent
      // with every request.
      string authToken = Convert.ToBase64String(Encoding.ASCII.GetBytes("USER:PASSWORD"));
      req.Headers.Add("Authorization", "Basic "+authToken);
      try {
        WebResponse response = req.GetResponse();
        // Grab the response
        Stream dataStream = response.GetResponseStream();
        StreamReader reader = new StreamReader(dataStream, Encoding.UTF8);
        responseText = reader.ReadToEnd();
        reader.Close();
        response.Close();
        dataStream.Close();
        return LastHttpStatusCode = ((HttpWebResponse)response).StatusCode;
      } catch (WebException we) {
        // In case of an error status code the WebException is thrown and the actual (error) response has to be taken from it
        if (we.Status == WebExceptionStatus.ProtocolError)
          using (we.Response)
            return LastHttpStatusCode = ((HttpWebResponse)we.Response).StatusCode;
        // Every non-protocol WebException, such as DNS or connection failures, is reported as
        // RequestTimeout, not only real timeouts.
        return LastHttpStatusCode = HttpStatusCode.RequestTimeout;
      }
    }

    public static void storeLoginData(string loginStr) {
      // Basic anti-copy protection ;-)
      byte[] bytes = System.Text.Encoding.Default.GetBytes(loginStr);
      // The XOR key starts at the byte count and grows by 23 per byte, wrapping modulo 256: for 3
      // bytes the keys are 3, 26 and 49; loadLoginData repeats the same sequence because XOR
      // undoes itself and the length is unchanged.
      byte add = (byte)(bytes.Length);
      for (int i = 0; i<bytes.Length; i++) {
        bytes[i] ^= add;
        add += 23; // Basis anti-copy techniqe;-)
      }
      File.WriteAllBytes(LoginFile, bytes);
    }

    public static string loadLoginData() {
      if (!File.Exists(LoginFile)) return "";
      byte[] bytes = File.ReadAllBytes(LoginFile);
      byte deduct = (byte)(bytes.Length);
      for (int i = 0; i < bytes.Length; i++) {
        bytes[i] ^= deduct;
        deduct += 23; // Basis anti-copy techniqe;-)
      }
      // Encoding.Default must match storeLoginData, otherwise non-ASCII characters do not
      // round-trip.
      return System.Text.Encoding.Default.GetString(bytes);
    }

    public static void clearLoginData() {
      if (File.Exists(LoginFile)) File.Delete(LoginFile);
    }

    public static void updateDatabases() {
      string pd = Directory.GetCurrentDirectory();
      if (!Directory.Exists(DB_PATH)) Directory.CreateDirectory(DB_PATH);
      // The working directory is switched so the relative names fn, fn2 and "." below all resolve
      // inside DB_PATH; the previous one is restored at the end.
      Directory.SetCurrentDirectory(DB_PATH);

      // delete any leftover ZIP files
      foreach(string f in Directory.EnumerateFiles(DB_PATH, "*.zip")) {
        // A leftover DB_x.zip from an interrupted run would match the fn + "*" test below and
        // block a fresh download, so zips are cleared first.
        File.Delete(f);
      }
      string resp = "";
      makeWebRequest("getSqlite.php",out resp);
      if (!string.IsNullOrEmpty(resp)) {
        string[] dbNames = resp.Trim().Split('\n');
        if (dbNames.Length != 0) {
          foreach (string name in dbNames) {
            // For a listed name like "sub/DB_main.zip", fn2 is "DB_main.zip" and fn is "DB_main";
            // the download URL keeps the full listed path.
            string fn2 = Path.GetFileName(name);
            string fn = Path.GetFileNameWithoutExtension(name);
            // Only "DB_" files that don't exist locally are downloaded
            if (!fn.StartsWith("DB_")) continue;
            // Any local file whose name starts with the stem, including an extracted database or a
            // versioned copy, counts as present.
            if (Directory.EnumerateFiles(".", fn + "*").Any()) continue; // relevant file exists locally

            // Download
            try {
              using (WebClient client = new WebClient()) {
                client.DownloadFile(string.Format("{0}/{1}",ALTARIX_HOME,name), fn2);
              }
            } catch (Exception ) {
              // A failed download skips just this database; the rest of the list is still
              // processed.
              continue;
            }

            // Backup existing files
            if (File.Exists(fn)) {
              File.Move(fn, fn + "_" + ValbetiaSQLITE.getDatabaseVersion(fn));
            }

            // Unzip
            if (fn2.ToLower().EndsWith(".zip")) {
              try {
                extractZipToDirectory(fn2, ".");
                File.Delete(fn2);
              } catch (Exception ) {
                continue;
              }
            }
          }
        }
      }
      Directory.SetCurrentDirectory(pd);
    }

    private static void extractZipToDirectory(string zipPath, string destDir) {
      string baseDir = Path.GetFullPath(destDir);
      // The trailing separator keeps the prefix test from accepting a sibling folder such as "DBX"
      // when the base is "DB".
      if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) baseDir += Path.DirectorySeparatorChar;
      using (ZipArchive archive = ZipFile.OpenRead(zipPath)) {
        foreach (ZipArchiveEntry entry in archive.Entries) {
          string target = Path.GetFullPath(Path.Combine(baseDir, entry.FullName));
          if (!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            throw new IOException("Archive entry lies outside the target directory: " + entry.FullName);
          // Entries with an empty Name are directory entries and only create folders.
          if (entry.Name.Length == 0) {
            Directory.CreateDirectory(target);
            continue;
          }
          Directory.CreateDirectory(Path.GetDirectoryName(target));
          // Overwrite is false, so an existing target makes this throw; updateDatabases then
          // leaves the zip for the next run's cleanup.
          entry.ExtractToFile(target, false);
        }
      }
    }

    public static Bitmap createBarChart(float width, float height, int[] details) {
      double red=0, yellow=0, green=0, darkGreen=0, total=0;
      if (details != null) {
        red = details[Details.iRED];
        yellow = details[Details.iYELLOW];
        green = details[Details.iGREEN];
        darkGreen = details[Details.iDARKGREEN];
        total = details[Details.iTOTAL];
      }

      Bitmap bmp = new Bitmap((int)width, (int)height);
      Graphics G = Graphics.FromImage(bmp);
      Rectangle r = new Rectangle(0,0,(int)width,(int)height);
      Pen p = new Pen(Color.Gray, 2);

      G.DrawRectangle(p, r);
      r.Inflate(-2, -2);
      // Inflate(-2,-2) shrinks each side by 2, so a 104-pixel bitmap leaves 100 pixels starting at
      // x=2.
      double totalWidth = r.Width;
      // Positions accumulate as doubles so rounding errors do not add up across segments: with
      // total 10, darkGreen 3 and green 5, dark green fills 30 pixels from x=2 and green 50 pixels
      // from x=32.
      double rw, x = r.X;


      // Segments are drawn left to right as dark green, green, yellow, red; zero counts draw
      // nothing.
      if (darkGreen>0) {
        rw = totalWidth * darkGreen / total;
        r.Width = (int)Math.Round(rw,0); r.X = (int)Math.Round(x,0);
        G.FillRectangle(new SolidBrush(Color.FromArgb(0,128,10)),r);
        x += rw;
      }
      if (green>0) {
        rw = totalWidth * green / total;
        r.Width = (int)Math.Round(rw,0); r.X = (int)Math.Round(x,0);
        G.FillRectangle(new SolidBrush(Color.FromArgb(0,255,10)), r);
        x += rw;
      }
      if (yellow>0) {
        rw = totalWidth * yellow / total;
        r.Width = (int)Math.Round(rw,0); r.X = (int)Math.Round(x,0);
        G.FillRectangle(new SolidBrush(Color.FromArgb(255,220,0)),r);
        x += rw;
      }
      if (red>0) {
        rw = totalWidth * red / total;
        r.Width = (int)Math.Round(rw,0); r.X = (int)Math.Round(x,0);
        G.FillRectangle(new SolidBrush(Color.FromArgb(230,0,0)),r);
      }
      return bmp;
    }
  }
}
