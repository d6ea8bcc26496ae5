// Stand-in for the CAD host program: loads the subassembly library named by its one argument,
// creates Subassembly.DaylightSlope and makes the host's calls on it, in the host's order.
namespace Host
{
    using System;
    using System.Reflection;

    internal static class Program
    {
        private static void Main(string[] args)
        {
            var type = Assembly.LoadFrom(args[0]).GetType("Subassembly.DaylightSlope", true);
            var subassembly = Activator.CreateInstance(type);
            foreach (var name in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                type.GetMethod(name).Invoke(subassembly, null);
            }
        }
    }
}
