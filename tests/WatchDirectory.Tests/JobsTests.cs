/*
 * Runs the built program as a child process against a fresh scratch root and checks the lines it
 * prints. Each test waits for the ready line before touching the watched folder, then makes files
 * there. It ends with a sentinel file such as last.pdf, whose printed path marks the point up to
 * which earlier output is collected and compared.
 */
using System.IO;
using Xunit;

namespace WatchDirectory.Tests
{
    public class JobsTests
    {
        /// <summary>
        /// Ready line. Files made before it appears may be seen as already present rather than as
        /// new.
        /// </summary>
        const string Preparado = "Press q to quit.";

        [Fact]
        public void TooFewArgumentsPrintsTheVersion()
        {
            using var raiz = new Raiz();
            // Only three arguments are passed here. The other tests add "remove" as a fourth
            // argument.
            using var programa = new ProgramaEnMarcha(raiz.Tmp, raiz.Config, raiz.Vigilada, "false", "pdf");
            // Matches a last line such as "WatchDirectory v.1.2.3". Nothing may follow the third
            // number.
            Assert.Matches(@" v\.\d+\.\d+\.\d+$", programa.Siguiente());
            // Termina is true only if the child exits within the 30-second wait.
            Assert.True(programa.Termina(ProgramaEnMarcha.Espera));
        }

        [Fact]
        public void MissingFolderIsReported()
        {
            using var raiz = new Raiz();
            string carpeta = Path.Combine(raiz.Ruta, "missing");
            // This folder is never created, so the program must report it and exit.
            using var programa = new ProgramaEnMarcha(raiz.Tmp, raiz.Config, carpeta, "false", "pdf", "remove");
            programa.EsperaLinea("ERROR: No existe el directorio: " + carpeta);
            Assert.True(programa.Termina(ProgramaEnMarcha.Espera));
        }

        [Fact]
        public void ChosenTypesInTheFolderArePrintedOnceAndQStops()
        {
            using var raiz = new Raiz();
            Directory.CreateDirectory(Path.Combine(raiz.Vigilada, "sub"));
            using var programa = new ProgramaEnMarcha(raiz.Tmp, raiz.Config, raiz.Vigilada, "false", "pdf,mm,txt", "remove");
            programa.EsperaLinea(Preparado);

            // Expected output in creation order. With the type list "pdf,mm,txt", photo.jpg is
            // expected to print as well.
            string[] impresos = { raiz.Fichero("a.pdf", 1000), raiz.Fichero("photo.jpg", 1000), raiz.Fichero("notes.txt", 1000) };
            // Only 200 bytes, against 1000 for the printed files. This file is expected not to
            // print.
            raiz.Fichero("small.pdf", 200);
            // With the flag "false", a file in a subfolder is expected not to print. The next test
            // passes "true" and gets sub/a.pdf.
            raiz.Fichero(Path.Combine("sub", "b.pdf"), 1000);
            raiz.Fichero("c.xyz", 1000);
            // Every line before last.pdf's path must be exactly the three expected paths, in
            // order, with no extras.
            var lineas = programa.EsperaLinea(raiz.Fichero("last.pdf", 1000));

            Assert.Equal(impresos, lineas);
            programa.Escribe("q");
            // After q arrives on stdin, the program prints this line followed by the watched
            // folder, then exits.
            programa.EsperaLinea("ParandoMonitorizacion:::: " + raiz.Vigilada);
            Assert.True(programa.Termina(ProgramaEnMarcha.Espera));
        }

        [Fact]
        public void ExcludedFoldersAreNotPrinted()
        {
            using var raiz = new Raiz();
            string tmp = Directory.CreateDirectory(Path.Combine(raiz.Vigilada, "tmp")).FullName;
            // These two folders are passed as the child's TMPDIR and XDG_CONFIG_HOME. Files under
            // tmp and under home are expected not to print.
            string config = Directory.CreateDirectory(Path.Combine(raiz.Vigilada, "home", ".config")).FullName;
            // A subfolder made after the start may get its watch only after its first file.
            Directory.CreateDirectory(Path.Combine(raiz.Vigilada, "sub"));
            Directory.CreateDirectory(Path.Combine(raiz.Vigilada, "$Recycle.Bin"));
            using var programa = new ProgramaEnMarcha(tmp, config, raiz.Vigilada, "true", "pdf", "remove");
            programa.EsperaLinea(Preparado);

            string impreso = raiz.Fichero(Path.Combine("sub", "a.pdf"), 1000);
            raiz.Fichero(Path.Combine("tmp", "b.pdf"), 1000);
            raiz.Fichero(Path.Combine("$Recycle.Bin", "c.pdf"), 1000);
            raiz.Fichero(Path.Combine("home", "d.pdf"), 1000);

            Assert.Equal(new[] { impreso }, programa.EsperaLinea(raiz.Fichero("last.pdf", 1000)));
        }

        [Fact]
        public void LockedOfficeFileIsPrintedOnceReleased()
        {
            using var raiz = new Raiz();
            using var programa = new ProgramaEnMarcha(raiz.Tmp, raiz.Config, raiz.Vigilada, "false", "mo,pdf", "remove");
            programa.EsperaLinea(Preparado);

            string documento = Path.Combine(raiz.Vigilada, "x.doc");
            string temporal = raiz.Fichero("x.tmp", 1000);
            // The file is held open with FileShare.None. It is then renamed to x.doc while still
            // held.
            using (var abierto = new FileStream(temporal, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                File.Move(temporal, documento);
                // last.pdf is the first line printed, so x.doc is withheld while the handle is
                // open.
                Assert.Empty(programa.EsperaLinea(raiz.Fichero("last.pdf", 1000)));
            }
            // Once the handle closes, x.doc must be the very next line.
            Assert.Empty(programa.EsperaLinea(documento));
        }

        [Fact]
        public void DocumentIsHeldUntilItsOwnerFileIsDeleted()
        {
            using var raiz = new Raiz();
            using var programa = new ProgramaEnMarcha(raiz.Tmp, raiz.Config, raiz.Vigilada, "false", "mo", "remove");
            programa.EsperaLinea(Preparado);

            // "informe1" drops its first two characters in the owner file's name; "a" keeps them all.
            foreach (var (propietario, nombre, marca) in new[] { ("~$forme1.docx", "informe1.docx", "m1.rtf"), ("~$a.xlsx", "a.xlsx", "m2.rtf") })
            {
                string fichPropietario = raiz.Fichero(propietario, 100);
                string documento = Path.Combine(raiz.Vigilada, nombre);
                // The document appears by a rename from a .tmp file while its owner file exists.
                File.Move(raiz.Fichero("doc.tmp", 1000), documento);
                Assert.Empty(programa.EsperaLinea(raiz.Fichero(marca, 1000)));
                // Deleting the owner file must release the document as the next printed line.
                File.Delete(fichPropietario);
                Assert.Empty(programa.EsperaLinea(documento));
            }
        }

        [Fact]
        public void DeletedOpenOfficeLockFilePrintsItsDocument()
        {
            using var raiz = new Raiz();
            string documento = raiz.Fichero("hoja.ods", 1000);
            // Both files exist before start. Only deleting the lock file makes the document print.
            string bloqueo = raiz.Fichero(".~lock.hoja.ods#", 100);
            using var programa = new ProgramaEnMarcha(raiz.Tmp, raiz.Config, raiz.Vigilada, "false", "oo", "remove");
            programa.EsperaLinea(Preparado);

            File.Delete(bloqueo);
            Assert.Empty(programa.EsperaLinea(documento));
        }

        [Fact]
        public void HeldCompanionFileEndsTheProgramOnceReleased()
        {
            using var raiz = new Raiz();
            string compartido = Path.Combine(raiz.Tmp, "companion.lock");
            // The file is held exclusively and its path is passed as the extra last argument.
            using var abierto = new FileStream(compartido, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            using var programa = new ProgramaEnMarcha(raiz.Tmp, raiz.Config, raiz.Vigilada, "false", "pdf", "remove", compartido);
            programa.EsperaLinea(Preparado);

            // Seven seconds is long enough to show the program keeps running while the file is
            // held.
            Assert.False(programa.Termina(System.TimeSpan.FromSeconds(7)));
            abierto.Dispose();
            // Releasing the handle must end the program within the wait.
            Assert.True(programa.Termina(ProgramaEnMarcha.Espera));
        }
    }
}
