/*
 * Starts the test SQL server from stubs/sqlserver as a separate dotnet process on a free loopback
 * port, loaded with sql/configuracion.sql and then tests/configuracion_test.sql; it is killed when
 * xUnit disposes the class fixture. All tests share that process. Before each call to
 * obtiene_configuracion_sistema they rewrite HKCU\SOFTWARE\norvetro\pruebas, and the flags decide
 * which of the two addresses points at the listening port.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Resources;
using Microsoft.Win32;
using Xunit;

namespace norvetro.tests
{
    //Arranca el stand-in de SQL Server en un puerto libre, con el esquema y las filas de prueba
    public class servidor_sql_prueba : IDisposable
    {
        /// <summary>
        /// Both ports come from puerto_libre during field initialization, and nothing is ever
        /// started on the second one, so it gives an address where connections are refused.
        /// </summary>
        public readonly string var_servidor = "127.0.0.1," + puerto_libre();
        public readonly string var_servidor_sin_escuchar = "127.0.0.1," + puerto_libre();
        readonly Process var_proceso;

        public servidor_sql_prueba()
        {
            string var_raiz = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output folder one parent at a time until it finds a folder
            // holding stubs, taken as the repository root.
            while (!Directory.Exists(Path.Combine(var_raiz, "stubs")))
            {
                var_raiz = Path.GetDirectoryName(var_raiz.TrimEnd('/', '\\'));
            }

            //El stand-in recibe el mismo usuario y clave que el recurso norvetro.data
            ResourceManager var_recursos = new ResourceManager("norvetro.data", typeof(norvetro).Assembly);
            // Takes the first sqlserver.dll found anywhere under the stub's bin folder, so that
            // project must be built first; if there is none, the index throws and the fixture
            // fails.
            string var_stand_in = Directory.GetFiles(Path.Combine(var_raiz, "stubs", "sqlserver", "bin"), "sqlserver.dll", SearchOption.AllDirectories)[0];
            // The argument order follows the server's Main: port, user, password, database
            // configuraciones, then the SQL files, which run in this order, schema before test
            // rows.
            ProcessStartInfo var_inicio = new ProcessStartInfo("dotnet", string.Format("\"{0}\" {1} {2} {3} configuraciones \"{4}\" \"{5}\"",
                var_stand_in, var_servidor.Split(',')[1], var_recursos.GetString("usuario_sql"), var_recursos.GetString("key_sql"),
                Path.Combine(var_raiz, "sql", "configuracion.sql"), Path.Combine(var_raiz, "tests", "configuracion_test.sql")));
            var_inicio.UseShellExecute = false;
            var_inicio.RedirectStandardOutput = true;
            var_proceso = Process.Start(var_inicio);

            //Espera hasta que el stand-in escucha
            string var_linea;
            // Reads output until the ready line appears; if the process ends first, ReadLine gives
            // null and the assertion fails.
            while ((var_linea = var_proceso.StandardOutput.ReadLine()) != null && !var_linea.Contains("escuchando")) { }
            Assert.NotNull(var_linea);
        }

        static int puerto_libre()
        {
            // Port 0 asks the system for a free port, and the listener is stopped at once so the
            // server process can bind it.
            TcpListener var_escucha = new TcpListener(IPAddress.Loopback, 0);
            var_escucha.Start();
            int var_puerto = ((IPEndPoint)var_escucha.LocalEndpoint).Port;
            var_escucha.Stop();
            return var_puerto;
        }

        public void Dispose()
        {
            var_proceso.Kill();
        }
    }

    public class configuracion_tests : IClassFixture<servidor_sql_prueba>
    {
        readonly servidor_sql_prueba var_sql;

        public configuracion_tests(servidor_sql_prueba par_sql)
        {
            var_sql = par_sql;
        }

        //Escribe la clave del sistema en el registro, como el instalador de un sitio
        string sistema(string par_tipo, bool par_local_escucha, bool par_remoto_escucha, string par_base = "configuraciones")
        {
            string var_sistema = "pruebas";
            using (RegistryKey var_clave = Registry.CurrentUser.CreateSubKey("SOFTWARE\\norvetro\\" + var_sistema))
            {
                var_clave.SetValue("tipo_coneccion", par_tipo);
                var_clave.SetValue("servidor_sql_local", par_local_escucha ? var_sql.var_servidor : var_sql.var_servidor_sin_escuchar);
                var_clave.SetValue("servidor_sql_remoto", par_remoto_escucha ? var_sql.var_servidor : var_sql.var_servidor_sin_escuchar);
                var_clave.SetValue("base_configuracion", par_base);
            }
            return var_sistema;
        }

        [Theory]
        [InlineData("L", true, false)]
        [InlineData("W", false, true)]
        [InlineData("A", false, true)]
        public void lee_el_campo_de_la_empresa_del_servidor_elegido(string par_tipo, bool par_local_escucha, bool par_remoto_escucha)
        {
            Assert.Equal("Empresa de prueba", norvetro.obtiene_configuracion_sistema("7", sistema(par_tipo, par_local_escucha, par_remoto_escucha), "razon_social"));
        }

        [Fact]
        public void empresa_sin_fila_da_texto_vacio()
        {
            Assert.Equal("", norvetro.obtiene_configuracion_sistema("99", sistema("L", true, false), "razon_social"));
        }

        [Fact]
        public void tipo_de_coneccion_desconocido_o_base_inexistente_da_null()
        {
            Assert.Null(norvetro.obtiene_configuracion_sistema("7", sistema("X", true, true), "razon_social"));
            Assert.Null(norvetro.obtiene_configuracion_sistema("7", sistema("L", true, false, "no_existe"), "razon_social"));
        }
    }
}
