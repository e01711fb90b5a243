// Example of the two libraries in use:
//   Example.exe cm [package.zip]   licence updates for the connected CodeMeter containers, from a
//                                  RaU package or, without one, from the update server
//   Example.exe offer              offers the downloaded program update, as the start-menu entry does
using System;
using CMUpdateCommon;
using OnlineUpdate;

namespace Example
{
    internal static class Program
    {
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "offer")
            {
                Tools.OfferUpdateInstallation();
                return 0;
            }
            if (args.Length == 0 || args[0] != "cm")
            {
                Console.WriteLine("Example.exe cm [package.zip] | offer");
                return 1;
            }

            var tool = new UpdateTool();
            if (args.Length > 1)
            {
                string folder;
                tool.ReadRaUPakage(args[1], out folder);
                tool.InitLocal(folder);
                tool.ReadLocalUpdateFiles(folder);
            }
            else
            {
                string message;
                if (!tool.CheckInternet())
                {
                    Console.WriteLine("The update server can't be reached.");
                    return 1;
                }
                if (!tool.CheckDownloadVersion(out message))
                {
                    Console.WriteLine(message);
                    return 1;
                }
                tool.InitInternet();
            }
            Print(tool);
            for (int i = 0; i < tool.Count(); i++)
                tool.PlayUpdate(i);
            Print(tool);
            tool.CleanUp();
            return 0;
        }

        private static void Print(UpdateTool tool)
        {
            Console.WriteLine("Container       Ellelor  FUC  pending updates");
            foreach (UpdateTool.CMInfoStruct info in tool.GetInfo())
                Console.WriteLine("{0,-15} {1,-7} {2,4}  {3}", info.Serial, info.EllelorCM, info.CurrFUC, info.AveliableUpdates);
        }
    }
}
