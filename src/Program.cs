/*
 * Runs an interactive prompt that reads one line at a time and dispatches on its lowercased text:
 * it prints the version, clears the screen, compares against a remotely published latest version,
 * or runs a script file. All state lives in Main, and the local version string is shared by the
 * version command and the update check. Script files accept two commands: dl downloads a URL to a
 * file and write prints text.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;

namespace bluething
{
    class Program
    {
        static void Main(string[] args)
        {
            // DevMode only picks the banner wording below; no command checks it.
            bool DevMode = true;
            string version = "1.1";
            Console.Title = "BlueCMD";
            Console.Clear();
            Console.WriteLine("PelvaNo's custom CMD");
            Console.WriteLine("Dev build (special access : " + (DevMode ? "on )\n" : "off )\n"));
            bool running = true;
            while(running)
            {
                Console.Write("BlueCMD > ");
                string input = Console.ReadLine();
                // Null means the input stream has ended, and this break is the only exit from the
                // loop; without it ToLower would throw.
                if (input is null) { break; }
                // Commands match by prefix and flags by substring on lowercased text, so "CONSOLE
                // --version" prints the version, while "console" alone prints nothing.
                if (input.ToLower().StartsWith("console"))
                { 
                    if (input.ToLower().Contains("-v") || input.ToLower().Contains("--version"))
                    {
                        Console.WriteLine(version + " (Dev build)");
                    }
                }
                else if (input.ToLower() == "clear" || input.ToLower() == "cls")
                {
                    Console.Clear();
                }
                else if (input.ToLower().StartsWith("getinfo"))
                {
                    if (input.ToLower().Contains("-lv") || input.ToLower().Contains("--lastversion"))
                    {
                        // When the LASTVERSION_URL environment variable is set, it replaces the
                        // built-in address.
                        WebRequest requestObjGet = WebRequest.Create(Environment.GetEnvironmentVariable("LASTVERSION_URL") ?? "https://raw.githubusercontent.com/dallaria/bluecmd/main/information/latest%20version.txt");
                        WebResponse response;
                        // A failed request is reported, and continue returns to the prompt instead
                        // of ending the program.
                        try { response = requestObjGet.GetResponse(); }
                        catch (WebException e) { Console.WriteLine("Error : " + e.Message); continue; }
                        // The nested using blocks dispose the reader, stream and response even if
                        // reading throws.
                        using (response)
                        {
                            using (Stream stream = response.GetResponseStream())
                            {
                                using (StreamReader sr = new StreamReader(stream))
                                {
                                    String responseFromServer = sr.ReadToEnd().Trim();
                                    // The fetched text is compared exactly with the local version,
                                    // once trimmed, so a trailing newline in the response is still up to date
                                    // when the numbers match.
                                    Console.WriteLine(responseFromServer.ToString() + (responseFromServer == version ? "(Up to date)" : "(Update to the latest version, current : " + version + " )"));
                                }
                            }
                        }
                    }
                    else
                    {
                        // Any getinfo without a recognised flag shows this usage line.
                        Console.WriteLine("-lv --lastversion : Get BlueCMD last version number");
                    }
                }
                else if (input.ToLower().StartsWith("script"))
                {
                    Console.Write("Script name (without .bscript) > ");
                    // Each line of the chosen file is read lazily and acted on in order, so a
                    // download finishes before the next line runs; a missing file is reported before
                    // the loop.
                    string path = @".\scripts\" + Console.ReadLine() + @".bscript";
                    if (!System.IO.File.Exists(path)) { Console.WriteLine("Error : Script does not exist"); continue; }
                    foreach (string line in System.IO.File.ReadLines(path))
                    {
                        if (line.StartsWith("dl"))
                        {
                            if (line.Split(' ').Length < 3) { Console.WriteLine("Error : dl needs a URL and a file"); continue; }
                            string location = line.Split(' ')[1];
                            using (WebClient client = new WebClient())
                            {
                                // Only WebException is caught, so a failed download lets the
                                // script go on to its next line.
                                try { client.DownloadFile(location, line.Split(' ')[2]); }
                                catch (WebException e) { Console.WriteLine("Error : " + e.Message); }
                            }
                        }
                        else if (line.StartsWith("write"))
                        {
                            // Substring(6) drops "write" and one separator, so "write hi" prints
                            // "hi", while "write" alone prints an empty line.
                            Console.WriteLine(line.Length > 6 ? line.Substring(6) : "");
                        }
                    }
                }
                else
                {
                    // Any other input, including an empty line, ends up here.
                    Console.WriteLine("Error : Command does not exist (or isn't accessible in current circumstances)");
                }
            }
        }
    }
}
