// Stand-in for the host's proxy template: the subassembly library fills in the placeholders and
// compiles it; each method prints what was compiled and which call was forwarded.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void GetLogicalNames()
        {
            System.Console.WriteLine("%SubassemblyClassName_Proxy% GetLogicalNames %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetInputParameters()
        {
            System.Console.WriteLine("%SubassemblyClassName_Proxy% GetInputParameters %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetOutputParameters()
        {
            System.Console.WriteLine("%SubassemblyClassName_Proxy% GetOutputParameters %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void Draw()
        {
            System.Console.WriteLine("%SubassemblyClassName_Proxy% Draw %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
