/*
 * Turns file-system events in one watched directory into a stream of document paths on standard
 * output. The watcher's handlers only queue "path:ChangeType" strings. One consumer thread drains
 * the queue, filters each path by excluded folders, the chosen extensions, size and lock state,
 * and prints it through muestraSalida. Office "~$" files and OpenOffice ".~lock." files are
 * tracked so that a save is reported when the lock goes away, with one-second timers polling
 * documents that are still locked. An optional file given as the sixth argument is polled every
 * three seconds, and the process exits once that file can be opened exclusively.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;


namespace WatchDirectory
{
    class Program
    {
        static private String[] pdfExtension = new String[] { ".pdf" };
        /// <summary>
        /// Serves both as a group picked with a token containing "mo" and as the test for "~$"
        /// files and for which lock check IsFileLocked uses.
        /// </summary>
        static private String[] microsoftExtension = new String[] {
                       ".doc", ".dot", ".docx", ".docm", ".dotx", ".dotm",
                       ".xls", ".xlt", ".xlsx", ".xlsm", ".xltx", ".xltm", ".xlsb",
                       ".ppt", ".pot", ".pptx", ".pptm", ".potx", ".potm", ".ppsx", ".ppsm",
                       ".vsd", ".rtf"};

        static private String[] openOfficeExtension = new String[] {
                       ".odt", ".ods",".odp" };

        /// <summary>
        /// The group picked by a token containing "mm" in the extension list.
        /// </summary>
        static private String[] exifToolSupportFormat = new String[] {
                        ".avi", ".divx", ".djvu", ".djv", ".fla", ".flv", ".la", ".ofr", ".pac", ".swf", ".wav", ".wv", ".wma", ".wmv",
                        ".3g2", ".3gp2", ".3gp", ".3gpp", ".dvb", ".f4a", ".f4b", ".f4p", ".f4v", ".m4a", ".m4b",
                        ".m4p", ".m4v", ".mov", ".qt", ".mp3", ".mp4", ".mqv", ".qtif", ".qti", ".qif",".dcp",".exv", ".gif",
                        ".hdp", ".wdp", ".jxr",".jp2", ".icc", ".icm", ".jpf", ".j2k", ".jpm", ".jpx",
                        ".jpeg",".jpg", ".jpe",".mie",".mos",".mpo",".png", ".jng",".mng",".psd",".psb",".thm",
                        ".tiff",".tif", ".vrd",".ai", ".ait", ".eps", ".epsf", ".ps", ".arw", ".cr2",".crw", ".dng",
                        ".fff",".ciff",".cs1",".erf",".iiq",".mef",".mrw",".nef",".nrw",".orf",".pef",".raf",
                        ".raw",".rw2",".rwl",".sr2",".srw", ".x3f", ".exif", ".ind",".indd",".indt",".xmp",
                        ".3fr", ".asf", ".btf", ".dcr", ".eip", ".fpx", ".inx", ".j2c", ".jpc", ".k25", ".kdc", ".miff", ".mif", ".pict", ".pct", ".psp", ".pspimage", ".riff", ".rif", ".rwz", ".srf", ".webp", ".xcf"};

        static private String[] zipExtension = new String[]{ ".zip" };

        static bool removeMetadata = true;
        /// <summary>
        /// Keeps the console read loop in Run going; set to false only after 'q' is read.
        /// </summary>
        static bool continuar = true;

        static string tmpDIR = Path.GetTempPath();
        /// <summary>
        /// The parent of the roaming application-data folder, so isExcludedDir matches everything
        /// under it, roaming and local alike.
        /// </summary>
        static string appData = Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.DoNotVerify)).FullName;
        static string winDIR = Environment.GetFolderPath(Environment.SpecialFolder.Windows).ToLower();
        static string internetCacheDIR = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
        static string programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
		static string recycleBinDIR = "$recycle.bin";

        /// <summary>
        /// Last printed path and the time it was printed, used by muestraSalida to drop repeats
        /// within one second. The consumer thread and the timer threads both update them.
        /// </summary>
        static string ultimoFicheroImpreso = "";
        static DateTime anterior = DateTime.Now;

        /// <summary>
        /// Maps a small "~$" file path to the document it belongs to, or to "" until IsFileLocked
        /// links them. Only the consumer thread touches it.
        /// </summary>
        static private Dictionary<string, string> ficherosAbiertosOffice2016 = new Dictionary<string, string>();
        /// <summary>
        /// Keys are documents that a one-second timer is polling until they unlock.
        /// </summary>
        static private ConcurrentDictionary<string, string> ficherosAbiertosOffice97 = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Filled by the watcher handlers and drained by coleccionFicherosModificados;
        /// CompleteAdding ends that drain.
        /// </summary>
        static BlockingCollection<string> processCollection = new BlockingCollection<string>();

        static string version = "MetaClean Directory Monitor v.1.4.5";

        /// <summary>
        /// Set by OnError for any error other than a buffer overflow.
        /// </summary>
        static bool error_ocurrido = false;

        static void Main(string[] args)
        {
            // Run returns after 'q' is read, after a failed argument check or after a watcher
            // error found at start-up.
            Run();
            GC.Collect();
        }

        /// <summary>
        /// Arguments, after the program path in slot 0: directory, include-subdirectories flag,
        /// extension list, metadata mode and an optional file whose lock keeps the process alive.
        /// </summary>
        public static void Run()
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;

            String[] args = Environment.GetCommandLineArgs();

            // With fewer than four user arguments, only the version line is printed.
            if (args.Length < 5)
            {
                Console.WriteLine(version);
                return;
            }

            //Comprobaciones sobre los parámetros de entrada
            if (!Directory.Exists(args[1]))
            { //Directorio a monitorizar invalido
                Console.WriteLine("ERROR: No existe el directorio: " + args[1]);
                Environment.Exit(0);
            }
            else if (args.Length == 6)
            {//Activación de la monitorización del programa MetaCleanSync
                System.IO.FileInfo fichero = new System.IO.FileInfo(args[5]);
                if (fichero.Exists)
                    metaCleanSyncActivo(args[5]);
            }

            watcher = new FileSystemWatcher();
            watcher.Path = args[1];
            // Any value containing "true" in any case turns on subdirectories.
            watcher.IncludeSubdirectories = args[2].ToLower().Contains("true");
            removeMetadata = args[4].ToLower().Contains("remove");
            extensionsArray = ExtensionesFichero(args[3]);

            // Only file-name and last-write changes raise events.
            watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            watcher.Filter = "*.*";
            // A 64 KB buffer holds more events before the watcher reports an overflow through
            // OnError.
            watcher.InternalBufferSize = 65536;

            // Handlers only enqueue, so the sleeps and lock checks run on the consumer thread, not
            // on the watcher's callback thread.
            watcher.Changed += new FileSystemEventHandler(OnChanged);
            watcher.Created += new FileSystemEventHandler(OnChanged);
            watcher.Deleted += new FileSystemEventHandler(OnChanged);
            watcher.Renamed += new RenamedEventHandler(OnRenamed);
            watcher.Error += new ErrorEventHandler(OnError);

            watcher.EnableRaisingEvents = true;

            // A new Thread is a foreground thread by default, so the process stays up until its
            // consuming loop ends after CompleteAdding.
            Thread collectionProcess = new Thread(coleccionFicherosModificados);
            collectionProcess.Start();

            // The flag is read once, at this point, just after events start.
            if (error_ocurrido)
            {
                Console.WriteLine("ParandoMonitorizacion:::: " + args[1]);
                watcher.Dispose();
                continuar = false;
                processCollection.CompleteAdding();
                return;
            }
            Console.WriteLine("Press q to quit.");

            do
            {
                int i = Console.Read();
                // Any other input than 'q' is ignored and the loop keeps reading.
                if (i == 'q')
                {
                    Console.WriteLine("ParandoMonitorizacion:::: " + args[1]);
                    watcher.Dispose();
                    continuar = false;
                    // Lets the consumer finish the items already queued and then leave its loop.
                    processCollection.CompleteAdding();
                }
            } while (continuar);
        }

        /// <summary>
        /// Runs on its own thread and handles one queued event at a time. The event type picks the
        /// checks, and a path that passes them goes to muestraSalida.
        /// </summary>
        static void coleccionFicherosModificados()
        {
            foreach (String datos in processCollection.GetConsumingEnumerable())
            {
                try
                {
                    // The last ':' splits the entry, so "C:\docs\a.pdf:Created" gives
                    // "C:\docs\a.pdf", and the drive colon stays in the path.
                    string fichMod = datos.Substring(0, datos.LastIndexOf(':'));
                    if (isExcludedDir(fichMod))
                        continue;

                    FileInfo fichModInfo = new FileInfo(fichMod);

                    int posEvento = datos.LastIndexOf(':') + 1;
                    int sizeEvento = datos.Length - posEvento;

                    string tipoExtension = fichModInfo.Extension.ToLower();
                    string tipoEvento = datos.Substring(posEvento, sizeEvento).ToLower();

                    if (tipoEvento.Contains("renamed"))
                    {
                        //Fichero Renombrado

                        if (((File.GetAttributes(fichMod) & FileAttributes.Directory) != FileAttributes.Directory)
                            && extensionsArray.Any(tipoExtension.Equals) && fichModInfo.Length > 500 && !IsFileLocked(fichModInfo))
                        {
                            muestraSalida(fichModInfo);
                        }
                    }
                    else if (tipoEvento.Contains("created"))
                    {
                        //Fichero o Directorio Creado
                        if (extensionsArray.Any(tipoExtension.Equals))
                    	{
                        	// Length throws for a file that no longer exists, which also drops the
                        	// event.
                        	if (fichModInfo.Length > 500)
	                            muestraSalida(fichModInfo);
    	                    else if (fichModInfo.Name.StartsWith("~$") && microsoftExtension.Any(tipoExtension.Equals)){
                                try
                                {
                                    ficherosAbiertosOffice2016.Add(fichMod, "");
                                }
                                catch (ArgumentException) { }
                            }
                        }
                    }
                    else if (tipoEvento.Contains("changed"))
                    {
                        //Fichero Modificado
                        if (fichModInfo.Exists && extensionsArray.Any(tipoExtension.Equals) && fichModInfo.Length > 500 && !IsFileLockedSimple(fichModInfo))
                        {
                            muestraSalida(fichModInfo);
                        }
                    }
                    else if (tipoEvento.Contains("deleted"))
                    {
                        // OpenOffice lock files are named ".~lock." + document name + "#".
                        if ((fichModInfo.Name.StartsWith(".~lock.")) && (fichModInfo.Name.EndsWith("#")))
                        {
                            //Simulamos excepcion de Microsoft, en openOffice al guardar fichero se borra dicho archivo.
                            if (openOfficeExtension.Any(tipoExtension.Substring(0, tipoExtension.Length - 1).Equals))
                            {
                                // Waits half a second, and then reports the document only if the
                                // lock file has not reappeared.
                                Thread.Sleep(500);
                                if (!fichModInfo.Exists)
                                {
                                    try
                                    {
                                        // Seven is the length of ".~lock.", so
                                        // ".~lock.report.odt#" yields "report.odt" in the same
                                        // directory.
                                        int index = 7;
                                        int longitud = (fichModInfo.Name.LastIndexOf("#") - index);
                                        muestraSalida(new FileInfo(fichModInfo.DirectoryName + Path.DirectorySeparatorChar + fichModInfo.Name.Substring(index, longitud)));
                                    }
                                    catch (Exception) { }
                                }
                                // Any deleted OpenOffice lock file stops here, whether or not a
                                // document was printed.
                                continue;
                            }
                        }

                        if (fichModInfo.Name.StartsWith("~$"))
                        {
                            //Simulamos excepcion de Microsoft, en Office2016 al guardar fichero se borra el fichero temporal creado al bloquear el acceso al fichero
                            //en vez de modificar el dateLastModified del temporal
                            if (microsoftExtension.Any(tipoExtension.Equals))
                            {
                                String nombreFichero = "";
                                // A registered "~$" entry is removed on deletion, but a path is
                                // printed only if IsFileLocked has linked a document to it.
                                if (!(ficherosAbiertosOffice2016 is null) && ficherosAbiertosOffice2016.Count > 0 && ficherosAbiertosOffice2016.TryGetValue(fichMod, out nombreFichero))
                                {
                                    ficherosAbiertosOffice2016.Remove(fichMod);
                                    if (nombreFichero.Length > 0)
                                    {
                                        muestraSalida(new FileInfo(nombreFichero));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception) { }
				
            }
        }

        static FileSystemWatcher watcher;
        static String[] extensionsArray;

        // Define the event handlers.
        private static void OnChanged(object source, FileSystemEventArgs e)
        {
            try
            {
                    // ChangeType prints as its enum name, e.g. "Changed", which the consumer
                    // matches in lower case.
                    processCollection.Add(e.FullPath + ":" + e.ChangeType);
            }
            catch (IOException) { }
        }
        private static void OnRenamed(object source, RenamedEventArgs e)
        {
            try
            {
                processCollection.Add(e.FullPath + ":" + e.ChangeType);
            }
            catch (IOException) { }
        }

        /// <summary>
        /// An overflow only prints a message, and events may have been lost. Any other error also
        /// sets error_ocurrido.
        /// </summary>
        private static void OnError(object source, ErrorEventArgs e)
        {
            Exception ex = e.GetException();

            if (ex.GetType() == typeof(InternalBufferOverflowException))
            {

                Console.WriteLine("The file system watcher experienced an internal buffer overflow: " + e.GetException().Message);

            }
            else
            {

                Console.WriteLine("The FileSystemWatcher has detected an error: " + e.GetException().Message);
                error_ocurrido = true;
            }
        }

        /// <summary>
        /// The one place that writes a path to standard output. A path that occurs within the last
        /// printed path is skipped if less than a second has passed.
        /// </summary>
        private static void muestraSalida (FileInfo fichero){
            var now = DateTime.Now;
            double duracion = (now - anterior).TotalSeconds;

            if (ultimoFicheroImpreso.Contains(fichero.FullName) && duracion < 1) {
                return;
            }

            // Read-only files are skipped without updating the repeat state.
            if (fichero.IsReadOnly)
            {
                return;
            }

            ultimoFicheroImpreso = fichero.FullName;
            anterior = now;
            Console.WriteLine(fichero.FullName);
        }

        public static bool isExcludedDir(string dir)
        {
            // The Windows folder and the recycle bin are compared in lower case. The other
            // prefixes are compared with the case kept from the special-folder paths. A special
            // folder that the system does not have reads as "" and excludes nothing.
            if (dir.StartsWith(appData) || (winDIR != "" && dir.ToLower().StartsWith(winDIR)) || 
                dir.StartsWith(tmpDIR) || dir.ToLower().Contains(recycleBinDIR) ||
                (internetCacheDIR != "" && dir.StartsWith(internetCacheDIR)) || (programFiles != "" && dir.StartsWith(programFiles))) 
                    return true;
            return false;
        }

        /// <summary>
        /// Each comma-separated token is matched by substring, in order, against the group names. A
        /// token that matches none becomes "." plus the token in lower case. For example,
        /// "pdf,mo,txt" gives ".pdf", the Office extensions and ".txt".
        /// </summary>
        private static String[] ExtensionesFichero(String tiposFichero){
            List<string> tiposExtensiones = new List<string>();

            string[] valores = tiposFichero.Split(',');
            foreach (string procesar in valores)
			{
                if (procesar.ToLower().Contains("pdf")) {
                   tiposExtensiones.AddRange(pdfExtension);
                   continue;
                }
                // Order matters: "mov" contains "mo" and so selects the Office group, not ".mov".
                if (procesar.ToLower().Contains("mo")){
                    tiposExtensiones.AddRange(microsoftExtension);
                    continue;
                }
                
                if (procesar.ToLower().Contains("oo")){
                    tiposExtensiones.AddRange(openOfficeExtension);
                    continue;
                }

                if (procesar.ToLower().Contains("mm")){
                    tiposExtensiones.AddRange(exifToolSupportFormat);
                    continue;
                }

                if (procesar.ToLower().Contains("zip")){
                    tiposExtensiones.AddRange(zipExtension);
                    continue;
                }
                // Tokens are not trimmed, so " txt" becomes ". txt", which matches no extension.
                tiposExtensiones.Add("." + procesar.ToLower());
            }

            // The HashSet drops entries that occur more than once when groups overlap or repeat.
            return new HashSet<String>(tiposExtensiones).ToArray();
        }
        private static void compruebaBloqueoFichero (FileInfo file)
        {

            try
            {
                // The dictionary key prevents a second timer for a file that is already being
                // polled. A duplicate key makes TryAdd fail, and the method returns. The timers
                // read the dictionary from pool threads, so it is a concurrent one.
                if (!ficherosAbiertosOffice97.TryAdd(file.FullName, file.FullName))
                    return;
            }
            catch (ArgumentException)
            {
                return;
            }
            
            // Polls once a second on pool threads until HandleTimerElapsed closes it.
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Interval = 1000;
            aTimer.Elapsed += (sender, e) => HandleTimerElapsed(sender, e, file,aTimer);
            aTimer.AutoReset = true;
            aTimer.Enabled = true;

            // The Elapsed lambda captures the timer and stops it itself. The timer is closed
            // when the file unlocks, when its entry is gone or when the file is gone.
            GC.KeepAlive(aTimer);
        }
        /// <summary>
        /// Prints the document and stops polling once it opens exclusively while still registered.
        /// Otherwise the timer fires again a second later.
        /// </summary>
        private static void HandleTimerElapsed(Object sender, ElapsedEventArgs e, FileInfo file, System.Timers.Timer aTimer)
        {
            String nombreFichero = "";
            // file.Exists comes from the FileInfo's cached state and is not refreshed here.
            // File.Exists below checks the disk on each tick.
            if (!IsFileLockedSimple(file) && ficherosAbiertosOffice97.TryGetValue(file.FullName, out nombreFichero) && file.Exists)
            {
                ficherosAbiertosOffice97.TryRemove(file.FullName, out nombreFichero);
                aTimer.Stop();
                aTimer.Close();
                muestraSalida(file);
                return;
            }
            // If another path removed the entry, or the file is gone, polling stops without
            // emitting.
            if (!ficherosAbiertosOffice97.TryGetValue(file.FullName, out nombreFichero) || !File.Exists(file.FullName))
            {
                ficherosAbiertosOffice97.TryRemove(file.FullName, out nombreFichero);
                aTimer.Stop();
                aTimer.Close();
            }
        }
        
        /// <summary>
        /// Returns true if either candidate "~$" path was registered by a Created event and still
        /// exists, and stores the document path as its value. The later deletion of that "~$" file
        /// then prints the document.
        /// </summary>
        private static bool isFicheroTemporalOfficeCreadoyBloqueado(string tempWord, string tempOtherOffice, string pathAbsolutoFichero)
        {
            String nombreFichero = "";
            try
            {
                if (!(ficherosAbiertosOffice2016 is null) && ficherosAbiertosOffice2016.Count > 0 && ficherosAbiertosOffice2016.TryGetValue(tempWord, out nombreFichero) && File.Exists(tempWord))
                {
                    ficherosAbiertosOffice2016[tempWord] = pathAbsolutoFichero;
                    return true;
                }
                else if (!(ficherosAbiertosOffice2016 is null) && ficherosAbiertosOffice2016.Count > 0 && ficherosAbiertosOffice2016.TryGetValue(tempOtherOffice, out nombreFichero) && File.Exists(tempOtherOffice))
                {
                    ficherosAbiertosOffice2016[tempOtherOffice] = pathAbsolutoFichero;
                    return true;
                }
                return false;
            }
            catch (ArgumentException)
            {
                // An invalid key counts as locked, so the rename is not reported.
                return true;
            }
        }

        /// <summary>
        /// Decides whether a renamed file is still locked. For Office types it first checks for a
        /// registered "~$" file. For OpenOffice types it checks for the lock file. Office and
        /// similar types then get an exclusive-open test that starts polling when the open fails.
        /// </summary>
        static bool IsFileLocked(FileInfo file)
        {
            string tipofichero = file.Extension.ToLower();
            bool esEvento2016 = true;

            if (microsoftExtension.Any(tipofichero.Equals))
            {
                // For a base name longer than seven characters, e.g. "presupuesto.docx", the first
                // candidate is dir\~$esupuesto.docx. The second is always dir\~$presupuesto.docx.
                string nombreFichParcial = file.Name.Substring(0, file.Name.LastIndexOf("."));
                if (nombreFichParcial.Length < 7) { nombreFichParcial = file.DirectoryName + Path.DirectorySeparatorChar + "~$" + file.Name; }
                if (nombreFichParcial.Length == 7) { nombreFichParcial = file.DirectoryName + Path.DirectorySeparatorChar + "~$" + file.Name.Substring(1); }
                else if (nombreFichParcial.Length > 7) { nombreFichParcial = file.DirectoryName + Path.DirectorySeparatorChar + "~$" + file.Name.Substring(2); }
                string nombreFichCompleto = file.DirectoryName + Path.DirectorySeparatorChar + "~$" + file.Name;

                if (isFicheroTemporalOfficeCreadoyBloqueado(nombreFichParcial, nombreFichCompleto, file.FullName))
                    return true;                
                // Clearing the flag sends every Office extension into the exclusive-open test
                // below, after a 400 ms pause.
                esEvento2016 = false;
                Thread.Sleep(400);
            }
            else if (openOfficeExtension.Any(tipofichero.Equals))
            {
                if (File.Exists(file.DirectoryName + Path.DirectorySeparatorChar + ".~lock." + file.Name + "#"))
                    return true;
            }
            
            // Also reached by any extension containing one of these fragments, even one outside
            // the Office group.
            if (tipofichero.Contains(".doc") || tipofichero.Contains(".dot") || tipofichero.Contains(".ppt") ||
                    tipofichero.Contains(".pot") || tipofichero.Contains(".xls") || tipofichero.Contains(".xlt") ||
                    tipofichero.Contains(".vsd") || !esEvento2016)
            {
                FileStream stream = null;

                try
                {
                    stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                    return false;
                }
                catch (IOException)
                {
                    // The failed open hands the file to the one-second poller, which prints it
                    // once it unlocks.
                    compruebaBloqueoFichero(file);
                    return true;
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
            
            // Other types, and OpenOffice files without a lock file, count as locked only if the
            // FileInfo reports the file as missing.
            return !file.Exists;
        }
        /// <summary>
        /// Waits 50 ms, then tries an exclusive read-write open. An IOException, which includes a
        /// missing file, means locked. Any other exception means not locked.
        /// </summary>
        private static bool IsFileLockedSimple(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                System.Threading.Thread.Sleep(50);
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }
        /// <summary>
        /// Polls the given file every three seconds, so the monitor runs only while that file stays
        /// locked.
        /// </summary>
        private static void metaCleanSyncActivo(String file)
        {
            FileInfo fichero;
            try {
                fichero = new FileInfo(file);
            }
            catch (ArgumentException) {
                return;
            }
            
            System.Timers.Timer aTimer = new System.Timers.Timer();
            aTimer.Interval = 3000;
            aTimer.Elapsed += (sender, e) => checkMetaCleanSync(sender, e, fichero, aTimer);
            aTimer.AutoReset = true;
            aTimer.Enabled = true;

            GC.KeepAlive(aTimer);
        }
        /// <summary>
        /// Once the file opens exclusively, the watcher and queue are shut down and the process
        /// exits with code 0 from the timer thread.
        /// </summary>
        private static void checkMetaCleanSync(Object sender, ElapsedEventArgs e, FileInfo file, System.Timers.Timer aTimer)
        {
            if (!IsFileLockedSimple(file))
            {
                aTimer.Stop();
                aTimer.Close();
                watcher.Dispose();
                processCollection.CompleteAdding();
                System.Environment.Exit(0);
            }
        }
    }
}
