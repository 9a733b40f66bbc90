// Example host: does the CAD program's part, loading the subassembly by class name and
// invoking each method named on the command line, in order.
using System;
using System.IO;
using System.Reflection;

class Host
{
    static void Main(string[] methods)
    {
        string folder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        Assembly library = Assembly.LoadFrom(Path.Combine(folder, "RStO12_Tafel_1_Zeile_2_2_V2019_1.dll"));
        Type type = library.GetType("Subassembly.RStO12_Tafel_1_Zeile_2_2_V2019_1", true);
        object subassembly = Activator.CreateInstance(type, true);
        foreach (string method in methods)
            type.GetMethod(method).Invoke(subassembly, null);
    }
}
