using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace CYVETO.MoveAndStart
{
    /// <summary>
    /// Vymena agenta za novou verzi, spousti ji cClientAgent: MoveAndStart.exe /S:&lt;nova verze .ex_&gt; /T:&lt;exe agenta&gt;
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            string zdroj = null;
            string cil = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("/S:", StringComparison.OrdinalIgnoreCase)) zdroj = arg.Substring(3);
                if (arg.StartsWith("/T:", StringComparison.OrdinalIgnoreCase)) cil = arg.Substring(3);
            }

            if (zdroj == null || cil == null || !File.Exists(zdroj))
            {
                Console.Error.WriteLine("Použití: MoveAndStart.exe /S:<nová verze> /T:<cílový soubor>");
                return 1;
            }

            // agent se prave ukoncuje, jeho exe pujde nahradit az po jeho skonceni (nejdele se ceka 30 s)
            for (int pokus = 1; ; pokus++)
            {
                try
                {
                    File.Delete(cil);
                    File.Move(zdroj, cil);
                    break;
                }
                catch (Exception e) when ((e is IOException || e is UnauthorizedAccessException) && pokus < 300)
                {
                    Thread.Sleep(100);
                }
            }

            ProcessStartInfo psi = new ProcessStartInfo(Path.GetFullPath(cil));
            psi.WorkingDirectory = Path.GetDirectoryName(psi.FileName);
            psi.UseShellExecute = false;
            Process.Start(psi);
            return 0;
        }
    }
}
