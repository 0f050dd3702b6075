using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using SharpProxy;

namespace Example
{
    // Plays the COM client's part: loads the invoicing program's assembly, creates its FpManager and asks
    // whether a red invoice can be issued against the blue invoice (code, number) given on the command line.
    class Program
    {
        static void Main(string[] args)
        {
            IAppProxy app = new AppProxy();
            app.LoadAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fp.dll"));
            _Assembly fp = app.FindAssembly("Fp,");
            object fpManager = fp.CreateInstance("Fp.FpManager");
            MethodInfo canSvrRedFp = fp.GetType("Fp.FpManager").GetMethod("CanSvrRedFp");

            ISpecialMethodProxy special = new SpecialMethodProxy();
            IDictionary checkCodes = special.FpManager_CanSvrRedFp(canSvrRedFp, fpManager, args[0], args[1]);
            if (checkCodes == null)
            {
                Console.WriteLine("No red invoice can be issued against {0} {1}.", args[0], args[1]);
                return;
            }

            foreach (DictionaryEntry entry in checkCodes)
            {
                Console.WriteLine("{0}: {1}", entry.Key, entry.Value);
            }
        }
    }
}
