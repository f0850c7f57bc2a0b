// The host program's part: calls ManagedCSharp as the host does and prints the number it returns.
//   HostExample.exe IsJobValid <settings> <WO> <jobno>
//   HostExample.exe ForwardTransaction <settings> <TransNo> <WO> <jobno> <UserID> <UserName> <ReelNo>
//                   <SphereNo> <TankNo> <FluidName> <FluidPartNo> <Dvolume> <RVolume>
// The transaction's date parts come from the clock.
using System;
using ManagedCSharp;

namespace HostExample
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 4 && args[0] == "IsJobValid")
            {
                Console.WriteLine(ManagedClass.IsJobValid(args[1], args[2], args[3]));
                return 0;
            }
            if (args.Length == 14 && args[0] == "ForwardTransaction")
            {
                DateTime now = DateTime.Now;
                Console.WriteLine(ManagedClass.ForwardTransaction(args[1], args[2], args[3], args[4], args[5], args[6], args[7], args[8], args[9], args[10], args[11], args[12], args[13],
                    now.DayOfYear.ToString(), now.ToString("yyyy"), now.ToString("yy"), now.ToString("MM"), now.ToString("dd"), now.ToString("HH"), now.ToString("mm"), now.ToString("ss")));
                return 0;
            }
            Console.WriteLine("Usage: HostExample.exe IsJobValid <settings> <WO> <jobno>");
            Console.WriteLine("       HostExample.exe ForwardTransaction <settings> <TransNo> <WO> <jobno> <UserID> <UserName> <ReelNo> <SphereNo> <TankNo> <FluidName> <FluidPartNo> <Dvolume> <RVolume>");
            return 1;
        }
    }
}
