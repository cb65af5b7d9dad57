// Stand-in for the program's updater, which is not in the tree. WinDownloadApp starts it as
// Updater.exe "<zip>" "<program folder>" "TozinProject.exe" and closes the program; it waits for
// the program to exit, unpacks the zip over the program folder (all but its own files) and
// starts the program again.
using System.Diagnostics;
using System.IO.Compression;

if (args.Length < 3)
{
    Console.Error.WriteLine("usage: Updater <zip> <program folder> <program file>");
    return 2;
}
string zip = args[0], folder = args[1], program = args[2];

foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(program)))
{
    if (!process.WaitForExit(TimeSpan.FromSeconds(30)))
        process.Kill();
}

// The files of a running program may stay locked a moment after it exits.
for (int attempt = 1; ; attempt++)
{
    try
    {
        // The updater's own files (Assets\Updater) are locked while it runs, so they are skipped.
        using (var archive = ZipFile.OpenRead(zip))
            foreach (var entry in archive.Entries)
            {
                string target = Path.GetFullPath(Path.Combine(folder, entry.FullName));
                if (target.StartsWith(AppContext.BaseDirectory, StringComparison.OrdinalIgnoreCase))
                    continue;
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                if (entry.Name != "")
                    entry.ExtractToFile(target, overwrite: true);
            }
        break;
    }
    catch (IOException) when (attempt < 10)
    {
        Thread.Sleep(500);
    }
}
File.Delete(zip);

Process.Start(new ProcessStartInfo(Path.Combine(folder, program)) { WorkingDirectory = folder, UseShellExecute = true });
return 0;
