// Stand-in for the AutoUpdater.NET package, which no registry here serves: only the members that
// App.OnStartup uses. Start reads the update feed (<version> and <url> under its root); when it
// names a newer version than the running program's, it asks whether to open the download url.
// A feed that can't be read leaves the program to start as it is.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;

namespace AutoUpdaterDotNET;

public static class AutoUpdater
{
    public static bool Synchronous { get; set; }
    public static Size? UpdateFormSize { get; set; }

    public static void Start(string appCast)
    {
        if (Synchronous) Check(appCast);
        else Task.Run(() => Check(appCast));
    }

    static void Check(string appCast)
    {
        Version version;
        string url;
        try
        {
            XElement root = XDocument.Load(appCast).Root;
            version = Version.Parse(root.Element("version").Value);
            url = root.Element("url").Value;
        }
        catch (Exception)
        {
            return;
        }
        Version running = Assembly.GetEntryAssembly()?.GetName().Version;
        if (running != null && version > running
            && MessageBox.Show("È disponibile la versione " + version + ". Scaricarla?", "Aggiornamento", MessageBoxButtons.YesNo) == DialogResult.Yes)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
