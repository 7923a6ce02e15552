using System;
using System.IO;

namespace RENBERA.Shared.Helpers;

public static class FileHelper
{
    /// <summary>Vrati fileName, pokud neexistuje, jinak volnou variantu "jmeno (n).ext" ve stejne slozce.</summary>
    public static string FindNotExist_FileName(string fileName)
    {
        string dir = Path.GetDirectoryName(fileName) ?? "";
        string name = Path.GetFileNameWithoutExtension(fileName);
        string ext = Path.GetExtension(fileName);

        string result = fileName;
        for (int i = 1; File.Exists(result) || Directory.Exists(result); i++)
            result = Path.Combine(dir, $"{name} ({i}){ext}");

        return result;
    }

    public static void DeleteFile_NoExeption(string fileName)
    {
        try
        {
            if (!string.IsNullOrEmpty(fileName))
                File.Delete(fileName);
        }
        catch
        {
        }
    }

    /// <summary>Existujici docasna slozka (%TEMP%\subFolder).</summary>
    public static string GetTempFolder(string subFolder = "")
    {
        string path = Path.Combine(Path.GetTempPath(), subFolder);
        Directory.CreateDirectory(path);
        return path;
    }

    public static void CheckIsFullPath(string path)
    {
        if (!Path.IsPathFullyQualified(path))
            throw new ArgumentException($"Cesta '{path}' neni uplna.", nameof(path));
    }

    public static long Get_Filesize_NoExp(string fileName)
    {
        try
        {
            return new FileInfo(fileName).Length;
        }
        catch
        {
            return -1;
        }
    }

    public static string GetAssemblyPath() => AppContext.BaseDirectory;

    /// <summary>Zkopiruje soubor do %TEMP%\appFolderName pod volnym jmenem a vrati novou cestu.</summary>
    public static string CreateCopyFileToSystemTemp(string sourceFile, string appFolderName = "PDFSignerPlus")
    {
        string dest = FindNotExist_FileName(Path.Combine(GetTempFolder(appFolderName), Path.GetFileName(sourceFile)));
        File.Copy(sourceFile, dest);
        return dest;
    }

    /// <summary>Cesta vuci slozce aplikace; relativni cesty jsou psane s '\' (Windows), proto se oddelovace normalizuji.</summary>
    public static string Get_FilePath_AssemblyRoot(string relativePath)
    {
        return Path.Combine(GetAssemblyPath(), relativePath.Replace('\\', Path.DirectorySeparatorChar));
    }

    public static FileStream Get_FileReadOnlyStream(string fileName)
    {
        return new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
    }
}
