/*
 * Runs a sample in a run folder next to the binary. It writes a string map file of plain and regex
 * rules, and a shell launcher named TranslateApp.exe that starts TranslateApp.dll with dotnet. It
 * then passes sample strings through TxtInjection.Label and DoInjection, printing each result, and
 * afterwards prints the map file again along with the style's font name.
 */
using System;
using System.IO;
using UintyEngineGUIPatch;
using UnityEngine;

class Program
{
    static void Main()
    {
        string work = Path.Combine(AppContext.BaseDirectory, "run");
        Directory.CreateDirectory(work);
        Environment.CurrentDirectory = work;
        string map = work + @"\strmap.txt";
        File.WriteAllLines(map, new string[] { "NEW", "DOREGEX", "Gold|金币", "Wood|木材",
            @"^(?<key>[A-Za-z]+): (?<value1>\w+)$|key：value1", @"^(?<key>[A-Z]{2}\d+)$|pass" });
        string app = work + @"\TranslateApp.exe";
        File.WriteAllText(app, "#!/bin/sh\nexec dotnet \"" + Path.Combine(AppContext.BaseDirectory, "TranslateApp.dll") + "\" \"$@\"\n");
        File.SetUnixFileMode(app, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        GUIStyle style = new GUIStyle();
        foreach (string text in new string[] { "Gold", "Wood: Gold", "Gold: 12", "HP100", "金币", "42 %", "Silver" })
        {
            TxtInjection.Label(new Rect(10, 10, 200, 20), text, style);
            Console.WriteLine(text + " -> " + TxtInjection.DoInjection(text, style));
        }
        Console.Write(File.ReadAllText(map));
        Console.WriteLine("font: " + style.font.name);
    }
}
