// Stand-in for the Kactus application server: serves IKSlJurexWCF over net.tcp on an in-memory SQLite database
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Mono.Data.Sqlite;
using KSlJurexBD.ServiceReference;

namespace KSlJurexWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class Servidor : IKSlJurexWCF
    {
        private readonly SqliteConnection con = new SqliteConnection("Data Source=:memory:");

        public Servidor()
        {
            con.Open();
            Comando("create table PROGRAMAS (COD_PROG text primary key, NOM_PROG text, COD_PADR text, COD_EMPR text, IND_SALI text)").ExecuteNonQuery();
        }

        static void Main(string[] args)
        {
            Abrir(int.Parse(args[0]));
            Console.WriteLine("KSlJurexWCF en net.tcp://localhost:" + args[0] + "/KSlJurexWCF");
            Thread.Sleep(Timeout.Infinite);
        }

        // Metodo que abre el servicio en el puerto dado
        public static ServiceHost Abrir(int puerto)
        {
            ServiceHost host = new ServiceHost(new Servidor());
            host.AddServiceEndpoint(typeof(IKSlJurexWCF), new NetTcpBinding(SecurityMode.None), "net.tcp://localhost:" + puerto + "/KSlJurexWCF");
            host.Open();
            return host;
        }

        // Metodo que arma el comando con los valores @p1, @p2, ...
        private SqliteCommand Comando(string sql, params object[] valores)
        {
            SqliteCommand cmd = new SqliteCommand(sql, con);
            for (int i = 0; i < valores.Length; i++)
                cmd.Parameters.AddWithValue("@p" + (i + 1), valores[i]);
            return cmd;
        }

        // Metodo que ejecuta [sql, valores...]
        private SqliteCommand Comando(object[] pDataIN)
        {
            return Comando((string)pDataIN[0], pDataIN.Skip(1).ToArray());
        }

        private static object Valor(object v)
        {
            return v is DBNull ? null : v;
        }

        // Metodo que carga la consulta en una tabla de a lo mas cuantos registros
        private static DataTable Tabla(SqliteCommand cmd, string nombre, int cuantos)
        {
            DataTable tabla = new DataTable(nombre);
            using (SqliteDataReader dr = cmd.ExecuteReader())
            {
                for (int i = 0; i < dr.FieldCount; i++)
                    tabla.Columns.Add(dr.GetName(i), dr.GetFieldType(i));
                while ((cuantos < 0 || tabla.Rows.Count < cuantos) && dr.Read())
                {
                    object[] fila = new object[dr.FieldCount];
                    dr.GetValues(fila);
                    tabla.Rows.Add(fila);
                }
            }
            return tabla;
        }

        private static byte[] Paquete(DataTable tabla)
        {
            MemoryStream ms = new MemoryStream();
            tabla.WriteXml(ms, XmlWriteMode.WriteSchema);
            return ms.ToArray();
        }

        private static DataTable LeerPaquete(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new MemoryStream((byte[])paquete));
            return tabla;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = new object[] { pDataIN[0] };
            pStError = "";
            if (Convert.ToString(pDataIN[0]) != "")
                return 0;
            pStError = "Usuario no valido";
            return 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            string args = string.Join(", ", pDataIN.Skip(1).Select((v, i) => "@p" + (i + 1)));
            object valor = Comando("select " + pDataIN[0] + "(" + args + ")", pDataIN.Skip(1).ToArray()).ExecuteScalar();
            pDataOUT = new object[] { Valor(valor) };
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            pDataOUT = null;
            pStError = "";
            List<object> filas = new List<object>();
            try
            {
                using (SqliteDataReader dr = Comando(pDataIN).ExecuteReader())
                    while (dr.Read())
                    {
                        object[] fila = new object[dr.FieldCount];
                        for (int i = 0; i < fila.Length; i++)
                            fila[i] = Valor(dr.GetValue(i));
                        filas.Add(fila);
                    }
            }
            catch (SqliteException ex)
            {
                pStError = ex.Message;
                return 1;
            }
            pDataOUT = filas.ToArray();
            return 0;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            Comando("update PROGRAMAS set IND_SALI = 'S' where COD_PROG = @p1", pStCodProg).ExecuteNonQuery();
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            Comando("update PROGRAMAS set COD_EMPR = @p2 where COD_PROG = @p1", pDataIN).ExecuteNonQuery();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            pDataOUT = new object[pArrPrograma.Length];
            for (int i = 0; i < pArrPrograma.Length; i++)
            {
                string path = "";
                object cod = pArrPrograma[i];
                DataTable tabla;
                while ((tabla = Tabla(Comando("select NOM_PROG, COD_PADR from PROGRAMAS where COD_PROG = @p1", cod), "P", 1)).Rows.Count > 0)
                {
                    path = tabla.Rows[0][0] + (path == "" ? "" : "\\" + path);
                    cod = tabla.Rows[0][1];
                }
                pDataOUT[i] = path;
            }
        }

        public int GenerarRMT(object[] pDataIN)
        {
            return Convert.ToInt32(Comando("select count(*) from (" + pDataIN[0] + ")", pDataIN.Skip(1).ToArray()).ExecuteScalar());
        }

        public object AS_GetProviderNames()
        {
            DataTable tablas = Tabla(Comando("select name from sqlite_master where type = 'table'"), "T", -1);
            return string.Join(",", tablas.Rows.Cast<DataRow>().Select(r => r[0]));
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            DataTable tabla = Tabla(Comando(CommandText == "" ? "select * from " + ProviderName : CommandText, Params), ProviderName, Count);
            RecsOut = tabla.Rows.Count;
            return Paquete(tabla);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            return Paquete(Tabla(Comando("select * from " + ProviderName), ProviderName, 0));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object clave = LeerPaquete(Row).Rows[0][0];
            DataTable tabla = Tabla(Comando("select * from " + ProviderName), ProviderName, -1);
            foreach (DataRow fila in tabla.Select().Where(f => !Equals(f[0], clave)))
                tabla.Rows.Remove(fila);
            return Paquete(tabla);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            return Paquete(Tabla(Comando(Data), ProviderName, -1));
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            ErrorCount = 0;
            DataTable delta = LeerPaquete(Delta);
            string campos = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            string valores = string.Join(", ", delta.Columns.Cast<DataColumn>().Select(c => "@p" + (c.Ordinal + 1)));
            foreach (DataRow fila in delta.Rows)
                try
                {
                    Comando("insert or replace into " + ProviderName + " (" + campos + ") values (" + valores + ")", fila.ItemArray).ExecuteNonQuery();
                }
                catch (SqliteException)
                {
                    ErrorCount++;
                }
            return null;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Comando(CommandText).ExecuteNonQuery();
        }
    }
}
