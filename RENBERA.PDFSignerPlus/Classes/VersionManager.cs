/*
 * Supplies the application's own version numbers and fetches the latest published version
 * description, reading XML from a local file in debug mode or from a configured URL otherwise,
 * then deserializing it and parsing its version strings. One shared instance is reached through
 * Current, which lazily creates a non-debug manager; Set_DebugMode replaces that instance, so it
 * must run before Current is used for the debug file to be read. VersionNumber parses dotted
 * three-part strings and orders them field by field.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Policy;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

using RENBERA.PDFSignerPlus.Utils;


namespace RENBERA.PDFSignerPlus.Classes;

public class VersionManager
{
    public string DebugFilePath = string.Empty;

    private static VersionManager? _instance;


    private VersionNumber? _currentVersionApp;
    private bool _debugMode;


    public VersionNumber AppVersion {
        get {

            // Created once as 3.2.0 on first read and cached.
            if (_currentVersionApp == null) {
                _currentVersionApp = new VersionNumber(3, 2, 0);
            }

            return _currentVersionApp;
        }
    }

    public VersionNumber AppLastCompatibleVersion {
        get {
            return new VersionNumber(2, 0, 31);
        }
    }

    public VersionManager(bool debugMode = false) {
        _debugMode = debugMode;
    }

    /// <summary>
    /// Any manager handed out by Current earlier keeps its old mode; only later reads of Current
    /// see the new one.
    /// </summary>
    public static void Set_DebugMode(bool debugMode, string debugFilePath) {
        _instance = new VersionManager(debugMode);
        _instance.DebugFilePath = debugFilePath;
    }


    public static VersionManager Current
    {
        get
        {
            if (_instance == null)
            {
                _instance = new VersionManager(debugMode: false);
            }

            return _instance;
        }
    }

    /// <summary>
    /// Unparseable version strings in the XML do not throw; they become VersionNumber.Default.
    /// Read, download or XML errors propagate to the caller.
    /// </summary>
    public async Task<VersionInfo> GetNewVersionInfoAsync()
    {
        string readedVersionXml;
        if (_debugMode) {
            readedVersionXml = await Helper_ReadFromFile(DebugFilePath);
        }
        else {
            readedVersionXml = await Helper_DownloadXML();
        }

        VersionInfoXml versionInfoXml = Deserialize(readedVersionXml);

        return new VersionInfo
        {
            CurrentVersion = VersionNumber.Parse(versionInfoXml.CurrentVersion),
            LastCompatible = VersionNumber.Parse(versionInfoXml.LastCompatibleVersion),
            Date = versionInfoXml.Date,
            Link = versionInfoXml.Link,
            Note = versionInfoXml.Note
        };
    }

    private VersionInfoXml Deserialize(string data)
    {
        var xmlSerializer = new XmlSerializer(typeof(VersionInfoXml));
        using (TextReader reader = new StringReader(data))
        {
            // XmlSerializer maps each public field of VersionInfoXml to the child element of the
            // same name under <Version>; missing elements leave those fields null.
            return (VersionInfoXml)xmlSerializer.Deserialize(reader);
        }



    }

    private async Task<string> Helper_ReadFromFile(string filePath)
    {
        using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
        {
            using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
            {
                return await sr.ReadToEndAsync();
            }
        }
    }

    private async Task<string> Helper_DownloadXML()
    {
        var httpClient = CachedHttpClient.Get();
        string urlForDownloadApp = WPFHelpers.AppConfigHelper.UrlForDownloadUpdate();

        // ResponseHeadersRead returns once headers arrive; the body is read afterwards in either
        // branch.
        HttpResponseMessage response = await httpClient.GetAsync(urlForDownloadApp, HttpCompletionOption.ResponseHeadersRead);
        if (!response.IsSuccessStatusCode){

            // On a failure status the response body is logged for diagnosis and an
            // HttpRequestException naming the URL is thrown.
            var content = await response.Content.ReadAsStringAsync();
            LogGlobal.Get().LogError($"Fail download from \"{urlForDownloadApp}\"  Messge: {content}");
            throw new HttpRequestException($"Fail download from \"{urlForDownloadApp}\"");
        }
        
        return await response.Content.ReadAsStringAsync();
        
    }

    [XmlRoot("Version")]
    public class VersionInfoXml {
        public string CurrentVersion;
        public string LastCompatibleVersion;

        public string Date;
        public string Link;
        public string Note;
    }
}

public class VersionInfo
{
    public VersionNumber CurrentVersion;
    public VersionNumber LastCompatible;
    public string Date;
    public string Link;
    public string Note;
}

public class VersionNumber : IComparable<VersionNumber>
    {
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public int Build { get; private set; }

        public VersionNumber(int major, int minor, int build)
        {
            this.Major = major;
            this.Minor = minor;
            this.Build = build;
        }

        public override string ToString() {
            return $"{Major}.{Minor}.{Build}";
        }

        /// <summary>
        /// Example: " 3.2.0 " trims to 3,2,0; "3.2", "3.x.0", null or empty all yield Default
        /// (-1.-1.-1).
        /// </summary>
        public static VersionNumber Parse(string? vn)
        {
            bool isValid = true;

            vn = vn?.Trim();

            if (string.IsNullOrEmpty(vn))
            {
                return Default;
            }

            var vns = vn.Split('.');
            if (vns.Length != 3)
            {
                return Default;
            }

            if (isValid && Int32.TryParse(vns[0], out int major) &&
                Int32.TryParse(vns[1], out int minor) &&
                Int32.TryParse(vns[2], out int build)
               )
            {
                return new VersionNumber(major, minor, build);
            }
            else
            {
                return Default;
            }
        }

        /// <summary>
        /// Marks unparseable input; it compares lower than any version with non-negative fields.
        /// </summary>
        public static readonly VersionNumber Default = new VersionNumber(-1, -1, -1);

        /// <summary>
        /// Returns the first nonzero field difference, so only its sign is meaningful: 3.2.0
        /// against 2.0.31 gives 1, and 3.2.0 against 3.2.5 gives -5.
        /// </summary>
        public int CompareTo(VersionNumber? other)
        {
            int retval = Major - other.Major;
            if (retval != 0)
            {
                return retval;
            }

            retval = this.Minor - other.Minor;
            if (retval != 0)
            {
                return retval;
            }

            return this.Build - other.Build;
        }
    }
