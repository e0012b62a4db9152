using System;
using System.IO;
using System.Reflection;

namespace App.Printing
{
    internal class AssemblyLoader //handle embedded resource assembly loading
    {
        static readonly Assembly formsAssembly;

        /// <summary>
        /// Both handlers are attached before the load below, so loading the derived name can be
        /// served by ResolveAssemblies from the embedded resource.
        /// </summary>
        static AssemblyLoader()
        {
            AppDomain.CurrentDomain.ResourceResolve += new ResolveEventHandler(ResolveResources); //retrieve application resources
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssemblies); //import assemblies

            Assembly assembly = Assembly.GetExecutingAssembly();
            string resource = GetResource(assembly);
            formsAssembly = Assembly.Load(resource);
        }

        public AssemblyLoader()
        {
        }

        /// <summary>
        /// Empty on purpose. Calling it forces the static constructor to run, which registers the
        /// handlers.
        /// </summary>
        internal static void Initialize()
        {
        }

        #region ResolveAssemblies

        static Assembly ResolveAssemblies(object sender, ResolveEventArgs args)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string resource = GetResource(assembly);
            // Only requests whose name begins with the derived resource name are answered, with
            // the copy loaded at start once there is one. All others get null, so normal probing
            // continues.
            if (args.Name.StartsWith(resource))
            {
                if (formsAssembly != null) return formsAssembly;
                Stream stream = assembly.GetManifestResourceStream(resource);
                byte[] bytes = StreamUtil.ReadAllBytes(0, stream);
                stream.Close();
                return Assembly.Load(bytes);
            }
            return null;
        }

        static string GetResource(Assembly asm)
        {
            string name = asm.FullName;
            int index = name.IndexOf(',');
            if (index >= 0) name = name.Substring(0, index);

            return name + name + name;
        }

        #endregion

        #region ResolveResources

        /// <summary>
        /// Returns the loaded assembly only when it holds a manifest resource with exactly the
        /// requested name; otherwise returns null.
        /// </summary>
        static Assembly ResolveResources(object sender, ResolveEventArgs args)
        {
            if (formsAssembly != null)
            {
                string[] names = formsAssembly.GetManifestResourceNames();
                for (int i = 0; i < names.Length; i++)
                    if (names[i] == args.Name)
                        return formsAssembly;
                return null;
            }
            return formsAssembly;
        }

        #endregion
    }
}
