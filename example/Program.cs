/*
 * Dispatches on the first argument. `qa` with no mode or a known mode runs the QA harness,
 * defaulting to all, and `fly` passes the remaining arguments to the flight script. Anything else
 * prints usage and exits with 2.
 */
using System;
using System.Linq;

namespace RHCP.Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            switch (command)
            {
                // An unknown qa mode fails this guard and falls through to the usage text.
                case "qa" when args.Length < 2 || QaCommand.Modes.Contains(args[1]):
                    return QaCommand.Execute(args.Length > 1 ? args[1] : "all");
                case "fly":
                    return FlyCommand.Execute(args.Skip(1).ToArray());
                default:
                    Console.WriteLine("usage: qa [all|rebaseline|input|cameras|cameralayers|support|attitude]");
                    Console.WriteLine("       fly [--seconds N] [event...]   events: T:KEY  T-U:KEY  T:click:NAME  T:slide:NAME=V  T-U:drag:NAME=X,Y");
                    Console.WriteLine("                                               T-U:mouse:DX,DY  T-U:look:DX,DY  T:scroll:V");
                    return 2;
            }
        }
    }
}
