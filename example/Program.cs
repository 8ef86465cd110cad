// The host's part: what the platform's application server does for the GIS client. It creates
// QAQCAndSync for the user of the process and runs one command on an XML input file:
//   qaqc <args.xml>            PerformQAQC
//   steps <args.xml> <max>     QAQC_1 to QAQC_4, with a cap on the findings
//   sync <records.xml>         PerformSynchronization
// The connection string comes from WELRIRIX_DB and the culture from WELRIRIX_CULTURE.
using System;
using Welririx.Core;
using Welririx.GIS;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: qaqc <args.xml> | steps <args.xml> <max> | sync <records.xml>");
            return 2;
        }
        var qaqc = new QAQCAndSync();
        Result result;
        string types = "";
        string[] xml = null;
        switch (args[0])
        {
            case "qaqc":
                result = qaqc.PerformQAQC(GISQAQCArgs.Load(args[1]), out types, out xml);
                break;
            case "steps":
                GISQAQCArgs qaqcArgs = GISQAQCArgs.Load(args[1]);
                result = qaqc.QAQC_1_CreateQAQCMirrorColumns(qaqcArgs);
                if (result.IsSuccess) result += qaqc.QAQC_2_PopulateMirTable(qaqcArgs);
                if (result.IsSuccess) result += qaqc.QAQC_3_RunQAQC(qaqcArgs, args.Length > 2 ? int.Parse(args[2]) : 0, out types, out xml);
                result += qaqc.QAQC_4_RemoveQAQCMirrorColumns(qaqcArgs);
                break;
            case "sync":
                result = qaqc.PerformSynchronization(GISRecordCollection.Load(args[1]), out string synced);
                xml = new[] { synced };
                break;
            default:
                Console.Error.WriteLine("unknown command " + args[0]);
                return 2;
        }
        Console.WriteLine("Result: " + result);
        if (types.Length > 0) Console.WriteLine(types);
        foreach (string s in xml ?? new string[0]) Console.WriteLine(s);
        return result.IsSuccess ? 0 : 1;
    }
}
