/*
 * Makes sure a proxy library sits next to this assembly, then loads it and forwards calls to it.
 * The library is rebuilt from a text template in the executable's folder when it is missing or
 * older than that template. The static constructor runs once, before first use. It calls
 * CompileCodes only when a rebuild is needed, then always calls InitializeMethods, which caches
 * four method handles and one proxy instance in static fields. Every DaylightSlope therefore
 * shares one proxy object, and a failure during setup surfaces as a TypeInitializationException on
 * first use.
 */
namespace Subassembly
{
    using System;
    using System.IO;
    using System.Reflection;

    internal class DaylightSlope
    {
        /// <summary>
        /// The single proxy instance that every wrapper method invokes on; it is set once by
        /// InitializeMethods.
        /// </summary>
        private static object _subassemblyProxy = null;
        
        private static MethodInfo _DrawMethod = null;
        
        private static MethodInfo _GetLogicalNamesMethod = null;
        
        private static MethodInfo _GetInputParametersMethod = null;
        
        private static MethodInfo _GetOutputParametersMethod = null;
        
        static DaylightSlope()
        {
            #region generate proxy dll source as string
            var subassemblyDllPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var proxyDllFilePath = Path.Combine(subassemblyDllPath, "cbadf1a1ed4b4bbcac57b140bd0ab795_Proxy.dll");

            var exeFolder = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            var templateFilePath = Path.Combine(exeFolder, "ProxyDllTemplate.tpl");

            // A rebuild happens when the library is absent, or when both files exist and the
            // library's write time is earlier than the template's; if the template is absent, an
            // existing library is kept as it is.
            var willGenerate = false;
            if(!System.IO.File.Exists(proxyDllFilePath))
                willGenerate = true;
            else
            {
                if(System.IO.File.Exists(templateFilePath))
                {
                    var dllLastWriteTime = System.IO.File.GetLastWriteTime(proxyDllFilePath);
                    var templateLastWriteTime = System.IO.File.GetLastWriteTime(templateFilePath);
                    if (dllLastWriteTime < templateLastWriteTime)
                        willGenerate = true;
                }
            }

            if (willGenerate)
            {
                string codeTemplateRawString = System.IO.File.ReadAllText(templateFilePath);
                // Replace matches these placeholders literally and case-sensitively, and a
                // placeholder missing from the template leaves the text unchanged.
                string sourceCodes = codeTemplateRawString.Replace("%SubassemblyClassName_Proxy%", "DaylightSlope");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "cbadf1a1ed4b4bbcac57b140bd0ab795");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "11.0.635.0");

                var WindowsFormsDll = "System.Windows.Forms.dll";
                var CSharpDll = "Microsoft.CSharp.dll";
                var SystemDll = "System.dll";

                string[] assembliesReferenced = new string[] { WindowsFormsDll, CSharpDll, SystemDll };

                // Deleting first means a failed compile leaves no library behind, so the next run
                // attempts the rebuild again.
                if (System.IO.File.Exists(proxyDllFilePath))
                    System.IO.File.Delete(proxyDllFilePath);
                CompileCodes(sourceCodes, assembliesReferenced, proxyDllFilePath);
            }

            #endregion

            // Runs whether or not a rebuild happened, always loading the library from disk.
            InitializeMethods(proxyDllFilePath);
        }

        #region initialize members of this class
        /// <summary>
        /// Any load, lookup or construction failure escapes as an exception that names the library
        /// and carries the cause.
        /// </summary>
        private static void InitializeMethods(string dllFile)
        {
            try
            {
                var subassemblyAssembly = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw, which the catch below passes on.
                var type = subassemblyAssembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.DaylightSlope", true);

                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch(Exception e)
            {
                throw new System.ApplicationException("Failed to load the proxy type from " + dllFile + "!", e);
            }
        }

        #endregion

        #region compile source string into a dll file on disk
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument requests debug information; with GenerateExecutable false, the
            // output is a class library written to outputDLLPath.
            var parameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            parameters.GenerateExecutable = false;
            using (var codeProvider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults compilerResult = codeProvider.CompileAssemblyFromSource(parameters, sourceCodes);
                // Warnings alone do not stop the build; all reported compiler errors are joined
                // one per line into the exception message.
                if (compilerResult.Errors.HasErrors)
                {
                    throw new System.ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(compilerResult.Errors)));
                }
            }
        }
        #endregion
        
        public void Draw()
        {
            // Passing null means the target method must take no parameters; any return value is
            // discarded, and an exception thrown inside the target arrives wrapped in a
            // TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetLogicalNames()
        {
            // Forwards to the shared proxy the same way Draw does.
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
