using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace RENBERA.Shared.Helpers;

/// <summary>Sbira soubory a maze je az po uspesnem kroku / commitu; chyby mazani ignoruje.</summary>
public class FileDeleter
{
    private readonly int _attempts;
    private readonly List<string> _files = new List<string>();

    public FileDeleter(int attempts)
    {
        _attempts = attempts;
    }

    public void Add(string fileName) => _files.Add(fileName);

    public void Clear() => _files.Clear();

    public void DeleteAll()
    {
        foreach (var f in _files)
        {
            for (int i = 0; i < _attempts; i++)
            {
                try
                {
                    File.Delete(f);
                    break;
                }
                catch
                {
                    Thread.Sleep(200);
                }
            }
        }
        _files.Clear();
    }
}
