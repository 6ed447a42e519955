using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace WatchDirectory.Tests
{
    /// <summary>
    /// The built program started as a child process with its arguments and a redirected stdin.
    /// Its TMPDIR and XDG_CONFIG_HOME lie inside the test's own scratch root.
    /// </summary>
    sealed class ProgramaEnMarcha : IDisposable
    {
        public static readonly TimeSpan Espera = TimeSpan.FromSeconds(30);

        readonly Process proceso = new Process();
        readonly BlockingCollection<string> lineas = new BlockingCollection<string>();

        public ProgramaEnMarcha(string tmpDir, string configDir, params string[] args)
        {
            proceso.StartInfo.FileName = "dotnet";
            proceso.StartInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "WatchDirectory.dll"));
            foreach (string arg in args)
                proceso.StartInfo.ArgumentList.Add(arg);
            proceso.StartInfo.Environment["TMPDIR"] = tmpDir;
            proceso.StartInfo.Environment["XDG_CONFIG_HOME"] = configDir;
            proceso.StartInfo.RedirectStandardInput = true;
            proceso.StartInfo.RedirectStandardOutput = true;
            proceso.StartInfo.UseShellExecute = false;
            proceso.OutputDataReceived += (s, e) => { if (e.Data != null) lineas.Add(e.Data); };
            proceso.Start();
            proceso.BeginOutputReadLine();
        }

        public string Siguiente() => lineas.TryTake(out string linea, Espera) ? linea : null;

        /// <summary>Returns every line printed before <paramref name="esperada"/>, which must follow.</summary>
        public List<string> EsperaLinea(string esperada)
        {
            var anteriores = new List<string>();
            string linea;
            while ((linea = Siguiente()) != null)
            {
                if (linea == esperada)
                    return anteriores;
                anteriores.Add(linea);
            }
            throw new Xunit.Sdk.XunitException("Not printed: " + esperada + "; printed: " + string.Join(" | ", anteriores));
        }

        public void Escribe(string texto)
        {
            proceso.StandardInput.WriteLine(texto);
            proceso.StandardInput.Flush();
        }

        public bool Termina(TimeSpan tiempo) => proceso.WaitForExit(tiempo);

        public void Dispose()
        {
            if (!proceso.HasExited)
                proceso.Kill(true);
            proceso.Dispose();
        }
    }

    /// <summary>
    /// A scratch root with the child's temp and config folders and a watched folder outside them.
    /// The config folder is not made, as for a user who has no ~/.config.
    /// </summary>
    sealed class Raiz : IDisposable
    {
        public readonly string Ruta = Path.Combine(Path.GetTempPath(), "wd-" + Guid.NewGuid().ToString("N"));
        public string Tmp => Directory.CreateDirectory(Path.Combine(Ruta, "tmp")).FullName;
        public string Config => Path.Combine(Ruta, "home", ".config");
        public string Vigilada => Directory.CreateDirectory(Path.Combine(Ruta, "watch")).FullName;

        public string Fichero(string relativa, int bytes)
        {
            string ruta = Path.Combine(Vigilada, relativa);
            Directory.CreateDirectory(Path.GetDirectoryName(ruta));
            File.WriteAllBytes(ruta, new byte[bytes]);
            return ruta;
        }

        public void Dispose()
        {
            try { Directory.Delete(Ruta, true); } catch (IOException) { }
        }
    }
}
