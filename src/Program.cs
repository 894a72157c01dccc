/*
 * Runs one SignalR ping check per run. It connects to the configured server, sends a fresh GUID
 * through the hub's SendPingSignal method, waits five seconds, then looks for that GUID in a file
 * on disk. If the file is absent or lacks the GUID, it runs killMono.sh, and a found file is
 * always deleted. Progress goes to both the console and LogFile, and exceptions from the
 * connection work end in Main's catch.
 */
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace AggregatorPingUtility
{
    internal class Program
    {
        /// <summary>
        /// Read from the appSettings key serverurl; if the key is missing this is null, and
        /// ServerURI becomes just "/signalr".
        /// </summary>
        static string serverUrl = System.Configuration.ConfigurationSettings.AppSettings["serverurl"];

        public static Dictionary<String, String> cameraID = new Dictionary<String, String>();

        public string deviceName { get; set; }

        /// <summary>
        /// Static fields initialize in textual order, so serverUrl must stay declared above this line.
        /// Otherwise the URL would start from null.
        /// </summary>
        private static String ServerURI = serverUrl + "/signalr";

        public HubConnection Connection { get; set; }
        public IHubProxy HubProxy { get; set; }

        // Start the SignalR connection.
        private static void Main(string[] args)
        {
            try
            {
                HubConnection connection = new HubConnection(ServerURI);
                IHubProxy myHub = connection.CreateHubProxy("SignalRHelper");
                // The trailing Wait blocks Main until the whole continuation finishes, so the
                // process cannot exit early; an exception thrown inside surfaces as an
                // AggregateException and reaches the catch below.
                connection.Start().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        Console.WriteLine("There was an error opening the connection:{0}",
                                          task.Exception.GetBaseException());
                        LogFile.WriteLog(String.Format("There was an error opening the connection:{0}", task.Exception.GetBaseException()));
                        // Only one retry is made; if it also fails, Wait throws out of the
                        // continuation and the ping is never sent.
                        connection.Start().Wait();
                    }
                    // Connected, at the first attempt or at the retry.
                    {
                        Console.WriteLine("Connected");
                        LogFile.WriteLog("Connected");

                        String token = Guid.NewGuid().ToString();
                        Console.WriteLine("GUID " + token);

                        // Invoke is not awaited, so the sleep starts whether or not the call has
                        // completed.
                        myHub.Invoke("SendPingSignal", token);
                        Console.WriteLine("sent signal");

                        Thread.Sleep(5000);

                        String path = "/home/Aggregator/GUID.txt";
                        if (File.Exists(path)){
                            LogFile.WriteLog("File exist");
                            String guid = File.ReadAllText(path);
                            LogFile.WriteLog("\"" + guid + "\" : \"" + token + "\"");
                            // A substring test, so extra text such as a trailing newline still
                            // matches: file text "abc\n" with token "abc" gives index 0.
                            if (guid.IndexOf(token) < 0)
                            {
                                LogFile.WriteLog("File exist but not same");
                                ProcessStartInfo info = new ProcessStartInfo();
                                info.FileName = "killMono.sh";
                                info.UseShellExecute = false;
                                info.RedirectStandardOutput = true;
                                Process p = Process.Start(info);
                                File.Delete(path);
                                p.WaitForExit();
                            }else
                            {
                                LogFile.WriteLog("File exist and guid matched.");
                                File.Delete(path);
                            }
                        }else{
                            ProcessStartInfo info = new ProcessStartInfo();
                            info.FileName = "killMono.sh";
                            info.UseShellExecute = false;
                            info.RedirectStandardOutput = true;
                            // Unlike the mismatch branch, the script is not waited on here.
                            Process p = Process.Start(info);
                        }
                    }
                }).Wait();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                LogFile.WriteLog(ex.Message);
            }
        }
    }
}
