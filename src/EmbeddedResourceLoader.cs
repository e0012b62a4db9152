using System;
using System.Collections;
using System.IO;
using System.Reflection;

namespace App.Printing
{
    internal class EmbeddedResourceLoader
    {
        public EmbeddedResourceLoader()
        {
        }

        /// <summary>
        /// Reads a list of alternating file names and resource names. Entries whose resource name
        /// has the prefix are copied next to the executable, and the rest are recorded for
        /// load-time resolution.
        /// </summary>
        internal static void LoadEmbeddedResources()
        { string packedNames = "ﾼﾐﾓﾐﾍﾯﾖﾜﾔﾚﾍﾼﾐﾑﾋﾍﾐﾓￓ\uFFDFﾩﾚﾍﾌﾖﾐﾑￂￎ\uFFD1ￏ\uFFD1ￏ\uFFD1ￏￓ\uFFDFﾼﾊﾓﾋﾊﾍﾚￂﾑﾚﾊﾋﾍﾞﾓￓ\uFFDFﾯﾊﾝﾓﾖﾜﾴﾚﾆﾫﾐﾔﾚﾑￂﾑﾊﾓﾓￜￜﾽﾎﾪﾨﾙￏﾳﾥﾪﾺﾺﾍﾭￍￌﾓﾩￊﾈﾺﾍﾘￂￂￜￜﾱﾚﾈﾋﾐﾑﾌﾐﾙﾋ\uFFD1ﾵﾌﾐﾑￓ\uFFDFﾩﾚﾍﾌﾖﾐﾑￂￋ\uFFD1ￊ\uFFD1ￏ\uFFD1ￏￓ\uFFDFﾼﾊﾓﾋﾊﾍﾚￂﾑﾚﾊﾋﾍﾞﾓￓ\uFFDFﾯﾊﾝﾓﾖﾜﾴﾚﾆﾫﾐﾔﾚﾑￂￌￏﾞﾛￋﾙﾚ\uFFC9ﾝￍﾞ\uFFC9ﾞﾚﾚﾛￜￜﾇﾭﾭﾫﾱﾔﾶﾗﾎﾈﾭﾨﾍﾭￏﾮ\uFFC9ﾜﾪﾓﾐﾈￂￂￜￜﾽﾐﾊﾑﾜﾆﾼﾞﾌﾋﾓﾚ\uFFD1ﾼﾍﾆﾏﾋﾐￓ\uFFDFﾩﾚﾍﾌﾖﾐﾑￂￎ\uFFD1\uFFC8\uFFD1ￋￎￎￋ\uFFD1\uFFC9ￌ\uFFC8ￊￓ\uFFDFﾼﾊﾓﾋﾊﾍﾚￂﾑﾚﾊﾋﾍﾞﾓￓ\uFFDFﾯﾊﾝﾓﾖﾜﾴﾚﾆﾫﾐﾔﾚﾑￂￏﾚￆￆￌ\uFFC8ￊﾚￊￋ\uFFC8\uFFC9ￆￆￋￍￜￜﾺﾾ\uFFC9ﾫﾦﾅﾦﾖﾔﾰﾯﾍﾑﾼￊￌﾩﾌￔﾶﾐﾈￂￂￜￜﾹﾞﾜﾚﾝﾐﾐﾔￓ\uFFDFﾩﾚﾍﾌﾖﾐﾑￂ\uFFC9\uFFD1ￏ\uFFD1ￎￏ\uFFD1ￏￓ\uFFDFﾼﾊﾓﾋﾊﾍﾚￂﾑﾚﾊﾋﾍﾞﾓￓ\uFFDFﾯﾊﾝﾓﾖﾜﾴﾚﾆﾫﾐﾔﾚﾑￂￊￇﾜﾝￋﾙￍￎￎￎﾛￎﾚ\uFFC9ﾛﾚￜￜﾍ\uFFC9ﾑﾬﾓﾯￔﾅￎﾆﾋﾛﾔﾍﾷￊﾧﾓﾮﾬﾗﾈￂￂￜￜ";
            // dump embedded resources into the application directory if they do not exist there
          char[] packedChars = packedNames.ToCharArray();
            // Each char is stored bitwise complemented; inverting it again restores the list text.
            for ( int zz = 0; zz < packedChars.Length; zz++)
            { packedChars[zz] = (char) ~packedChars[zz]; }
            packedNames = new string(packedChars);
            // RemoveEmptyEntries drops empty pieces. The loop reads the remaining entries as name,
            // resource pairs, stepping by two.
            string entryList = packedNames;string[] entries = entryList.Split(new string[] { (PackedStrings.ReadPackedString(11191)) }, StringSplitOptions.RemoveEmptyEntries);
            if (entries != null &&
					entries.Length >= 0)
			{
				for (int i = 0; i< entries.Length; i += 2)
				{
					if (entries[i + 1].StartsWith((PackedStrings.ReadPackedString(11196))))
					{
						// Any failure while copying is swallowed, so one entry cannot stop the
						// remaining entries.
						try
						{
							Assembly thisExe
								= System.Reflection.Assembly.GetExecutingAssembly();
							string file = Path.Combine(Path.GetDirectoryName(thisExe.Location),
								entries[i]);
							// An existing file is never overwritten, so a file already in the
							// folder takes precedence over the embedded copy.
							if (!File.Exists(file))
							{
								foreach (string resourceName in thisExe.GetManifestResourceNames())
								{
									if (resourceName == entries[i + 1])
									{
										Stream stm = thisExe.GetManifestResourceStream(resourceName);
										// copy embedded resource to file
										byte[] raw = StreamUtil.ReadAllBytes(0, stm);
										using (FileStream outFile
											= new FileStream(file, FileMode.Create, FileAccess.Write))
										{
											outFile.Write(raw, 0, raw.Length);
										}
										stm.Close();
									}
								}
							}
						}
						catch
						{
						}
					}
					else
					{
						// Keyed by the entry name and valued by the resource name.
						// ResolveAssemblies matches requested names against these keys.
						assemblyNames[entries[i]] = entries[i+1];
					}
                }
            }
            // Attach to resolve event
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssemblies);
        }

        /// <summary>
        /// Copies an embedded assembly into a folder under the temp path if the
        /// file is not already there
        /// </summary>
        private static string WriteAssemblyToTempFile(byte[] rawAssembly,
        string fileName, string assemblyName, string suffix)
        {
            // fileName is used here as a folder under the temp path; the file inside it is
            // assemblyName plus suffix.
            fileName = Path.Combine(Path.GetTempPath(), fileName);
            string fullAssemblyStorageLocation = Path.Combine(fileName, assemblyName + suffix);
            // An existing file is reused as is; the folder is only created when the file is
            // missing.
            if (!File.Exists(fullAssemblyStorageLocation))
            {
                DirectoryInfo di = Directory.CreateDirectory(fileName);
                FileStream output = new FileStream(fullAssemblyStorageLocation,
                FileMode.Create, FileAccess.Write);
                output.Write(rawAssembly, 0, rawAssembly.Length);
                output.Close();
            }
            return fullAssemblyStorageLocation;
        }

        private static System.Reflection.Assembly ResolveAssemblies(Object sender,
            ResolveEventArgs args)
        {
            Assembly thisAssembly;
            // The lock serializes resolution, so concurrent requests do not load or cache the same
            // assembly twice.
            lock (resolveCache)
            {
                // Get the Name of the AssemblyFile
                thisAssembly = null;
                string datasetName = args.Name;
                string location = string.Empty;
                string matchedKey = null;

                foreach (string dataset in assemblyNames.Keys)
                {
                    // A key matches when it begins with the full requested name, and the first
                    // match wins.
                    if (dataset.StartsWith(datasetName))
                    {
                        thisAssembly = resolveCache[dataset] as Assembly;
                        // Return the loaded assembly
                        if (thisAssembly != null)
                        {

                            return thisAssembly;
                        }
                        location = assemblyNames[dataset] as string;
                        matchedKey = dataset;
                        break;
                    }
                }

                // No matching key, or an empty resource name, means null is returned and other
                // handlers or default probing proceed.
                if (0 == location.Length)
                {
                    return null;
                }


                // Load the Assembly from the Assembly stream.
                Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                foreach (string resource in thisExe.GetManifestResourceNames())
                {
                    if (resource == location)
                    {
                        Stream assemblyStream = thisExe.GetManifestResourceStream(resource);


                        byte[] bytesLoad = StreamUtil.ReadAllBytes(0, assemblyStream);
                        assemblyStream.Close();

                        // Symbols are optional. Any error while looking them up leaves pdb null,
                        // and the assembly is loaded without them.
                        byte[] pdb = null;
                        try
                        {
                            // location keeps this suffix from here on, so the temp folder name
                            // below includes it.
                            location += PackedStrings.ReadPackedString(11199);
                            foreach (string pdbResource in thisExe.GetManifestResourceNames())
                            {
                                if (pdbResource == location)
                                {
                                    Stream pdbStream = thisExe.GetManifestResourceStream(pdbResource);

                                    pdb = StreamUtil.ReadAllBytes(0,
                                    pdbStream);
                                    pdbStream.Close();
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }

                        bool isLoadFromCurrentContext = false;
                        try
                        {
                            if (pdb == null)
                            {
                                thisAssembly = System.Reflection.Assembly.Load(bytesLoad);
                            }
                            else
                            {
                                // If loading with symbols fails, the bytes are loaded again
                                // without them.
                                try
                                {
                                    thisAssembly = System.Reflection.Assembly.Load(bytesLoad, pdb);
                                }
                                catch (Exception)
                                {

                                    thisAssembly = System.Reflection.Assembly.Load(bytesLoad);
                                }

                            }
                        }
                        catch (System.IO.FileLoadException)
                        {

                            // A load failure from memory is retried below from a file on disk.
                            thisAssembly = null;
                            isLoadFromCurrentContext = true;
                        }
                        catch (System.BadImageFormatException)
                        {
                            // Invalid File Format File
                            thisAssembly = null;
                            isLoadFromCurrentContext = true;

                        }

                        // Reached only after loading from memory threw FileLoadException or
                        // BadImageFormatException.
                        if (isLoadFromCurrentContext)
                        {
                            // Problem loading the assembly from memory,
                            // extract byte[] to a temp file and import from there
                            string fileName = GetName(datasetName);

                            string assemblyPath = WriteAssemblyToTempFile(bytesLoad, location, fileName, PackedStrings.ReadPackedString(11202));



                            if (pdb != null)
                            {
                                string pdbPath = WriteAssemblyToTempFile(pdb,
                                    location, fileName, PackedStrings.ReadPackedString(11211));

                            }

                            thisAssembly = System.Reflection.Assembly.LoadFile(assemblyPath);


                        }

                        // Cache the assembly under the matched key, which the lookup above reads, to
                        // avoid excessive Assembly Loading
                        resolveCache[matchedKey] = thisAssembly;
                        // Only the first resource with the matching name is loaded.
                        break;
                    }
                }

            }

            return thisAssembly;
        }


        /// <summary>
        /// Returns the simple name before the first comma. For example, "Lib, Version=1.0" gives
        /// "Lib"; a name without a comma is returned whole.
        /// </summary>
        private static string GetName(string str)
        {
            int i = str.IndexOf(',');
            if (i >= 0)
            {
                str = str.Substring(0, i);
            }
            return str;
        }

        // Cache of loaded assemblies
        private static readonly Hashtable resolveCache = new Hashtable();

        // Will hold names of resources embedded        
        private static readonly Hashtable assemblyNames = new Hashtable();
    }
}
