/*
 * Hooks the app domain's assembly resolution so that an assembly the runtime cannot find is loaded
 * by its simple name plus ".dll" from the folder that holds this assembly.
 */
using System;
using System.Linq;
using System.Reflection;

namespace LNR
{
    public static class LnrAssemblyResolver
    {
        public static void Initialize()
        {
            // Each call adds another handler, so calling this once is enough.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(AdapterResolveEventHandler);
        }

        private static Assembly AdapterResolveEventHandler(object sender, ResolveEventArgs args)
        {
            try
            {
                string searchAssebmlyName = args.Name;

                // args.Name is a display name such as "Foo, Version=..., Culture=..."; cutting at
                // the first comma leaves "Foo".
                if (searchAssebmlyName.Contains(","))
                {
                    searchAssebmlyName = searchAssebmlyName.Substring(0, searchAssebmlyName.IndexOf(','));
                }

                var filepath = Environment.ExpandEnvironmentVariables(Assembly.GetExecutingAssembly().Location);
                // The directory is kept up to the last backslash, so a location of C:\app\LNR.dll
                // makes "Foo" resolve to C:\app\Foo.dll.
                var index = filepath.LastIndexOf('\\');
                return Assembly.LoadFrom(filepath.Substring(0, index + 1) + searchAssebmlyName + ".dll");
            }
            catch (Exception)
            {
                // Any exception turns into null, which tells the runtime this handler could not
                // resolve the assembly.
                return null;
            }

        }
    }
}
