using System.Configuration;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace velrovan
{
    public class Form1 : Form
    {
        public Form1()
        {
            // Lê a connection string que o Program já atualizou com o Banco do INI
            string conexao = ConfigurationManager.ConnectionStrings["velrovan.Properties.Settings.SOLRATOR_ConnectionString"].ConnectionString;
            Text = new SqlConnectionStringBuilder(conexao).InitialCatalog;
        }
    }
}
