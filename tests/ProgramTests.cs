/*
 * Tests velrovan.Program in two ways: its private static methods are called through reflection,
 * and its startup is checked by running a copy of the program as a separate process. Each test
 * works in its own new temporary folder. The INI reader and the config updater are checked on
 * small files written by the tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using Xunit;

namespace velrovan.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// This is the same connection name that Form1 reads, so the updater must change this
        /// entry.
        /// </summary>
        private const string NomeConexao = "velrovan.Properties.Settings.SOLRATOR_ConnectionString";

        private static string NovaPasta()
        {
            string pasta = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        // Chama um método privado de Program e repassa a exceção que ele lançar
        private static object Chamar(string metodo, params object[] argumentos)
        {
            try
            {
                return typeof(Form1).Assembly.GetType("velrovan.Program")
                    .GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, argumentos);
            }
            catch (TargetInvocationException e)
            {
                // Unwraps the reflection wrapper so that Assert.Throws sees the real exception
                // type, such as FileNotFoundException.
                throw e.InnerException;
            }
        }

        [Fact]
        public void Inicio_GravaOBancoDoIniNoConfigDoExe()
        {
            string pasta = NovaPasta();
            string exe = typeof(Form1).Assembly.Location;
            string config = Path.Combine(pasta, "velrovan.exe.config");
            File.Copy(exe, Path.Combine(pasta, "velrovan.exe"));
            File.Copy(exe + ".config", config);
            File.WriteAllText(Path.Combine(pasta, @"C:\ProgramData\SOLRATOR\solrator.ini"), "[SQL Server]\nBanco=BANCO_INICIO\n");

            // Runs the copied exe under mono, with the temporary folder as its working directory.
            var inicio = new ProcessStartInfo("mono", "velrovan.exe") { WorkingDirectory = pasta, UseShellExecute = false };
            using (var processo = Process.Start(inicio))
            {
                var limite = DateTime.Now.AddMinutes(1);
                // Checks the config every 200 ms for up to one minute. The test does not wait for
                // the process to exit, and kills it afterwards if it is still running.
                while (!File.ReadAllText(config).Contains("Initial Catalog=BANCO_INICIO") && DateTime.Now < limite)
                {
                    Thread.Sleep(200);
                }
                if (!processo.HasExited)
                {
                    processo.Kill();
                }
            }
            Assert.Contains("Initial Catalog=BANCO_INICIO", File.ReadAllText(config));
        }

        [Fact]
        public void LerBancoDoIni_SoASessaoSqlServer()
        {
            string ini = Path.Combine(NovaPasta(), "a.ini");
            // The Banco key under [Geral] must be ignored. The section header and the value are
            // trimmed, so "  Banco=  CERTO  " gives "CERTO".
            File.WriteAllText(ini, "[Geral]\nBanco=ERRADO\n [SQL Server] \n  Banco=  CERTO  \n");
            Assert.Equal("CERTO", Chamar("LerBancoDoIni", ini));

            File.WriteAllText(ini, "[SQL Server]\nServidor=x\n[Geral]\nBanco=ERRADO\n");
            // A [SQL Server] section with no Banco key gives null, even when a later section has
            // one.
            Assert.Null(Chamar("LerBancoDoIni", ini));

            Assert.Throws<FileNotFoundException>(() => Chamar("LerBancoDoIni", ini + ".nao"));
        }

        // Grava um config com outra entrada e a entrada de nome dado, atualiza e devolve as duas conexões
        private static string[] Atualizar(string nome, string conexao)
        {
            string config = Path.Combine(NovaPasta(), "a.config");
            new XElement("configuration", new XElement("connectionStrings",
                new XElement("add", new XAttribute("name", "outra"), new XAttribute("connectionString", "Initial Catalog=old")),
                new XElement("add", new XAttribute("name", nome), new XAttribute("connectionString", conexao)))).Save(config);
            Chamar("AtualizarInitialCatalog", config, "B");
            // Returns both entries in document order: index 0 is "outra" and index 1 is the named
            // entry.
            return XDocument.Load(config).Descendants("add").Select(x => (string)x.Attribute("connectionString")).ToArray();
        }

        [Fact]
        public void AtualizarInitialCatalog_TrocaSoAPrimeiraParteDaEntradaNomeada()
        {
            // Only the first Initial Catalog of the named entry changes. Parts are trimmed and
            // joined again with ";", so " Initial Catalog=old" becomes "Initial Catalog=B" and the
            // second Initial Catalog is kept.
            Assert.Equal(new[] { "Initial Catalog=old", "Data Source=x;Initial Catalog=B;Initial Catalog=old2" },
                Atualizar(NomeConexao, "Data Source=x; Initial Catalog=old;Initial Catalog=old2"));
            // A string with no Initial Catalog part is left unchanged.
            Assert.Equal("Data Source=x", Atualizar(NomeConexao, "Data Source=x")[1]);
            // If no entry has the expected name, the updater throws exactly Exception, since
            // Assert.Throws does not accept subtypes.
            Assert.Throws<Exception>(() => Atualizar("outro", "Initial Catalog=old"));
        }
    }
}
