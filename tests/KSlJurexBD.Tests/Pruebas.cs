/*
 * xUnit tests that run the KSlJurex client against a Servidor hosted in the same process. The
 * constructor reserves a free loopback port, opens the host there and logs in as "ana", so each
 * test starts with a logged-in client and a fresh in-memory database holding only the empty
 * PROGRAMAS table; Dispose closes the host. Helpers wrap EjecutarSQL, build the A > B > C program
 * tree, and read or build the XML data packets the provider calls exchange. Reiniciar and Corto
 * change the live connection to test restarts, timeouts and a closed channel, where failures are
 * expected as COMException.
 */
using System;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using KSlJurexWCF;
using Xunit;

namespace KSlJurexBD.Tests
{
    public class Pruebas : IDisposable
    {
        /// <summary>
        /// The constructor picks this port once, and both Login and Reiniciar reuse it, so the
        /// client and a restarted host meet at the same address.
        /// </summary>
        private readonly int puerto;
        /// <summary>
        /// Not readonly because Reiniciar replaces it with a newly opened host.
        /// </summary>
        private ServiceHost host;
        private readonly KSlJurex jurex = new KSlJurex();
        /// <summary>
        /// Shared OwnerData passed by ref to every provider call; the tests never inspect it.
        /// </summary>
        private object owner = null;

        public Pruebas()
        {
            // Binding to port 0 lets the system choose a free port; the listener is stopped at
            // once so the host can bind it.
            TcpListener libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            puerto = ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            host = Servidor.Abrir(puerto);
            string error;
            // A failed login here fails the constructor, and with it the test.
            Assert.Equal(0, Login("ana", out error));
        }

        public void Dispose()
        {
            host.Close();
        }

        // Metodo que conecta como el cliente Delphi
        private int Login(string usuario, out string error)
        {
            object datos;
            // Set before each login, so a test can log in again, for instance with an empty user.
            jurex.Set_Appserver("localhost", puerto.ToString());
            return jurex.ProgramLogin(new object[] { usuario, "clave" }, out datos, out error);
        }

        private object[] Sql(params object[] sql)
        {
            object datos;
            string error;
            Assert.Equal(0, jurex.EjecutarSQL(sql, out datos, out error));
            return (object[])datos;
        }

        // Metodo que crea el arbol Raiz > Medio > Hoja
        private void Programas()
        {
            // The null parent makes A the root; paths are built by walking COD_PADR upward from a
            // program until no row matches.
            string insert = "insert into PROGRAMAS (COD_PROG, NOM_PROG, COD_PADR) values (@p1, @p2, @p3)";
            Sql(insert, "A", "Raiz", null);
            Sql(insert, "B", "Medio", "A");
            Sql(insert, "C", "Hoja", "B");
        }

        private static DataTable Leer(object paquete)
        {
            DataTable tabla = new DataTable();
            tabla.ReadXml(new MemoryStream((byte[])paquete));
            return tabla;
        }

        // Metodo que arma el paquete de cambios de PROGRAMAS con las filas dadas
        private byte[] Delta(params object[][] filas)
        {
            // AS_GetParams gives PROGRAMAS with all five columns and no rows, a schema to fill; a
            // row with fewer values leaves the remaining columns DBNull.
            DataTable delta = Leer(jurex.AS_GetParams("PROGRAMAS", ref owner));
            foreach (object[] fila in filas)
                delta.Rows.Add(fila);
            MemoryStream ms = new MemoryStream();
            // Written with its schema so the server's ReadXml can rebuild the column types.
            delta.WriteXml(ms, XmlWriteMode.WriteSchema);
            return ms.ToArray();
        }

        [Fact]
        public void ProgramLogin_UsuarioVacioDevuelveError()
        {
            string error;
            Assert.Equal(1, Login("", out error));
            Assert.Equal("Usuario no valido", error);
        }

        [Fact]
        public void EjecutarSQL_DevuelveFilasOError()
        {
            Programas();
            // Only B has parent A, so exactly one row comes back: B, Medio.
            object[] filas = Sql("select COD_PROG, NOM_PROG from PROGRAMAS where COD_PADR = @p1", "A");
            Assert.Equal(new object[] { "B", "Medio" }, (object[])Assert.Single(filas));

            object datos;
            string error;
            // A SQLite error is expected as return code 1 with SQLite's message, not as an
            // exception.
            Assert.Equal(1, jurex.EjecutarSQL(new object[] { "select * from NADA" }, out datos, out error));
            Assert.Contains("no such table: NADA", error);
        }

        [Fact]
        public void Generic_DevuelveValorDeLaFuncion()
        {
            object datos;
            // The server runs select upper(@p1) with "abc" bound, so the single output value is
            // "ABC".
            Assert.Equal(0, jurex.Generic(new object[] { "upper", "abc" }, out datos));
            Assert.Equal(new object[] { "ABC" }, datos);
        }

        [Fact]
        public void Generic_FallaDelServidorLlegaComoCOMException()
        {
            object datos;
            // The SQLite syntax error raised on the server is expected to reach the caller as a
            // COMException carrying that message.
            COMException ex = Assert.Throws<COMException>(() => jurex.Generic(DBNull.Value, out datos));
            Assert.Contains("near \")\": syntax error", ex.Message);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaHora()
        {
            // Allows one minute either way, since the two clocks are read at different moments.
            Assert.InRange(jurex.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_MarcaElPrograma()
        {
            Programas();
            jurex.ActualizarSalidas("B");
            Assert.Equal("S", ((object[])Assert.Single(Sql("select IND_SALI from PROGRAMAS where COD_PROG = 'B'")))[0]);
        }

        [Fact]
        public void AsignaEmpresa_AsignaLaEmpresa()
        {
            Programas();
            jurex.AsignaEmpresa(new object[] { "C", "E1" });
            Assert.Equal("E1", ((object[])Assert.Single(Sql("select COD_EMPR from PROGRAMAS where COD_PROG = 'C'")))[0]);
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveLaRuta()
        {
            Programas();
            object datos;
            // C resolves through B and A to Raiz\Medio\Hoja; Z matches no row, so its path stays
            // empty.
            jurex.BuscarPathProgramaArreglo(new object[] { "C", "Z" }, "", "", "", out datos);
            Assert.Equal(new object[] { "Raiz\\Medio\\Hoja", "" }, datos);
        }

        [Fact]
        public void GenerarRMT_DevuelveLasFilas()
        {
            Programas();
            // B and C sort after A, so the wrapped count(*) gives 2.
            Assert.Equal(2, jurex.GenerarRMT(new object[] { "select * from PROGRAMAS where COD_PROG > @p1", "A" }));
        }

        [Fact]
        public void Proveedores_Leen()
        {
            Programas();
            // The database holds only PROGRAMAS, so the comma-joined list of table names is just
            // that one.
            Assert.Equal("PROGRAMAS", jurex.AS_GetProviderNames());
            DataTable campos = Leer(jurex.AS_GetParams("PROGRAMAS", ref owner));
            // The server reads zero rows here, so only the five column definitions come back.
            Assert.Equal(5, campos.Columns.Count);
            Assert.Empty(campos.Rows);

            int recs;
            object parametros = DBNull.Value;
            // Count 2 caps the three rows at two, and the empty CommandText makes the server
            // select the whole table.
            object registros = jurex.AS_GetRecords("PROGRAMAS", 2, out recs, 0, "", ref parametros, ref owner);
            Assert.Equal(2, recs);
            Assert.Equal(2, Leer(registros).Rows.Count);

            // The server keys on the first column of the packet's first row, here A, and returns
            // only the row that matches.
            DataTable fila = Leer(jurex.AS_RowRequest("PROGRAMAS", registros, 0, ref owner));
            Assert.Single(fila.Rows);
            Assert.Equal("A", fila.Rows[0][0]);

            // Data is the SQL followed by its @p1 value; only C has parent B, so one row with Hoja
            // comes back.
            DataTable datos = Leer(jurex.AS_DataRequest("PROGRAMAS", new object[] { "select NOM_PROG from PROGRAMAS where COD_PADR = @p1", "B" }));
            Assert.Single(datos.Rows);
            Assert.Equal("Hoja", datos.Rows[0][0]);
        }

        [Fact]
        public void Proveedores_Escriben()
        {
            byte[] delta = Delta(new object[] { "X1", "Uno" }, new object[] { "X2", "Dos" });
            int errores;
            // The server returns null, which the test expects to receive as DBNull.Value; each row
            // is inserted or replaced without error.
            Assert.Equal(DBNull.Value, jurex.AS_ApplyUpdates("PROGRAMAS", delta, 0, out errores, ref owner));
            Assert.Equal(0, errores);

            object parametros = null;
            jurex.AS_Execute("PROGRAMAS", "delete from PROGRAMAS where COD_PROG = 'X1'", ref parametros, ref owner);
            int recs;
            // Count -1 reads every row; after X1 is deleted only X2 is left, with Dos in column 1.
            DataTable tabla = Leer(jurex.AS_GetRecords("PROGRAMAS", -1, out recs, 0, "", ref parametros, ref owner));
            Assert.Single(tabla.Rows);
            Assert.Equal("Dos", tabla.Rows[0][1]);
        }

        // Metodo que reinicia el servidor de aplicaciones
        private void Reiniciar()
        {
            // Abrir builds a new Servidor, so the reopened host starts with an empty in-memory
            // database, and closing the old host drops the client's open connection.
            host.Close();
            host = Servidor.Abrir(puerto);
        }

        [Fact]
        public void InicializaServer_IngresaDeNuevoTrasReiniciar()
        {
            Reiniciar();
            int recs;
            object parametros = DBNull.Value;
            // select 1 yields one row; the test expects the client to reach the new host without
            // another explicit Login call.
            jurex.AS_GetRecords("PROGRAMAS", -1, out recs, 0, "select 1", ref parametros, ref owner);
            Assert.Equal(1, recs);
        }

        // Metodo que acorta el tiempo de espera del canal
        private void Corto()
        {
            // Reads the client's private field com by reflection and sets a 200 ms
            // OperationTimeout on that channel for the calls that follow.
            object com = typeof(KSlJurex).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(jurex);
            ((IContextChannel)com).OperationTimeout = TimeSpan.FromMilliseconds(200);
        }

        [Fact]
        public void TiempoAgotado_NoRepiteLaEscritura()
        {
            // A 400-row table cross-joined three times gives 400 × 400 × 400 = 64,000,000
            // combinations, so the trigger makes any insert into PROGRAMAS outlast 200 ms.
            Sql("create table N (X integer)");
            Sql("insert into N with recursive c(x) as (select 1 union all select x + 1 from c where x < 400) select x from c");
            Sql("create trigger LENTO after insert on PROGRAMAS begin select count(*) from N a, N b, N c; end");
            Corto();
            object datos;
            string error;
            // The timeout is expected as a COMException carrying the client's inactivity message,
            // not as return code 1.
            COMException ex = Assert.Throws<COMException>(() => jurex.EjecutarSQL(new object[] { "insert into PROGRAMAS (COD_PROG) values ('L')" }, out datos, out error));
            Assert.Contains("El tiempo de inactividad ha sido superado", ex.Message);

            byte[] delta = Delta(new object[] { "M" });
            // The short timeout is set again before the second slow call.
            Corto();
            int errores;
            // Inserting M fires the same trigger, so AS_ApplyUpdates is expected to time out as
            // well.
            Assert.Throws<COMException>(() => jurex.AS_ApplyUpdates("PROGRAMAS", delta, 0, out errores, ref owner));
        }

        [Fact]
        public void InicializaServer_LanzaElErrorDelIngreso()
        {
            string error;
            // The login with an empty user fails; after the restart, that login's error is
            // expected to come back as a COMException from the next call.
            Login("", out error);
            Reiniciar();
            object datos;
            COMException ex = Assert.Throws<COMException>(() => jurex.EjecutarSQL(new object[] { "select 1" }, out datos, out error));
            Assert.Equal("Usuario no valido", ex.Message);
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            // After Dispose, any further call is expected to fail with a COMException.
            jurex.Dispose();
            Assert.Throws<COMException>(() => jurex.BuscarFechaServidor());
        }
    }
}
