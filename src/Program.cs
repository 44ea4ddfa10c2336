/*
 * Before the window opens, reads a database name from the INI file under ProgramData and writes it
 * into the Initial Catalog of one named connection string in the executable's .config file. Main
 * runs this update before creating Form1. If no name is found, a message box is shown and the
 * config is left untouched.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace velrovan
{
    internal static class Program
    {
        /// <summary>
        /// Ponto de entrada principal para o aplicativo.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Atualiza o Banco no app.config com base em ProgramData\solrator\solrator.ini
           AtualizarBancoNoConfig();

            // Inicializa normalmente o WinForms
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }

        private static void AtualizarBancoNoConfig()
        {
            string caminhoIni = @"C:\ProgramData\SOLRATOR\solrator.ini";
            // The config path is the running executable's full path with ".config" appended.
            string caminhoConfig = Application.ExecutablePath + ".config";


            string nomeBanco = LerBancoDoIni(caminhoIni);

            if (string.IsNullOrWhiteSpace(nomeBanco))
            {
                MessageBox.Show("Não foi possível localizar o Banco no arquivo INI.");
                return;
            }

            AtualizarInitialCatalog(caminhoConfig, nomeBanco);
        }

        private static string LerBancoDoIni(string caminhoIni)
        {
            // There is no catch here or in the callers, so a missing INI file throws out of Main
            // before any form is shown.
            var linhas = File.ReadAllLines(caminhoIni);

            bool dentroSessao = false;

            foreach (var linha in linhas)
            {
                var texto = linha.Trim();

                if (texto.StartsWith("[") && texto.EndsWith("]"))
                {
                    // Every section header resets the flag, so a Banco key only counts inside [SQL
                    // Server], matched ignoring case.
                    dentroSessao = texto.Equals("[SQL Server]", StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                if (dentroSessao && texto.StartsWith("Banco=", StringComparison.OrdinalIgnoreCase))
                {
                    // The first match wins. For example, "Banco= Vendas " returns "Vendas", but
                    // "Banco = Vendas" never matches the prefix.
                    return texto.Substring("Banco=".Length).Trim();
                }
            }

            // Returns null when the section or key is absent.
            return null;
        }

        

        private static void AtualizarInitialCatalog(string caminhoConfig, string nomeBanco)
        {
            XDocument xml = XDocument.Load(caminhoConfig);

            var connAdd = xml.Descendants("add")
                .FirstOrDefault(x => (string)x.Attribute("name") == "velrovan.Properties.Settings.SOLRATOR_ConnectionString");

            if (connAdd == null)
                throw new Exception("Connection string não encontrada no arquivo config.");

            string connectionString = (string)connAdd.Attribute("connectionString");

            // quebra em partes
            string[] partes = connectionString.Split(';');

            for (int i = 0; i < partes.Length; i++)
            {
                // Given "Data Source=s; Initial Catalog=Old", the trimmed part matches and becomes
                // "Initial Catalog=New". If no part matches, the string is saved unchanged.
                if (partes[i].TrimStart().StartsWith("Initial Catalog=", StringComparison.OrdinalIgnoreCase))
                {
                    partes[i] = "Initial Catalog=" + nomeBanco;
                    break;
                }
            }

            string novaConnection = string.Join(";", partes);

            connAdd.SetAttributeValue("connectionString", novaConnection);

            // Overwrites the config file on disk.
            xml.Save(caminhoConfig);
        }
    }
}
