/*
 * Builds, at first use of the class, a proxy library from a template file and forwards four
 * parameterless calls to one instance of a type inside it. The static constructor decides whether
 * to compile: it compiles when the library is missing or older than the template. It then loads
 * the library by reflection, caching the instance and its four methods in static fields that the
 * public methods read. Any compile or load failure thrown here reaches callers as a
 * TypeInitializationException on their first use of the class.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.CodeDom.Compiler;
using System.Linq;
using Microsoft.CSharp;

namespace Subassembly
{
    class RStO12_Tafel_1_Zeile_2_2_V2019_1
    {
        /// <summary>
        /// One proxy instance shared by every object of this class, set once by InitializeMethods
        /// together with the cached methods below.
        /// </summary>
        static object _subassemblyProxy = null;
        static MethodInfo _DrawMethod = null;
        static MethodInfo _GetLogicalNamesMethod = null;
        static MethodInfo _GetInputParametersMethod = null;
        static MethodInfo _GetOutputParametersMethod = null;

        /// <summary>
        /// Create the proxy(wrapper) dll and initialize delegate.
        /// </summary>
        static RStO12_Tafel_1_Zeile_2_2_V2019_1()
        {
            // The library sits beside this assembly, while the template is looked up beside the
            // host executable, so the two may be in different folders.
            string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string dll = Path.Combine(dllPath, "ed2fffbfd2054a52a8d05e2be4537596_Proxy.dll");

            string appPath = Path.GetDirectoryName(Application.ExecutablePath);
            string templateFile = Path.Combine(appPath, "ProxyDllTemplate.tpl");

            bool compileNeeded = false;
            if (!File.Exists(dll))
            {
                compileNeeded = true;
            }
            else
            {
                // If the library exists but the template is gone, the existing library is loaded.
                if (File.Exists(templateFile))
                {
                    DateTime dllTime = File.GetLastWriteTime(dll);
                    DateTime templateTime = File.GetLastWriteTime(templateFile);

                    // Strictly older only: a library stamped with exactly the template's write
                    // time is kept. For example, a template saved after the library was last
                    // written forces a rebuild.
                    if (dllTime < templateTime)
                    {
                        compileNeeded = true;
                    }
                }
                else
                {
                    //template is lost, keep the existing library
                }
            }

            if (compileNeeded)
            {
                // read template file, search and replace flags
                string sourceCode = File.ReadAllText(templateFile);

                // Fills the template's placeholders; the class name written here is the one
                // InitializeMethods later asks the loaded assembly for.
                sourceCode = sourceCode.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_1_Zeile_2_2_V2019_1");
                sourceCode = sourceCode.Replace("%XamlFileName_Proxy%", "ed2fffbfd2054a52a8d05e2be4537596");
                sourceCode = sourceCode.Replace("%Version_Proxy%", "13.0.613.0");

                // those assemblies is essential
                string assWinform = "System.Windows.Forms.dll";
                string assCSharp = "Microsoft.CSharp.dll"; // C#-compiler
                string assCore = "System.dll";
                string[] asms = new string[] { assWinform, assCSharp, assCore };

                // delete dll first
                if (File.Exists(dll))
                    File.Delete(dll);

                // compile c#-codes
                CompileCodes(sourceCode, asms, dll);
            }

            //init methods
            InitializeMethods(dll);
        }

        /// <summary>
        /// Initialize method delegates.
        /// </summary>
        /// <param name="dllFile"></param>
        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
                // The name must match the class name substituted into the template above; with
                // throwOnError true, a missing type throws here and is reported below.
                Type type = proxyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_1_Zeile_2_2_V2019_1", true);
                
                // GetMethod finds only public methods by these exact names, and reflection
                // resolves them once here rather than on every call.
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                throw new ApplicationException("Failed to load the proxy library " + dllFile, e);
            }
        }

        /// <summary>
        /// Compile source codes into dll using C#-compiler
        /// </summary>
        /// <param name="sourceCodes">source codes</param>
        /// <param name="assembliesReferenced">referenced assemblies</param>
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks the compiler to include debug information; with
            // GenerateExecutable false the output is a class library.
            var cp = new CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;

            using (var compiler = new CSharpCodeProvider())
            {
                // start compiling
                CompilerResults cr = compiler.CompileAssemblyFromSource(cp, sourceCodes);

                // errors handling
                if (cr.Errors.HasErrors)
                {
                    // Each compiler error is rendered through its ToString and placed on its own
                    // line after the heading.
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine
                        + string.Join(Environment.NewLine, cr.Errors.Cast<CompilerError>()));
                }
            }
        }

        public void Draw()
        {
            // Runs the proxy's Draw with no arguments and discards any return value; an exception
            // inside the proxy arrives wrapped in a TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, new object[] { });
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, new object[] { });
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, new object[] { });
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, new object[] { });
        }
    }
}
