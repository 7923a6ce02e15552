/*
 * Sorts the raw argument array into one of three modes by its second element: "sign" runs
 * named-option parsing into ArgsOptions, "archService" only raises a flag, and anything else makes
 * every argument after the first a plain file list. Results stay in public fields for the caller
 * to read after Parse returns, and none are reset between calls. Help text is built by a callback
 * that the option parser fires for -h or --Help.
 */
using Fclp;
using Fclp.Internals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace RENBERA.PDFSignerPlus.Classes;

internal class ArgumentsParser
{
    public ArgsOptions Options;
    public string[] Errors;
    public bool ShowHelp;
    public string HelpText;
    public bool IsPureListFiles;
    public string[] PureListFiles;
    public bool IsArchService; 
    /// <summary>
    /// True only after the sign branch hit parser errors, which are stored as a single-element
    /// array.
    /// </summary>
    public bool HasParseFail
    {
        get
        {
            return this.Errors != null && this.Errors.Length > 0;
        }
    }

    public void Parse(string[] args)
    {
        // With no second element nothing is set, so Options stays null and every flag stays false.
        if(args.Length <= 1) {
            return;
        }

        
        if(args[1] == "sign") {
            var argsList = new List<string>(args);
            argsList.RemoveAt(1);
            this.ParseSignArgs(argsList.ToArray());
            return;
        }

        if (args[1] == "archService") {
            IsArchService = true;
            return;
        }

        this.IsPureListFiles = true;
        // Example: {x, a.pdf, b.pdf} yields PureListFiles {a.pdf, b.pdf}; element 0 is never
        // treated as a file.
        var filesNames = new string[args.Length-1];
        Array.Copy(args, 1, filesNames, 0, filesNames.Length);
        this.PureListFiles = filesNames;
    }

    private void ParseSignArgs(string[] args)
    {
        ArgsOptions argOptions = new ArgsOptions();
        var p = new FluentCommandLineParser<ArgsOptions>();
        p.Setup(arg => arg.FileName).As('f', "fileName").WithDescription("Filename for sign").Required();
        p.Setup(arg => arg.CertFingerprint).As("CertFingerPrint").WithDescription("Cert fingerprint(hex) from windows store");
        p.Setup(arg => arg.CertFile).As('c', "CertFileName").WithDescription("File certificate for sign");
        p.Setup(arg => arg.CertFilePass).As("CertFileNamePass").WithDescription("File certificate if necessary");
        p.Setup(arg => arg.LicencePass).As('l', "licence").WithDescription("Licence pass");
        p.Setup(arg => arg.ProfileName).As('p', "ProfileName").WithDescription("Profile for sign");

        // The callback is given the parser's option list at setup time but enumerates it only when
        // help fires, so every option set up above is listed.
        p.SetupHelp([ "h", "Help" ]).Callback(this.GetHelp(p.Options));

        ICommandLineParserResult result = p.Parse(args);
        if (result.HelpCalled) {
            this.ShowHelp = true;
            return;
        }

        if (result.HasErrors) {
            this.Errors = [result.ErrorText ];
            return;
        }

        this.Options = p.Object;
    }

    public Action<string> GetHelp(IEnumerable<ICommandLineOption> options)
    {
        return (string x) => 
        {
            var sb = new StringBuilder();
            foreach (var o in options)
            {
                // The licence option is left out of the help listing.
                if (o.ShortName == "l")
                {
                    continue;
                }

                string shortArg = o.HasShortName ? "-" + o.ShortName : string.Empty;
                // Columns: five-space indent, short switch, long name padded to 25, then a 10-wide
                // Required field, e.g. "     -f | --fileName ... Required  :  Filename for sign".
                sb.Append("".PadRight(5) + shortArg.PadRight(2) + " | --" + o.LongName.PadRight(25) + " ");

                string requiredShortArg = string.Empty;
                if (o.IsRequired)
                {
                    requiredShortArg = "Required  ";
                }

                sb.Append(requiredShortArg.PadRight(10));
                sb.Append(":  " + o.Description);
                sb.AppendLine();
            }
            sb.Append("".PadRight(5) + "-h     " + "".PadRight(25) + " ");
            sb.Append(string.Empty.PadRight(10));
            sb.Append(":  Help");
            sb.AppendLine();
            
            this.HelpText = sb.ToString();

        };
    }

}
