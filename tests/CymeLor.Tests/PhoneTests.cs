/*
 * Runs the app end to end by feeding Program.Main a script of input lines, then checks the printed
 * screens and alerts and what the database holds afterwards. Each Run call is one app start, and a
 * ScanQr tap makes the scanner read the next line as a picture path. Read fetches records from the
 * database named by CYMELOR_DATABASE_URL, and the tests that send write real records under today's
 * date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using CymeLor.Phone;
using Xunit;

namespace CymeLor.Tests
{
    // Drives the app through the phone stand-in's own entry; each test has a preference store of its own.
    public class PhoneTests
    {
        /// <summary>
        /// Captured once when the class loads, so the unreachable-database test can restore the
        /// variable from this copy in finally.
        /// </summary>
        static readonly string Database = Environment.GetEnvironmentVariable("CYMELOR_DATABASE_URL");
        static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets an empty temp folder as
        /// the local data root that holds the preference file.
        /// </summary>
        public PhoneTests() =>
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName);

        static string Run(params string[] lines)
        {
            var output = new StringWriter();
            // Main reads until null or quit, so input ends right after the last joined line.
            Console.SetIn(new StringReader(string.Join("\n", lines)));
            Console.SetOut(output);
            Program.Main();
            return output.ToString();
        }

        /// <summary>
        /// Main shows a screen before reading any input and Show starts each one with ----, so the
        /// last occurrence marks the final screen.
        /// </summary>
        static string LastScreen(string output) => output.Substring(output.LastIndexOf("----"));

        /// <summary>
        /// A label with no picture file, such as missing, makes loading fail with
        /// FileNotFoundException.
        /// </summary>
        static string Picture(string label) => Path.Combine(AppContext.BaseDirectory, label + ".png");

        /// <summary>
        /// Firebase REST returns the node at a path plus .json; an empty path reads the whole
        /// Servicios node.
        /// </summary>
        static string Read(string path) => Http.GetStringAsync($"{Database}Servicios/{path}.json").Result;

        [Fact]
        public void ChoosingAServiceHighlightsThatButtonAlone()
        {
            // Toner is tapped first, so the check shows that an earlier choice reverts once
            // another is tapped.
            var screen = LastScreen(Run("tap Toner", "tap Correctivo"));

            Assert.Contains("[Correctivo] #FFAB2C29 #FFFFFFFF", screen);
            Assert.Contains("[Configuración] #FFFFFFFF #FF711E1C", screen);
            Assert.Contains("[Toner] #FFFFFFFF #FF711E1C", screen);
        }

        [Fact]
        public void SendStoresEachRequestUnderTodayAndItsLabel()
        {
            var output = Run("tap Correctivo", "tap ScanQr", Picture("CYM-0001"), "type boxName Ana López",
                "type PhoneNumber 5512345678", "type Comments No imprime", "tap Enviar Solicitud de Servicio",
                "tap Toner", "tap ScanQr", Picture("CYM-0002"), "type Comments Sin toner", "tap Enviar Solicitud de Servicio");

            // Splitting gives one more piece than there are notices, so subtracting one counts
            // them.
            Assert.Equal(2, output.Split("<Aviso> Se ha agendado un Servicio de mantenimiento").Length - 1);
            var today = DateTime.Now.ToString("dd_MM_yyyy");
            var first = JsonSerializer.Deserialize<Dictionary<string, string>>(Read($"{today}/CYM-0001"));
            // Fecha carries a time after the date, so only its date prefix is compared before it
            // is removed.
            Assert.StartsWith(DateTime.Now.ToString("dd/MM/yyyy, "), first["Fecha"]);
            first.Remove("Fecha");
            // Correctivo is stored as 0 and, below, Toner as 2.
            Assert.Equal(new Dictionary<string, string> {
                ["QRname"] = "CYM-0001", ["Servicios"] = "0", ["Nombre"] = "Ana López",
                ["Comentarios"] = "No imprime", ["Telefono"] = "5512345678", ["Estado"] = "Sin Atender" }, first);
            var second = JsonSerializer.Deserialize<Dictionary<string, string>>(Read($"{today}/CYM-0002"));
            Assert.Equal(("2", "Sin toner"), (second["Servicios"], second["Comentarios"]));
        }

        [Fact]
        public void SendWithNothingTypedStoresEmptyFields()
        {
            var output = Run("tap Toner", "tap ScanQr", Picture("CYM-0002"), "tap Enviar Solicitud de Servicio");

            Assert.Contains("<Aviso> Se ha agendado un Servicio de mantenimiento", output);
            var stored = JsonSerializer.Deserialize<Dictionary<string, string>>(Read(DateTime.Now.ToString("dd_MM_yyyy") + "/CYM-0002"));
            Assert.Equal(("", "", ""), (stored["Nombre"], stored["Comentarios"], stored["Telefono"]));
        }

        [Fact]
        public void SendWithTheDatabaseUnreachableShowsTheErrorAndNoNotice()
        {
            // Points the app at a local port that is expected to refuse the connection, so the
            // send fails and the app shows an Error alert.
            Environment.SetEnvironmentVariable("CYMELOR_DATABASE_URL", "http://127.0.0.1:9/");
            try
            {
                var output = Run("tap Toner", "tap ScanQr", Picture("CYM-0002"), "type boxName Ana",
                    "type PhoneNumber 5512345678", "type Comments Sin toner", "tap Enviar Solicitud de Servicio");

                Assert.Contains("<Error> System.Net.Http.HttpRequestException", output);
                Assert.DoesNotContain("<Aviso>", output);
            }
            finally
            {
                Environment.SetEnvironmentVariable("CYMELOR_DATABASE_URL", Database);
            }
        }

        [Fact]
        public void SendWithNoServiceAndNoLabelShowsBothAlertsAndStoresNothing()
        {
            var before = Read("");

            var output = Run("tap Enviar Solicitud de Servicio");

            var service = output.IndexOf("<Alerta> Seleccione un tipo de servicio [Aceptar]");
            // A low bound of 0 requires the service alert to be found, and the high bound requires
            // it to come before the label alert; if the label alert is missing, IndexOf gives -1
            // and the check fails.
            Assert.InRange(service, 0, output.IndexOf("<Alerta> Capture la etiqueta con el QR de la máquina [Aceptar]"));
            Assert.Equal(before, Read(""));
        }

        [Fact]
        public void ScanShowsTheLabelOfEachPicture()
        {
            var output = Run("tap ScanQr", Picture("CYM-0001"), "tap ScanQr", Picture("CYM-0002"));

            Assert.Contains("txtResultado: CYM-0001", output);
            Assert.Contains("txtResultado: CYM-0002", LastScreen(output));
        }

        [Fact]
        public void BackingOutOrAnUnreadablePictureKeepsTheLabel()
        {
            // An empty line backs out of the scanner and the missing picture fails to load; in
            // both cases the earlier label stays shown.
            var output = Run("tap ScanQr", Picture("CYM-0001"), "tap ScanQr", "", "tap ScanQr", Picture("missing"));

            Assert.Contains("<Error> System.IO.FileNotFoundException", output);
            Assert.Contains("txtResultado: CYM-0001", LastScreen(output));
        }

        [Theory]
        [InlineData("5512345678", "5512345678")]
        [InlineData("5512345678\ntype PhoneNumber 55", "5512345678")]
        [InlineData("55", "( Ingrese telefono con lada)")]
        public void NameAndTenDigitPhoneComeBackAtTheNextStart(string typed, string shown)
        {
            Run("type boxName Ana", "type PhoneNumber " + typed);

            // A second start against the same preference file, so only stored values can reappear.
            var screen = Run("quit");

            Assert.Contains("boxName: Ana", screen);
            // The newline stops a longer value from matching as a prefix; a phone that isn't kept
            // leaves the field empty, so its placeholder shows.
            Assert.Contains("PhoneNumber: " + shown + "\n", screen);
        }
    }
}
