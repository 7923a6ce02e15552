/*
 * Holds a shared Default instance whose InstallDateUTC starts at DateTime's default value.
 */
using System;

namespace RENBERA.PDFSignerPlus.Classes;

public class Register_AppData {

    public static readonly Register_AppData Default = new Register_AppData();
    public DateTime InstallDateUTC = new DateTime();

    public Register_AppData() {
        
    }
}
