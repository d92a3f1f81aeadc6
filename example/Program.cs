/*
 * Sends each command-line argument through four loggers in turn, with the static Logger.Log opened
 * before the loop and closed after it.
 */
using System;
using Renlera.Common.Log;
using RspLog = ixvevo.alberix.rsp.Logger.Log;

namespace Example
{
    class Program
    {
        static void Main(string[] args)
        {
            // Attached before the loop so every LogFile call below echoes its argument to the
            // console.
            Crawler.Logger.FileLogged += delegate(string name) { Console.WriteLine("Logged " + name); };
            Logger.Log.Open();
            RspLog rsp = new RspLog("rsp/example.log");
            foreach (string file in args)
            {
                Logger.Log.Info("Logging {0}", file);
                LogMgr.WriteInfo("Example", "Logging " + file);
                rsp.info("Logging " + file);
                Crawler.Logger.LogFile(file);
            }
            Logger.Log.Close();
        }
    }
}
