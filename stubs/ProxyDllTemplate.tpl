// Stand-in for the host program's proxy template, which can't be had here: each method only
// writes a line saying that the call reached the proxy, with the substituted definition name and version.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            Console.WriteLine("%SubassemblyClassName_Proxy%.Draw %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetLogicalNames()
        {
            Console.WriteLine("%SubassemblyClassName_Proxy%.GetLogicalNames %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetInputParameters()
        {
            Console.WriteLine("%SubassemblyClassName_Proxy%.GetInputParameters %XamlFileName_Proxy% %Version_Proxy%");
        }

        public void GetOutputParameters()
        {
            Console.WriteLine("%SubassemblyClassName_Proxy%.GetOutputParameters %XamlFileName_Proxy% %Version_Proxy%");
        }
    }
}
